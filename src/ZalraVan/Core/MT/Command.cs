namespace ZalraVan.Core.MT
{
	// The commands WorkFlow.MoveNext takes: those of the WorkFlow table, then those the screens send.
	public enum Command
	{
		/// <summary>
		/// Members take implicit values from 0 in this order, so inserting one shifts every later
		/// value for any code that uses the numbers.
		/// </summary>
		LOG_ON,
		ACK_RUNSHEET,
		ARRIVE_WAREHOUSE,
		LOAD_ITEMS_WAREHOUSE,
		DEPART_WAREHOUSE,
		RETURN_TO_WAREHOUSE,
		ARRIVE_LOCATION,
		UNABLE_TO_COMPLETE_LOCATION,
		DELIVER_ITEMS_LOCATION,
		PICKUP_ITEMS_LOCATION,
		DEPART_LOCATION,
		END_OF_DAY,
		COMPLETE_RUN,
		LOG_OFF,
		RUN_SHEET_DOWNLOADED,
		RunSheetPrompt,
		START_RUN,
		DepartWarehouse,
		DriverStartExecution,
		ARRIVE,
		LOCATION,
		HAVE_UNLOADED,
		QUIT,
		Back,
		DEPART,
		RE_START,
		ArrivingAtLocation,
		RETURNED_TO_WAREHOUSE,
		UNLOADING_FINISHED,
		RUN_COMPLETE,
		LOGGING_OFF
	}
}
