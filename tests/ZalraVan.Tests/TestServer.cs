using System;
using Microsoft.Data.Sqlite;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;
using ZalraVan.Core.MT;
using ZalraVan.Server;
using ZalraVan.Services;
using AppSettings = ZalraVan.Settings.IOS.Settings;

namespace ZalraVan.Tests
{
	// A fresh back-end stand-in on a free loopback port, with the app pointed at it as AppDelegate.RefreshHessianServices does.
	static class TestServer
	{
		// A new server gets none of the updates still queued for an earlier one.
		public static BackEnd Start()
		{
			// Emptied before the new server starts, so leftover updates never reach it.
			EmptyQueue();
			return PointAt(BackEnd.Start());
		}

		// Emptied in place: deleting the file while an earlier queue thread still writes would leave its journal to corrupt the new one.
		// The depart updates an earlier test left waiting are dropped with it.
		public static void EmptyQueue()
		{
			// Timers are cleared before the delete, so none of them can add a record after it.
			RunStatusManager.ClearDepartTimers();
			var db = new Mivoza.Runtime.DataLayer.DatabaseHelper("Mivoza", false);
			// Without pooling, disposing the connection closes the database file and holds no
			// handle to it.
			using (var connection = new SqliteConnection("Data source=" + db.DBPath + ";Pooling=False"))
			{
				connection.Open();
				var command = connection.CreateCommand();
				command.CommandText = "DELETE FROM ServerUpdateQueueRecord";
				command.ExecuteNonQuery();
			}
			// The queues are rebuilt from the now empty table.
			ServerUpdateQueue.RecoverTasks();
		}

		public static BackEnd PointAt(BackEnd backEnd)
		{
			// Written without Settings.PropertyChanged: a running app (App) is not to re-point and ping for every test's server.
			Refractored.Xam.Settings.CrossSettings.Current.AddOrUpdateValue("server", backEnd.Url);
			AppSettings.DeviceID = "ZV-DEVICE-01";
			AppSettings.DeviceIP = "127.0.0.1";
			AppSettings.UserName = "device";
			AppSettings.Password = "device-secret";
			// Read back through AppSettings, so the wrappers get the values the app itself would
			// use.
			string server = AppSettings.Server, user = AppSettings.UserName, password = AppSettings.Password;
			HessianCodeTableWrapper.SetSettings(server, HessianServicesConfig.CODE_TABLE_HESSIAN_SERVICE, user, password);
			HessianGeoLocationWrapper.SetSettings(server, HessianServicesConfig.GEOLOCATIONS_HESSIAN_SERVICE, user, password);
			HessianMessageWrapper.SetSettings(server, HessianServicesConfig.MESSAGING_HESSIAN_SERVICE, user, password);
			HessianSecurityWrapper.SetSettings(server, HessianServicesConfig.SECURITY_HESSIAN_SERVICE, user, password);
			HessianRunSheetWrapper.SetSettings(server, HessianServicesConfig.RUNSHEET_HESSIAN_SERVICE, user, password, AppSettings.MessageDefaultTimeoutSeconds);
			HessianDriverWrapper.SetSettings(server, HessianServicesConfig.DRIVER_HESSIAN_SERVICE, user, password);
			HessianXcsWrapper.SetSettings(server, HessianServicesConfig.XCS_HESSIAN_SERVICE, user, password);
			HessianXcsQueuesWrapper.SetSettings(server, HessianServicesConfig.XCS_QUEUES_HESSIAN_SERVICE, user, password);
			// Points the network check at the new server's address.
			NetworkUtility.Instance.Initialise(new Uri(server));
			// Constructed only for what construction does; the instances are not kept.
			new Mivoza.Runtime.DataLayer.DatabaseHelper("Mivoza", false);
			new ZalraVan.DataLayer.DatabaseHelper("ZalraVanMobile", false);
			return backEnd;
		}
	}
}
