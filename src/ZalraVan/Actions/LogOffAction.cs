/*
 * Logs the current user off: stored login details are cleared, then, if a user is authenticated,
 * the server is told of the log off and GPS updates stop. In the background the log off is put off
 * while a run is in progress or updates are still queued. In the foreground the app switches to
 * the login screen with an overlay and drains the update queue on a worker task while showing
 * progress. It then logs off, and back on the main thread moves the workflow out of the
 * logging-off state and clears run sheets.
 */
using System;
using System.Threading.Tasks;
using ZalraVan.BusinessLayer.Managers;
using UIKit;
using ZalraVan.Core.MT;
using ZalraVan.Settings.IOS;
using System.Runtime.InteropServices;
using ZalraVan.Dialogs;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.QueueManagement;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers.IOS;

namespace ZalraVan.Actions
{
	using Settings = ZalraVan.Settings.IOS.Settings;

	/// <summary>
	/// LogOff action, requires the supplied sender to be a UIBarButtonItem
	/// </summary>
	public class LogOffAction
	{
		/// <summary>
		/// Overlay created on the main thread in the foreground path; the progress updates and the
		/// final Hide both reach it through this field.
		/// </summary>
		LoadingOverlay loadPop;

		/// <summary>
		/// Binds the C runtime exit function so the process can be ended with a status code.
		/// </summary>
		[DllImport ("__Internal", EntryPoint="exit")]
		public static extern void exit (int status);

		public LogOffAction (UIBarButtonItem sender)
		{
		}

		public LogOffAction ()
		{
		}

		/// <summary>
		/// runningInBackground chooses between a quiet log off that is put off when work is pending
		/// and an interactive log off that waits for queued updates before telling the server.
		/// </summary>
		public void action(bool runningInBackground)
		{
			// Stored login details are cleared before any check, so they are gone even when no
			// user is authenticated or the background path returns early.
			ApplicationStateManager.SetLogin (string.Empty, string.Empty);

			if (AuthenticationManager.Current != null) 
			{
				if (AuthenticationManager.Current.IsAuthenticated) 
				{
					if (runningInBackground) 
					{
						var currentRunSheet = RunSheetManager.GetCurrent ();

						if (currentRunSheet != null && currentRunSheet.InProgress ()) 
						{
							Log.LogInfo (string.Format ("Log off in background - Not sending log off as run in progress"));
							return;
						}

						// Any pending update for the current run sheet puts off the log off.
						if (ServerUpdateQueue.GetQueueCount (ApplicationStateManager.Current.RunSheetGuid, true) > 0)
						{
							Log.LogInfo (string.Format ("Log off in background - Not sending log off as run updates to be sent"));
							return;
						}

						AuthenticationManager.LogoffAsync (Settings.LogoffDelaySeconds, ApplicationStateManager.Current.RunSheetGuid);
						GPSLocationManager.getInstance ().StopUpdatingLocations ();
						Log.LogInfo (string.Format ("Stopped Updating Locations"));
					} 
					else
					{
						// UI changes are sent to the main thread; the login controller becomes
						// root before the overlay is added to its view.
						AppDelegate.window.RootViewController.InvokeOnMainThread (() => {
							//Show logging off popup
							AppDelegate.window.RootViewController = AppDelegate.LoginNavigationController;
							loadPop = new LoadingOverlay (AppDelegate.LoginNavigationController.View.Bounds, "Logging Out.....");
							AppDelegate.LoginNavigationController.View.Add (loadPop);

							//Clear the run sheet
							AppDelegate.runSheetViewController = null;
						});

						Task.Factory.StartNew (() => {

							try {
								var runSheetGuid = ApplicationStateManager.Current.RunSheetGuid;

								var initialCount = ServerUpdateQueue.GetQueueCount (runSheetGuid, true);
								var count = initialCount;

								// SkipChecks is raised and the queues woken only when something is
								// waiting; the finally block lowers it again in every case.
								if (count > 0) {
									TaskQueueSendImage.SkipChecks = true;
									ServerUpdateQueue.WakeUpQueues (true, true, runSheetGuid);
								}

								while (count > 0) {
									AppDelegate.LoginNavigationController.InvokeOnMainThread (() => 
										{
											// Example: initialCount 10 and count 4 gives (10 - 4)
											// / 10 * 100 = 60%.
											var percentComplete = (int)(((float)(initialCount - count) / (float)initialCount) * 100);	
											loadPop.loadingLabel.Text = string.Format ("Please wait.\r\nSending updates... ({0}%)", percentComplete);
											loadPop.RefreshLoadingLabel ();
										});

									count = ServerUpdateQueue.GetQueueCount (runSheetGuid, true);

									// Raising the baseline when new updates arrive keeps the
									// percentage from going negative: with initialCount 5 and
									// count 8, the next tick uses 8 and shows 0%.
									if (count > initialCount) {
										initialCount = count;
									}

									// Polls once a second until the queue for this run sheet is
									// empty.
									System.Threading.Thread.Sleep (1000);
								}

								// Both branches log off; only when updates were pending are the
								// queues also returned to normal running.
								if (initialCount > 0) 
								{
									AuthenticationManager.LogoffAsync (Settings.LogoffDelaySeconds, runSheetGuid);
									ServerUpdateQueue.ContinueQueuesAsNormal (true, runSheetGuid);
								} 
								else 
								{
									AuthenticationManager.LogoffAsync (Settings.LogoffDelaySeconds, runSheetGuid);
								}

								GPSLocationManager.getInstance ().StopUpdatingLocations ();
								Log.LogInfo (string.Format ("Stopped Updating Locations"));

							} catch (Exception ex) {
								// Failures are logged and not rethrown, so the continuation still
								// runs and hides the overlay.
								Log.LogErrorStr("Failed to loggoff user from server", ex);
							}
							finally
							{
								//Make sure we resume talking to the server normally
								TaskQueueSendImage.SkipChecks = false;
							}
						}).ContinueWith((t) => {
							AppDelegate.LoginNavigationController.InvokeOnMainThread(() => 
								{
									try {
										//Complete logging off if that is the current status
										if(ApplicationStateManager.Current.Status == ApplicationStateManager.GetApplicationStatus(ApplicationStateManager.APPLICATION_STATUS.LOGGING_OFF))
										{
											AppDelegate.WorkFlow.MoveNext (Command.LOGGING_OFF);
											ApplicationStateManager.ClearCurrentState ();
										}

										RunSheetManager.ClearRunSheets();

									} 
									catch (Exception ex)
									{
										Log.LogErrorStr("Error moving to Log on state", ex);
									}
									finally
									{
										loadPop.Hide ();
									}
								});

						}, TaskScheduler.FromCurrentSynchronizationContext ());
					}
				}
			}
		}

		/// <summary>
		/// Logs and ends the process with status 0 through the native exit import.
		/// </summary>
		private void TerminateWithSuccess()
		{
			Log.LogInfo ("---------- Application Terminated By User---------");
			exit (0);
		}
	}
}
