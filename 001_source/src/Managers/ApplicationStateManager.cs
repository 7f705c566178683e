using System;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Core.MT.DataAccessLayer;

namespace ZalraVan.Core.MT
{
	public static class ApplicationStateManager
	{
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
			OFFERED, //case 'Run Offered'
			DOWNLOADED, //case 'Run Downloaded'
			ARRIVED, //case 'Arrived'
			DEPARTED, //case 'Departed'
			OFFLOADING, //case 'Offloading'
			LOGGEDIN, //case 'LoggedIn'
			NOTLOGGEDIN, //case 'Not Logged In'
			LoggedIn, //case 'Logged In With Run'
			AtHome, //case 'At Home'
			APP_STATUS_STARTAPP, //case 'Start App'
			APP_STATUS_RUNSDOWNLOADED, //case 'Runs Downloaded'
			APP_STATUS_DELIVERY_COMPLETE, //case 'App Delivery Complete'
			AWAITING_RUN, //case 'Awaiting Run'
			NO_RUN, //case 'No Run'
			WAREHOUSE_WAITING_TO_LOAD, //case 'Warehouse Waiting To Load'
			WAREHOUSE_LOADING, //case 'Warehouse Loading'
			RUN_COMPLETE, //case 'Run Complete'
			ARRIVED_CUSTOMER_WAITING_TO_UNLOAD, //case 'Arrived Customer Waiting To Unload'
			ARRIVED_STORE_WAITING_TO_UNLOAD, //case 'Arrived Store Waiting To Unload'
			DEPARTED_CUSTOMER_WAITING_TO_LOAD, //case 'Departed Customer Waiting To Load'
			DEPARTED_STORE_WAITING_TO_LOAD, //case 'Departed Store Waiting To Load'
			AWAITING_UNLOAD_AT_WAREHOUSE, //case 'Awaiting Unload At Warehouse'
			CHECKING_ITEMS, //case 'Checking Items'
			TRANSPORTING_LOAD, //case 'Transporting Load'
			WRKD_UNLOAD, //case 'Warehouse Unload'
			DELIVERY_COMPLETE, //case 'Delivery Complete'
			LOGGING_OFF, //case 'Logging Off'
			ARRIVED_AT_DEPOT, //case 'Arrived At Depot'
			ARRIVED_AT_LOCATION, //case 'Arrived At Location'
			BackgroundSyncAtPickupLocation, //case 'Background Sync At Pickup Location'
			ScannedBarcodesAtDelivery, //case 'Scanned Barcodes At Delivery'
			ScannedMetrosAtPickupLocation, //case 'Scanned Metros At Pickup Location'
			APP_STOPPED,            //case 'Application Stopped'
			UNKNOWN                 //case 'Unknown'
		}
		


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
			else if( ApplicationStatus == "Run Offered" )
			{
				return APPLICATION_STATUS.OFFERED;
			}
			else if( ApplicationStatus == "Run Downloaded" )
			{
				return APPLICATION_STATUS.DOWNLOADED;
			}
			else if( ApplicationStatus == "Arrived" )
			{
				return APPLICATION_STATUS.ARRIVED;
			}
			else if( ApplicationStatus == "Departed" )
			{
				return APPLICATION_STATUS.DEPARTED;
			}
			else if( ApplicationStatus == "Offloading" )
			{
				return APPLICATION_STATUS.OFFLOADING;
			}
			else if( ApplicationStatus == "LoggedIn" )
			{
				return APPLICATION_STATUS.LOGGEDIN;
			}
			else if( ApplicationStatus == "Not Logged In" )
			{
				return APPLICATION_STATUS.NOTLOGGEDIN;
			}
			else if( ApplicationStatus == "Logged In With Run" )
			{
				return APPLICATION_STATUS.LoggedIn;
			}
			else if( ApplicationStatus == "At Home" )
			{
				return APPLICATION_STATUS.AtHome;
			}
			else if( ApplicationStatus == "Start App" )
			{
				return APPLICATION_STATUS.APP_STATUS_STARTAPP;
			}
			else if( ApplicationStatus == "Runs Downloaded" )
			{
				return APPLICATION_STATUS.APP_STATUS_RUNSDOWNLOADED;
			}
			else if( ApplicationStatus == "App Delivery Complete" )
			{
				return APPLICATION_STATUS.APP_STATUS_DELIVERY_COMPLETE;
			}
			else if( ApplicationStatus == "Awaiting Run" )
			{
				return APPLICATION_STATUS.AWAITING_RUN;
			}
			else if( ApplicationStatus == "No Run" )
			{
				return APPLICATION_STATUS.NO_RUN;
			}
			else if( ApplicationStatus == "Warehouse Waiting To Load" )
			{
				return APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD;
			}
			else if( ApplicationStatus == "Warehouse Loading" )
			{
				return APPLICATION_STATUS.WAREHOUSE_LOADING;
			}
			else if( ApplicationStatus == "Run Complete" )
			{
				return APPLICATION_STATUS.RUN_COMPLETE;
			}
			else if( ApplicationStatus == "Arrived Customer Waiting To Unload" )
			{
				return APPLICATION_STATUS.ARRIVED_CUSTOMER_WAITING_TO_UNLOAD;
			}
			else if( ApplicationStatus == "Arrived Store Waiting To Unload" )
			{
				return APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD;
			}
			else if( ApplicationStatus == "Departed Customer Waiting To Load" )
			{
				return APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD;
			}
			else if( ApplicationStatus == "Departed Store Waiting To Load" )
			{
				return APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD;
			}
			else if( ApplicationStatus == "Awaiting Unload At Warehouse" )
			{
				return APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE;
			}
			else if( ApplicationStatus == "Checking Items" )
			{
				return APPLICATION_STATUS.CHECKING_ITEMS;
			}
			else if( ApplicationStatus == "Transporting Load" )
			{
				return APPLICATION_STATUS.TRANSPORTING_LOAD;
			}
			else if( ApplicationStatus == "Warehouse Unload" )
			{
				return APPLICATION_STATUS.WRKD_UNLOAD;
			}
			else if( ApplicationStatus == "Delivery Complete" )
			{
				return APPLICATION_STATUS.DELIVERY_COMPLETE;
			}
			else if( ApplicationStatus == "Logging Off" )
			{
				return APPLICATION_STATUS.LOGGING_OFF;
			}
			else if( ApplicationStatus == "Arrived At Depot" )
			{
				return APPLICATION_STATUS.ARRIVED_AT_DEPOT;
			}
			else if( ApplicationStatus == "Arrived At Location" )
			{
				return APPLICATION_STATUS.ARRIVED_AT_LOCATION;
			}
			else if( ApplicationStatus == "Background Sync At Pickup Location" )
			{
				return APPLICATION_STATUS.BackgroundSyncAtPickupLocation;
			}
			else if( ApplicationStatus == "Scanned Barcodes At Delivery" )
			{
				return APPLICATION_STATUS.ScannedBarcodesAtDelivery;
			}
			else if( ApplicationStatus == "Scanned Metros At Pickup Location" )
			{
				return APPLICATION_STATUS.ScannedMetrosAtPickupLocation;
			}
			
			return APPLICATION_STATUS.UNKNOWN;
			
		}
		
		public static APPLICATION_STATUS GetApplicationStatus(ApplicationState application)
		{
			return GetApplicationStatus( application.Status );
		}
		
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
				case APPLICATION_STATUS.OFFERED:
					app_status = "Run Offered";
					break;
				case APPLICATION_STATUS.DOWNLOADED:
					app_status = "Run Downloaded";
					break;
				case APPLICATION_STATUS.ARRIVED:
					app_status = "Arrived";
					break;
				case APPLICATION_STATUS.DEPARTED:
					app_status = "Departed";
					break;
				case APPLICATION_STATUS.OFFLOADING:
					app_status = "Offloading";
					break;
				case APPLICATION_STATUS.LOGGEDIN:
					app_status = "LoggedIn";
					break;
				case APPLICATION_STATUS.NOTLOGGEDIN:
					app_status = "Not Logged In";
					break;
				case APPLICATION_STATUS.LoggedIn:
					app_status = "Logged In With Run";
					break;
				case APPLICATION_STATUS.AtHome:
					app_status = "At Home";
					break;
				case APPLICATION_STATUS.APP_STATUS_STARTAPP:
					app_status = "Start App";
					break;
				case APPLICATION_STATUS.APP_STATUS_RUNSDOWNLOADED:
					app_status = "Runs Downloaded";
					break;
				case APPLICATION_STATUS.APP_STATUS_DELIVERY_COMPLETE:
					app_status = "App Delivery Complete";
					break;
				case APPLICATION_STATUS.AWAITING_RUN:
					app_status = "Awaiting Run";
					break;
				case APPLICATION_STATUS.NO_RUN:
					app_status = "No Run";
					break;
				case APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD:
					app_status = "Warehouse Waiting To Load";
					break;
				case APPLICATION_STATUS.WAREHOUSE_LOADING:
					app_status = "Warehouse Loading";
					break;
				case APPLICATION_STATUS.RUN_COMPLETE:
					app_status = "Run Complete";
					break;
				case APPLICATION_STATUS.ARRIVED_CUSTOMER_WAITING_TO_UNLOAD:
					app_status = "Arrived Customer Waiting To Unload";
					break;
				case APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD:
					app_status = "Arrived Store Waiting To Unload";
					break;
				case APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD:
					app_status = "Departed Customer Waiting To Load";
					break;
				case APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD:
					app_status = "Departed Store Waiting To Load";
					break;
				case APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE:
					app_status = "Awaiting Unload At Warehouse";
					break;
				case APPLICATION_STATUS.CHECKING_ITEMS:
					app_status = "Checking Items";
					break;
				case APPLICATION_STATUS.TRANSPORTING_LOAD:
					app_status = "Transporting Load";
					break;
				case APPLICATION_STATUS.WRKD_UNLOAD:
					app_status = "Warehouse Unload";
					break;
				case APPLICATION_STATUS.DELIVERY_COMPLETE:
					app_status = "Delivery Complete";
					break;
				case APPLICATION_STATUS.LOGGING_OFF:
					app_status = "Logging Off";
					break;
				case APPLICATION_STATUS.ARRIVED_AT_DEPOT:
					app_status = "Arrived At Depot";
					break;
				case APPLICATION_STATUS.ARRIVED_AT_LOCATION:
					app_status = "Arrived At Location";
					break;
				case APPLICATION_STATUS.BackgroundSyncAtPickupLocation:
					app_status = "Background Sync At Pickup Location";
					break;
				case APPLICATION_STATUS.ScannedBarcodesAtDelivery:
					app_status = "Scanned Barcodes At Delivery";
					break;
				case APPLICATION_STATUS.ScannedMetrosAtPickupLocation:
					app_status = "Scanned Metros At Pickup Location";
					break;
				
			}
			
			return app_status;
		}
		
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
			set 
			{
				// Save.
				value.LastTimeUpdated = DateTime.Now;
				ApplicationStateRepository.Save(value);
			}
		}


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
		
		public static void Update(ApplicationState state)
		{
			ApplicationStateRepository.Save(state);
		}
		
		public static void Delete(ApplicationState state)
		{
			ApplicationStateRepository.Delete(state);
		}
		
		public static void SetStatus(APPLICATION_STATUS status) 
		{
			ApplicationState state = Current;
			state.Status = GetApplicationStatus(status);
			state.LastTimeUpdated = DateTime.Now;
			Update(state);
		}
		
		
		public static void ClearCurrentState()
		{
		    ClearCurrentState(true, false);
		}
		
		public static void ClearCurrentState(bool clearRunSheetGuid, bool clearStatus)
		{
			ApplicationStateRepository.ClearLocationIndexes();
			ApplicationState state = ApplicationStateManager.Current;
			if( clearRunSheetGuid )
			    state.RunSheetGuid = null;
			state.CurrentLocationIndex = -1;
			state.CurrentLocationSiteCode = null;
			state.NextLocationSiteCode = null;
			state.ScheduledDepartUpdatesString = null;
			state.LocationOrder.Clear();
			if( clearStatus )
			    state.Status = string.Empty;
			ApplicationStateManager.Update(state);
		}
	    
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
