/*
 * Sends driver GPS positions to the server through the task queue. Positions are either sent at
 * once or buffered until BatchSize is reached. The buffer and batch size are static, so all
 * callers share them.
 */
using System;                                                    
                                                                 
using Mivoza.Runtime.Logging;
using System.Collections.Generic;
using Refractored.Xam.Settings.Abstractions;
using ZalraVan.Settings.IOS;

using au.com.pelreza.mobile.geolocationmanagement;

namespace ZalraVan.BusinessLayer.Managers
{
	public static class WebPositionsManager
    {
		private static List<MobileWebPosition> positions;
		private static int BatchSize;

		static WebPositionsManager()
		{
			positions = new List<MobileWebPosition>();
			// The default of 5 is set first, so it is still used if reading GPSBatchSize from
			// settings throws.
			BatchSize = 5;
			try {
				BatchSize = global::ZalraVan.Settings.IOS.Settings.GPSBatchSize;
			} catch (Exception) {
				Log.LogWarn ("Unable to set GPS Batch size - using 5");
			}
		}

		public static void ReportLocations (String driverGUID, String deviceIP, MobileWebPositionCollection webPositions)
		{
			new TaskQueueAddMobileWebPositions (driverGUID, deviceIP, webPositions).Enqueue();
		}


		public static void AddLocationForBatchProcessing(String driverGUID, String deviceIP, MobileWebPosition webPosition)
		{
			// The position is added before the size check. With a batch size of 5, the fifth call
			// sends all five positions and empties the buffer.
			positions.Add (webPosition);
			// every so ofter, send them to the server
			if (positions.Count < BatchSize)
				return;

			lock(positions)
			{
				// The buffer is copied to an array before Clear, so the queued collection keeps
				// its positions.
				ReportLocations(driverGUID, deviceIP, new MobileWebPositionCollection(positions.ToArray ()));
				positions.Clear ();
			}
		}

		public static void SendNow(String driverGUID, String deviceIP, MobileWebPosition webPosition)
		{
			// Bypasses the buffer; positions already buffered stay there until the next batch is
			// sent.
			ReportLocations (driverGUID, deviceIP, new MobileWebPositionCollection (new MobileWebPosition [] {webPosition}));
		}
    }
}
