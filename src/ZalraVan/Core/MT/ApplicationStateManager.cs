/*
 * Keeps one persisted application state record and converts its status between stored text and the
 * APPLICATION_STATUS enum. Every setter reads the record through Current, changes one or two
 * fields, stamps LastTimeUpdated and saves it back through Update, so each call is a separate
 * read-modify-save against the repository. The two GetApplicationStatus converters are inverses of
 * each other for the statuses that have display text; all other members are stored under their
 * enum names. CurrentStatus and IsAtWarehouse reread the repository on every access instead of
 * caching a value.
 */
using System;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Core.MT.DataAccessLayer;

namespace ZalraVan.Core.MT
{
	public static class ApplicationStateManager
	{
		/// <summary>
		/// Member order fixes the underlying integers. This matters because parsing also accepts
		/// numeric text, and the default value of the type is the first member, APP_STARTED.
		/// </summary>
		public enum APPLICATION_STATUS
		{
			APP_STARTED,            //case 'Application Started'
			LOGGED_IN,              //case 'Logged In'
			START_OF_DAY,           //case 'Start of Day'
			ARRIVED_WAREHOUSE,      //case 'Arrived Warehose'
			ITEMS_LOADED_WAREHOUSE, //case 'Items Loaded Warehouse' 
			DEPARTED_WAREHOUSE,     //case 'Departed Warehouse'
			ARRIVED_LOCATION,       //case 'Arrived Location'
			ITEMS_DELIVERED_LOCATION,   //case 'Items Delivered Location'
			ITEMS_PICKED_UP_LOCATION,   //case 'Items Picked Up Location'
			DEPARTED_LOCATION,      //case 'Departed Location'
			UNABLE_TO_COMPLETE_LOCATION, //case 'Unable to Complete Location'
			RETURNED_TO_WAREHOUSE,  //case 'Returned To Warehouse'
			END_OF_DAY,             //case 'End of Day'
			RUN_COMPLETED,          //case 'Run Completed'
			/// <summary>
			/// The members from here through ScannedMetrosAtPickupLocation have no display text, so
			/// they are written and read back under their exact enum names.
			/// </summary>
			OFFERED, DOWNLOADED, ARRIVED, DEPARTED, OFFLOADING, LOGGEDIN, NOTLOGGEDIN, LoggedIn,
			AtHome, APP_STATUS_STARTAPP, APP_STATUS_RUNSDOWNLOADED, APP_STATUS_DELIVERY_COMPLETE, AWAITING_RUN, NO_RUN, WAREHOUSE_WAITING_TO_LOAD, WAREHOUSE_LOADING,
			RUN_COMPLETE, ARRIVED_CUSTOMER_WAITING_TO_UNLOAD, ARRIVED_STORE_WAITING_TO_UNLOAD, DEPARTED_CUSTOMER_WAITING_TO_LOAD, DEPARTED_STORE_WAITING_TO_LOAD, AWAITING_UNLOAD_AT_WAREHOUSE, CHECKING_ITEMS, TRANSPORTING_LOAD,
			WRKD_UNLOAD, DELIVERY_COMPLETE, LOGGING_OFF, ARRIVED_AT_DEPOT, ARRIVED_AT_LOCATION, BackgroundSyncAtPickupLocation, ScannedBarcodesAtDelivery, ScannedMetrosAtPickupLocation,
			APP_STOPPED,            //case 'Application Stopped'
			UNKNOWN                 //case 'Unknown'
		}
		


		/// <summary>
		/// Matches the display texts first, exactly and case-sensitively, and sends anything else
		/// to Enum.TryParse. For example, "Start of Day" yields START_OF_DAY, "WAREHOUSE_LOADING"
		/// yields WAREHOUSE_LOADING, and a null or unmatched string yields UNKNOWN.
		/// </summary>
		public static APPLICATION_STATUS GetApplicationStatus(string ApplicationStatus)
		{
			if( ApplicationStatus == "Application Started" )
			{
				return APPLICATION_STATUS.APP_STARTED;
			} 
			else if( ApplicationStatus == "Logged In" )
			{
				return APPLICATION_STATUS.LOGGED_IN;
			}
			else if( ApplicationStatus == "Start of Day" )
			{
				return APPLICATION_STATUS.START_OF_DAY;
			}
			else if( ApplicationStatus == "Arrived Warehose" )
			{
				return APPLICATION_STATUS.ARRIVED_WAREHOUSE;
			}
			else if( ApplicationStatus == "Items Loaded Warehouse" )
			{
				return APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE;
			}
			else if( ApplicationStatus == "Departed Warehouse" )
			{
				return APPLICATION_STATUS.DEPARTED_WAREHOUSE;
			}
			else if( ApplicationStatus == "Arrived Location" )
			{
				return APPLICATION_STATUS.ARRIVED_LOCATION;
			}
			else if( ApplicationStatus == "Items Delivered Location" )
			{
				return APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION;
			}
			else if( ApplicationStatus == "Items Picked Up Location" )
			{
				return APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION;
			}
			else if( ApplicationStatus == "Departed Location" )
			{
				return APPLICATION_STATUS.DEPARTED_LOCATION;
			}
			else if( ApplicationStatus == "Returned To Warehouse" )
			{
				return APPLICATION_STATUS.RETURNED_TO_WAREHOUSE;
			}
			else if( ApplicationStatus == "End of Day" )
			{
				return APPLICATION_STATUS.END_OF_DAY;
			}
			else if( ApplicationStatus == "Run Completed" )
			{
				return APPLICATION_STATUS.RUN_COMPLETED;
			}
			else if( ApplicationStatus == "Application Stopped" )
			{
				return APPLICATION_STATUS.APP_STOPPED;
			}
			else if( ApplicationStatus == "Unable to Complete Location" )
			{
				return APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION;
			}
			// This parse is case-sensitive and also accepts numeric text, so "3" returns
			// ARRIVED_WAREHOUSE by its position. The text "Unknown" does not match the UNKNOWN
			// member and falls through to the final return.
			if (Enum.TryParse(ApplicationStatus, out APPLICATION_STATUS parsed))
				return parsed;
			
			return APPLICATION_STATUS.UNKNOWN;
			
		}
		
		/// <summary>
		/// Parses the Status text of a loaded state record. A null record throws here rather than
		/// returning UNKNOWN.
		/// </summary>
		public static APPLICATION_STATUS GetApplicationStatus(ApplicationState application)
		{
			return GetApplicationStatus( application.Status );
		}
		
		/// <summary>
		/// Formats a status for storage. Statuses with display text get that text, UNKNOWN keeps
		/// the initial "Unknown", and every other member falls to ToString, which the string
		/// overload parses back through Enum.TryParse.
		/// </summary>
		public static string GetApplicationStatus(APPLICATION_STATUS status)
		{
			string app_status = "Unknown";
			
			switch( status )
			{
				case APPLICATION_STATUS.APP_STARTED:
					app_status = "Application Started";
					break;
				case APPLICATION_STATUS.LOGGED_IN:
					app_status = "Logged In";
					break;
				case APPLICATION_STATUS.START_OF_DAY:
					app_status = "Start of Day";
					break;
				case APPLICATION_STATUS.ARRIVED_WAREHOUSE:
					// This text must stay identical to the one compared in the string overload, or
					// a stored ARRIVED_WAREHOUSE status would no longer parse back to that member.
					app_status = "Arrived Warehose";
					break;
				case APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE:
					app_status = "Items Loaded Warehouse";
					break;
				case APPLICATION_STATUS.DEPARTED_WAREHOUSE:
					app_status = "Departed Warehouse";
					break;
				case APPLICATION_STATUS.ARRIVED_LOCATION:
					app_status = "Arrived Location";
					break;
				case APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION:
					app_status = "Items Delivered Location";
					break;
				case APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION:
					app_status = "Items Picked Up Location";
					break;
				case APPLICATION_STATUS.DEPARTED_LOCATION:
					app_status = "Departed Location";
					break;
				case APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION:
					app_status = "Unable to Complete Location";
					break;
				case APPLICATION_STATUS.RETURNED_TO_WAREHOUSE:
					app_status = "Returned To Warehouse";
					break;
				case APPLICATION_STATUS.END_OF_DAY:
					app_status = "End of Day";
					break;
				case APPLICATION_STATUS.RUN_COMPLETED:
					app_status = "Run Completed";
					break;
				case APPLICATION_STATUS.APP_STOPPED:
					app_status = "Application Stopped";
					break;
				case APPLICATION_STATUS.UNKNOWN:
					break;
				default:
					app_status = status.ToString();
					break;
				
			}
			
			return app_status;
		}
		
		/// <summary>
		/// A null location stores an empty site code rather than null.
		/// </summary>
		public static void SetLocation(au.com.pelreza.mobile.runsheetmanagement.Location currentLocation)
		{
			ApplicationState state = Current;
			if (currentLocation != null)
			{
			    state.CurrentLocationSiteCode = currentLocation.SiteCode;
			}
			else
			{
			    state.CurrentLocationSiteCode = ("");
			}
			state.LastTimeUpdated = DateTime.Now;
			Update(state);
		}
		
		public static void SetRunSheetGuid(string guid)
		{
			ApplicationState state = Current;
			state.RunSheetGuid = guid;
			state.LastTimeUpdated = DateTime.Now;
			Update(state);
		}
		
		public static void SetLogin(string lastUser, string lastVehicle)
		{
			ApplicationState state = Current;
			state.LastUser = lastUser;
			state.LastVehicle = lastVehicle;
			state.LastTimeUpdated = DateTime.Now;
			Update(state);
		}

		/// <summary>
		/// The getter never returns null. Any repository exception is swallowed, and a missing
		/// record is replaced by a fresh one in APP_STARTED. That default record is not saved here,
		/// so it lasts only until a setter passes it to Update.
		/// </summary>
		public static ApplicationState Current 
		{
			get 
			{
				ApplicationState state = null;
				try 
				{
					// Go to the repository and get the state.
					state = ApplicationStateRepository.GetApplicationState();
				} 
				catch( Exception  ) 
				{
				}

				if( state == null ) 
				{
					// Create default.
					state = new ApplicationState();
					state.Status = GetApplicationStatus( APPLICATION_STATUS.APP_STARTED );
					state.LastTimeUpdated = DateTime.Now;
				}
				return state;
			} 
			// Unlike Update, assigning through this setter also stamps LastTimeUpdated before
			// saving.
			set 
			{
				// Save.
				value.LastTimeUpdated = DateTime.Now;
				ApplicationStateRepository.Save(value);
			}
		}


		/// <summary>
		/// Parses the status text of a freshly read state on each access, so the value reflects the
		/// latest saved record.
		/// </summary>
		public static APPLICATION_STATUS CurrentStatus
		{
			get 
			{
				return GetApplicationStatus(Current);
			}
			private set 
			{
			}
		}
		
		/// <summary>
		/// True for six statuses: ARRIVED_WAREHOUSE, ITEMS_LOADED_WAREHOUSE, RETURNED_TO_WAREHOUSE,
		/// WAREHOUSE_WAITING_TO_LOAD, WAREHOUSE_LOADING and AWAITING_UNLOAD_AT_WAREHOUSE.
		/// DEPARTED_WAREHOUSE and ARRIVED_AT_DEPOT return false.
		/// </summary>
		public static bool IsAtWarehouse
		{
			get 
			{
			    APPLICATION_STATUS status = CurrentStatus;
				return (status == APPLICATION_STATUS.ARRIVED_WAREHOUSE ||
				        status == APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE ||
				        status == APPLICATION_STATUS.RETURNED_TO_WAREHOUSE ||
				        status == APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD ||
				        status == APPLICATION_STATUS.WAREHOUSE_LOADING ||
				        status == APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE);
			}
		}
		
		/// <summary>
		/// Saves the state as given without touching LastTimeUpdated, so the setters stamp the time
		/// themselves before calling it.
		/// </summary>
		public static void Update(ApplicationState state)
		{
			ApplicationStateRepository.Save(state);
		}
		
		public static void Delete(ApplicationState state)
		{
			ApplicationStateRepository.Delete(state);
		}
		
		/// <summary>
		/// Stores the formatted text of the status. For example, START_OF_DAY is saved as "Start of
		/// Day" and WAREHOUSE_LOADING as "WAREHOUSE_LOADING".
		/// </summary>
		public static void SetStatus(APPLICATION_STATUS status) 
		{
			ApplicationState state = Current;
			state.Status = GetApplicationStatus(status);
			state.LastTimeUpdated = DateTime.Now;
			Update(state);
		}
		
		
		/// <summary>
		/// The default clear drops the run sheet GUID but keeps the status.
		/// </summary>
		public static void ClearCurrentState()
		{
		    ClearCurrentState(true, false);
		}
		
		/// <summary>
		/// Clears the repository's location indexes before loading Current, then blanks every
		/// per-run location field and saves once. LocationOrder must be non-null on the loaded
		/// record. An empty status string later parses back as UNKNOWN.
		/// </summary>
		public static void ClearCurrentState(bool clearRunSheetGuid, bool clearStatus)
		{
			ApplicationStateRepository.ClearLocationIndexes();
			ApplicationState state = ApplicationStateManager.Current;
			if( clearRunSheetGuid )
			    state.RunSheetGuid = null;
			// -1 marks that there is no current location; it sits below the indexes
			// UpdateLocationOrder assigns, which start at 0.
			state.CurrentLocationIndex = -1;
			state.CurrentLocationSiteCode = null;
			state.NextLocationSiteCode = null;
			state.ScheduledDepartUpdatesString = null;
			state.LocationOrder.Clear();
			if( clearStatus )
			    state.Status = string.Empty;
			ApplicationStateManager.Update(state);
		}
	    
	    /// <summary>
	    /// Renumbers the stored order after the list has been rearranged. The repository indexes
	    /// are cleared first, then each entry gets LocIndex equal to its list position and
	    /// LocationIndexId zero. For example, three entries become 0, 1 and 2 before the single
	    /// save.
	    /// </summary>
	    public static void UpdateLocationOrder(ApplicationState state)
	    {
			state.LastTimeUpdated = DateTime.Now;
	        ApplicationStateRepository.ClearLocationIndexes();
	        for( int i = 0; i < state.LocationOrder.Count; i++ )
	        {
	            state.LocationOrder[i].LocationIndexId = 0;
	            state.LocationOrder[i].LocIndex = i;
	        }
	        ApplicationStateRepository.Save(state);
	    }
	
	}
	
}
