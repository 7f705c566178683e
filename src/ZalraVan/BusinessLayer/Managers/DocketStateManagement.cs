/*
 * Turns DOCKET_STATUS values into the status strings stored on dockets and used by DocketManager.
 * DELIVERED and ON_VAN are aliases of COMPLETED and UNKNOWN, so they give "Completed" and
 * "Unknown".
 */
using Mivoza.Runtime.Logging;
using ZalraVan.DataAccessLayer;

namespace ZalraVan.BusinessLayer.Managers
{
	public static class DocketStateManagement
	{
		public enum DOCKET_STATUS
		{
			RECEIVED = 0,
			ACCEPTED = 1,
			STARTED = 2,
			COMPLETED = 3,
			REJECTED = 4,
			ACKNOWLEDGED = 5,
			NEW = 6,
			UNKNOWN = 7,
			DELIVERED = COMPLETED,
			ON_VAN = UNKNOWN,
		}

		public static string GetDocketStatus(DOCKET_STATUS status)
		{
			// Any cast value outside 0 to 7 matches no case and keeps this default.
			var str = "Unknown";

			switch (status)
			{
				case DOCKET_STATUS.RECEIVED:
					str = "Received";
					break;

				case DOCKET_STATUS.ACKNOWLEDGED:
					str = "Acknowledged";
					break;

				case DOCKET_STATUS.ACCEPTED:
					str = "Accepted";
					break;

				case DOCKET_STATUS.STARTED:
					str = "Started";
					break;
				case DOCKET_STATUS.COMPLETED:
					str = "Completed";
					break;
				case DOCKET_STATUS.REJECTED:
					str = "Rejected";
					break;
				case DOCKET_STATUS.NEW:
					str = "New";
					break;
				case DOCKET_STATUS.UNKNOWN:
					str = "Unknown";
					break;
			}

			return str;
		}
	}
}
