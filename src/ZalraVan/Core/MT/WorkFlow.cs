/*
 * Drives the delivery run through its statuses by applying commands to the current status. A
 * transition table maps each allowed status and command pair to the next status. When a pair is
 * absent, MoveNext falls back to a result chosen by the command alone, so CurrentState is never
 * left at UNKNOWN. Every move is saved through ApplicationStateManager.SetStatus and logged. The
 * instance copies the stored status once at construction, so status changes made elsewhere are
 * seen only after ResetToState or in a new WorkFlow.
 */
using System.Collections.Generic;
using System.Linq;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Core.MT.DataAccessLayer;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Core.MT
{
	public class WorkFlow
	{
	    /// <summary>
	    /// Lookup key pairing a status with a command. It compares by value, so a key built fresh
	    /// in GetNext finds the matching entry built in the constructor.
	    /// </summary>
	    private class ApplicationStateTransition
	    {
	        private readonly ApplicationStateManager.APPLICATION_STATUS CurrentState;
	        private readonly Command Command;
	
	        public ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS currentState, Command command)
	        {
	            this.CurrentState = currentState;
	            this.Command = command;
	        }

	        /// <summary>
	        /// Equal pairs give equal hashes, as Dictionary requires. Without these overrides, keys
	        /// would compare by reference and every lookup in GetNext would miss.
	        /// </summary>
	        public override int GetHashCode()
	        {
	        	return 17 + 31 * CurrentState.GetHashCode() + 31 * Command.GetHashCode();
	        }

	        /// <summary>
	        /// Returns true only for another ApplicationStateTransition with the same status and
	        /// the same command; null or any other type gives false.
	        /// </summary>
	        public override bool Equals(object obj)
	        {
	            ApplicationStateTransition other = obj as ApplicationStateTransition;
	            return other != null && CurrentState == other.CurrentState && Command == other.Command;
	        }
	    }
	
	    /// <summary>
	    /// The same command can lead to different statuses depending on where the run is. For
	    /// example, RETURN_TO_WAREHOUSE gives ARRIVED_WAREHOUSE from DEPARTED_WAREHOUSE but
	    /// RETURNED_TO_WAREHOUSE from DEPARTED_LOCATION. One path through the table is APP_STARTED,
	    /// LOG_ON, ACK_RUNSHEET, ARRIVE_WAREHOUSE, LOAD_ITEMS_WAREHOUSE, DEPART_WAREHOUSE, then
	    /// ARRIVE_LOCATION, DELIVER_ITEMS_LOCATION and DEPART_LOCATION per stop, and finally
	    /// RETURN_TO_WAREHOUSE and COMPLETE_RUN.
	    /// </summary>
	    private Dictionary<ApplicationStateTransition, ApplicationStateManager.APPLICATION_STATUS> transitions;
	
	    /// <summary>
	    /// Fallback target for each command, used only when transitions has no entry for the pair.
	    /// It can differ from the table: Back leads to UNABLE_TO_COMPLETE_LOCATION here, but to
	    /// DEPARTED_STORE_WAITING_TO_LOAD from ARRIVED_STORE_WAITING_TO_UNLOAD in the table.
	    /// </summary>
	    private Dictionary<Command, ApplicationStateManager.APPLICATION_STATUS> commandResults;
	
	    /// <summary>
	    /// In-memory copy of the status. MoveNext and ResetToState change it and save it together,
	    /// keeping it aligned with the stored record.
	    /// </summary>
	    public ApplicationStateManager.APPLICATION_STATUS CurrentState { get; private set; }
	
	    public WorkFlow()
	    {
	        // Read once here from the stored record. An unreadable or missing record gives
	        // APP_STARTED. Stored text that parses to nothing gives UNKNOWN, which has no outgoing
	        // transitions, so the first MoveNext then always takes the fallback.
	        CurrentState = ApplicationStateManager.CurrentStatus;
	
	        // Every key must be unique, because a duplicate status and command pair would make the
	        // collection initializer throw when any WorkFlow is constructed. Two groups of
	        // statuses share this table. One is the sequence that starts at APP_STARTED; the other
	        // starts at NO_RUN, APP_STATUS_STARTAPP or LoggedIn. DEPARTED_LOCATION and
	        // UNABLE_TO_COMPLETE_LOCATION link them through DriverStartExecution, ARRIVE and
	        // RETURNED_TO_WAREHOUSE. No entry leads to UNKNOWN.
	        transitions = new Dictionary<ApplicationStateTransition, ApplicationStateManager.APPLICATION_STATUS>
	        {
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.APP_STARTED, Command.LOG_ON), ApplicationStateManager.APPLICATION_STATUS.LOGGED_IN },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.LOGGED_IN,     Command.ACK_RUNSHEET), ApplicationStateManager.APPLICATION_STATUS.START_OF_DAY },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.START_OF_DAY,  Command.ARRIVE_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_WAREHOUSE, Command.LOAD_ITEMS_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE, Command.DEPART_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_WAREHOUSE, Command.RETURN_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_WAREHOUSE }, //Return to the warehouse.
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_WAREHOUSE, Command.ARRIVE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_WAREHOUSE, Command.UNABLE_TO_COMPLETE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION }, //Unable to complete location.
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION, Command.DELIVER_ITEMS_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION, Command.UNABLE_TO_COMPLETE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION, Command.PICKUP_ITEMS_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION },
				{ new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION, Command.PICKUP_ITEMS_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION },
	           	{ new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION, Command.DEPART_LOCATION), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION, Command.DEPART_LOCATION), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.END_OF_DAY), ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.RETURN_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.ARRIVE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.UNABLE_TO_COMPLETE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.ARRIVE_LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.DEPART_LOCATION), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.END_OF_DAY), ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.RETURN_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE, Command.END_OF_DAY), ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE, Command.COMPLETE_RUN), ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY, Command.RETURN_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY, Command.COMPLETE_RUN), ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY, Command.LOG_OFF), ApplicationStateManager.APPLICATION_STATUS.APP_STARTED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETED, Command.END_OF_DAY), ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETED, Command.LOG_OFF), ApplicationStateManager.APPLICATION_STATUS.APP_STARTED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.NO_RUN, Command.RUN_SHEET_DOWNLOADED), ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_STARTAPP, Command.RUN_SHEET_DOWNLOADED), ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.NO_RUN, Command.RunSheetPrompt), ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_STARTAPP, Command.RunSheetPrompt), ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN, Command.START_RUN), ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_RUNSDOWNLOADED, Command.START_RUN), ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.LoggedIn, Command.START_RUN), ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD, Command.DepartWarehouse), ApplicationStateManager.APPLICATION_STATUS.DEPARTED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING, Command.DepartWarehouse), ApplicationStateManager.APPLICATION_STATUS.DEPARTED },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED, Command.RETURNED_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_LOADING },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED, Command.DriverStartExecution), ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.DriverStartExecution), ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.DriverStartExecution), ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.ARRIVE), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.ARRIVE), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD, Command.LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_LOCATION, Command.LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.LOCATION), ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.HAVE_UNLOADED), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.QUIT), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.Back), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.DEPART), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD, Command.DEPART), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD, Command.DEPART), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD, Command.RE_START), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD, Command.RE_START), ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.ArrivingAtLocation), ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION, Command.RETURNED_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION, Command.RETURNED_TO_WAREHOUSE), ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE, Command.UNLOADING_FINISHED), ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETE },
	            { new ApplicationStateTransition(ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY, Command.RUN_COMPLETE), ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETE },
	        };
	
			// Every command used as a key in transitions has an entry here. LOGGING_OFF also has
			// one; it appears in no transition, so it always reaches NOTLOGGEDIN through the
			// fallback, with warnings logged. Duplicate keys would throw here as well.
			commandResults = new Dictionary<Command, ApplicationStateManager.APPLICATION_STATUS>
			{
				{ Command.ACK_RUNSHEET, ApplicationStateManager.APPLICATION_STATUS.START_OF_DAY},          //Command.ACK_RUNSHEET
				{ Command.ARRIVE_LOCATION, ApplicationStateManager.APPLICATION_STATUS.ARRIVED_LOCATION},    //Command.ARRIVE_LOCATION 
				{ Command.ARRIVE_WAREHOUSE, ApplicationStateManager.APPLICATION_STATUS.ARRIVED_WAREHOUSE},  //Command.ARRIVE_WAREHOUSE
				{ Command.COMPLETE_RUN, ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETED},          //Command.COMPLETE_RUN
				{ Command.DELIVER_ITEMS_LOCATION, ApplicationStateManager.APPLICATION_STATUS.ITEMS_DELIVERED_LOCATION}, //Command.DELIVER_ITEMS_LOCATION
				{ Command.DEPART_LOCATION, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION},   //Command.DEPART_LOCATION
				{ Command.DEPART_WAREHOUSE, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_WAREHOUSE}, //Command.DEPART_WAREHOUSE
				{ Command.END_OF_DAY, ApplicationStateManager.APPLICATION_STATUS.END_OF_DAY},			   //Command.END_OF_DAY
				{ Command.LOAD_ITEMS_WAREHOUSE, ApplicationStateManager.APPLICATION_STATUS.ITEMS_LOADED_WAREHOUSE}, //Command.LOAD_ITEMS_WAREHOUSE
				{ Command.LOG_OFF, ApplicationStateManager.APPLICATION_STATUS.APP_STARTED},                //Command.LOG_OFF
				{ Command.LOG_ON, ApplicationStateManager.APPLICATION_STATUS.LOGGED_IN},                   //Command.LOG_ON 
				{ Command.PICKUP_ITEMS_LOCATION,ApplicationStateManager.APPLICATION_STATUS.ITEMS_PICKED_UP_LOCATION}, //Command.PICKUP_ITEMS_LOCATION
				{ Command.RETURN_TO_WAREHOUSE, ApplicationStateManager.APPLICATION_STATUS.RETURNED_TO_WAREHOUSE}, // Command.RETURN_TO_WAREHOUSE
				{ Command.RUN_SHEET_DOWNLOADED, ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN},
				{ Command.RunSheetPrompt, ApplicationStateManager.APPLICATION_STATUS.AWAITING_RUN},
				{ Command.START_RUN, ApplicationStateManager.APPLICATION_STATUS.WAREHOUSE_WAITING_TO_LOAD},
				{ Command.DepartWarehouse, ApplicationStateManager.APPLICATION_STATUS.DEPARTED},
				{ Command.DriverStartExecution, ApplicationStateManager.APPLICATION_STATUS.TRANSPORTING_LOAD},
				{ Command.ARRIVE, ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_LOCATION},
				{ Command.LOCATION, ApplicationStateManager.APPLICATION_STATUS.ARRIVED_STORE_WAITING_TO_UNLOAD},
				{ Command.HAVE_UNLOADED, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_STORE_WAITING_TO_LOAD},
				{ Command.QUIT, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_CUSTOMER_WAITING_TO_LOAD},
				{ Command.Back, ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION},
				{ Command.DEPART, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION},
				{ Command.RE_START, ApplicationStateManager.APPLICATION_STATUS.DEPARTED_LOCATION},
				{ Command.ArrivingAtLocation, ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE},
				{ Command.RETURNED_TO_WAREHOUSE, ApplicationStateManager.APPLICATION_STATUS.AWAITING_UNLOAD_AT_WAREHOUSE},
				{ Command.UNLOADING_FINISHED, ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETE},
				{ Command.RUN_COMPLETE, ApplicationStateManager.APPLICATION_STATUS.RUN_COMPLETE},
				{ Command.LOGGING_OFF, ApplicationStateManager.APPLICATION_STATUS.NOTLOGGEDIN},
				{ Command.UNABLE_TO_COMPLETE_LOCATION, ApplicationStateManager.APPLICATION_STATUS.UNABLE_TO_COMPLETE_LOCATION} // Command.UNABLE_TO_COMPLETE_LOCATION
			};
	    }
	    
	    /// <summary>
	    /// Forces a status without consulting either table and saves it. Use it to realign this
	    /// instance with the stored record. No log entry is written.
	    /// </summary>
	    public void ResetToState(ApplicationStateManager.APPLICATION_STATUS status)
	    {
	    	CurrentState = status;
	    	ApplicationStateManager.SetStatus(status);
	    }
	
	    /// <summary>
	    /// Builds a fresh key from the current status and the command. Because no transition leads
	    /// to UNKNOWN, an UNKNOWN result here means the pair is absent.
	    /// </summary>
	    private ApplicationStateManager.APPLICATION_STATUS GetNext(Command command)
	    {
	        ApplicationStateTransition state = new ApplicationStateTransition(CurrentState, command);
			ApplicationStateManager.APPLICATION_STATUS next;
			if (!transitions.TryGetValue(state, out next))
			{
				// The values are concatenated directly, so this warning shows enum names, not
				// display text.
				Log.LogWarn("GetNext() - Invalid transition: " + CurrentState + " -> " + command);
				next = ApplicationStateManager.APPLICATION_STATUS.UNKNOWN;
			}
			return next;
	    }
	
	    /// <summary>
	    /// Returns and saves the new status. For example, in ARRIVED_WAREHOUSE the only table entry
	    /// is for LOAD_ITEMS_WAREHOUSE, so DEPART_WAREHOUSE misses, two warnings are logged, and
	    /// the fallback sets DEPARTED_WAREHOUSE anyway.
	    /// </summary>
	    public ApplicationStateManager.APPLICATION_STATUS MoveNext(Command command)
	    {
	    	ApplicationStateManager.APPLICATION_STATUS oldState = CurrentState;
	        CurrentState = GetNext(command);
	        // Fallback path: the result depends on the command alone, whatever the previous status
	        // was.
	        if (CurrentState == ApplicationStateManager.APPLICATION_STATUS.UNKNOWN)
	        {
	        	ApplicationStateManager.APPLICATION_STATUS state;
	        	// The bool result is ignored. For a command missing from commandResults,
	        	// TryGetValue writes the default value, APP_STARTED, which then becomes the
	        	// current status.
	        	commandResults.TryGetValue(command, out state);
				Log.LogWarn("MoveNext() - Setting state to " + state);
	        	CurrentState = state;
	        }
	        // Saved on every call, including fallbacks, so the stored status matches CurrentState
	        // once MoveNext returns.
	        ApplicationStateManager.SetStatus(CurrentState);
	        // Both statuses are logged in their stored form: display text for statuses that have
	        // it, enum names for the rest.
	        Log.LogInfo("Moving from " + ApplicationStateManager.GetApplicationStatus(oldState) + 
	                    " to " + ApplicationStateManager.GetApplicationStatus(CurrentState) +
	                    " because of " + GetCommandString(command));
	        return CurrentState;
	    }
	
	    /// <summary>
	    /// Commands with a case get fixed text, and any other command falls to ToString, so the log
	    /// line always names the command.
	    /// </summary>
	    public string GetCommandString(Command command)
	    {
	        string str = "Unknown";
	        switch (command)
	        {
	            case Command.LOG_ON:
	                str = "LOG_ON";
	                break;
	            case Command.ACK_RUNSHEET:
	                str = "ACK_RUNSHEET";
	                break;
	            case Command.ARRIVE_WAREHOUSE:
	                str = "ARRIVE_WAREHOUSE";
	                break;
	            case Command.LOAD_ITEMS_WAREHOUSE:
	                str = "LOAD_ITEMS_WAREHOUSE";
	                break;
	            case Command.DEPART_WAREHOUSE:
	                str = "DEPART_WAREHOUSE";
	                break;
	            case Command.ARRIVE_LOCATION:
	                str = "ARRIVE_LOCATION";
	                break;
	            case Command.DELIVER_ITEMS_LOCATION:
	                str = "DELIVER_ITEMS_LOCATION";
	                break;
	            case Command.PICKUP_ITEMS_LOCATION:
	                str = "PICKUP_ITEMS_LOCATION";
	                break;
	            case Command.DEPART_LOCATION:
	                str = "DEPART_LOCATION";
	                break;
	            case Command.UNABLE_TO_COMPLETE_LOCATION:
	                str = "UNABLE_TO_COMPLETE_LOCATION";
	                break;
	            case Command.END_OF_DAY:
	                str = "END_OF_DAY";
	                break;
	            case Command.RETURN_TO_WAREHOUSE:
	                str = "RETURN_TO_WAREHOUSE";
	                break;
	            case Command.COMPLETE_RUN:
	                str = "COMPLETE_RUN";
	                break;
	            case Command.LOG_OFF:
	                str = "LOG_OFF";
	                break;
	            default:
	                str = command.ToString();
	                break;
	        }
	        return str;
	    }
	}
}
