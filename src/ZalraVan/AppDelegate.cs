/*
 * Acts as the iOS application delegate and starts every part of the app. At launch it starts crash
 * reporting and logging, loads the connection settings and, if they are complete, configures the
 * Hessian service wrappers, the network layer, the two databases, battery monitoring, the
 * notification worker and the barcode scanner, then shows the login screen. If the settings are
 * incomplete it first loads defaults from the settings bundle, and shows a settings-missing screen
 * if they are still incomplete. Remote notifications go through a thread-safe queue to a
 * background worker. Reachability changes refresh the device IP, ping the server and register for
 * notifications. A one-minute timer logs the user off after the app has stayed in the background
 * too long.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.BusinessLayer.Managers.IOS;
using ZalraVan.DataLayer;
using ZalraVan.Dialogs;
using ZalraVan.Notifications;
using ZalraVan.Settings.IOS;
using ZalraVan.Services;
using ZalraVan.Views;

using CoreFoundation;
using CoreLocation;
using Foundation;
using UIKit;
using ObjCRuntime;
using AudioToolbox;

using Mivoza.Runtime.iOS;
using Mivoza.Runtime;
using Mivoza.Runtime.DataLayer;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.Network;
using Mivoza.Runtime.QueueManagement;

using ObveTra.Sdk.iOS;

using ZalraVan.Core.MT;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace ZalraVan 
{
	/// <summary>
	/// Registered under this name so the native application delegate lookup can find the class.
	/// Most UI roots and controllers are public static fields so other code can reach them without
	/// a reference to the delegate instance.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : UIApplicationDelegate 
	{	
        /// <summary>
        /// Main window, created in FinishedLaunching before any root controller is assigned to it.
        /// </summary>
        public static UIWindow window;
        
        /// <summary>
        /// Created at launch and shared statically.
        /// </summary>
        public static UITabBarController tabBarController;

        public static UINavigationController RunSheetNavigationController;

        public static UINavigationController DeliveryWindowNavigationController;
        
        public static UINavigationController MessageNavigationController;

        public static UINavigationController SettingsNavigationController;

        public static UINavigationController LoginNavigationController;
        
        public static RunSheetViewController runSheetViewController;
        
        public static DeliveryWindowViewController deliveryWindowViewController;
                
        public static MessagesViewController messageViewController;
        
        public static SettingsViewController settingsViewController;

        /// <summary>
        /// Assigned in InitialiseServices, so it stays null whenever the settings check fails at
        /// launch.
        /// </summary>
        public static WorkFlow WorkFlow;

        /// <summary>
        /// Holds the shared battery monitor instance obtained in InitialiseBatteryMonitoring.
        /// </summary>
        private BatteryStatusMonitor batteryStatusMonitor;

        /// <summary>
        /// Result of the most recent CheckSettings call, refreshed at launch and on every return to
        /// the foreground.
        /// </summary>
        private bool SettingsOK;

        /// <summary>
        /// Accessory session kept statically for access by other code.
        /// </summary>
        public static ExternalAccessory.EASession PrinterSession;

        /// <summary>
        /// Scanner device and its event dispatcher are held in static fields so the static scanner
        /// methods below can reach them.
        /// </summary>
        private static DTDevices LineaDevice;

        private static DTDeviceDelegateEvents LineaDispatcher;

        public AppDelegate (nint handle) : base (handle)
        {
        }
        
        /// <summary>
        /// Condition of the notification worker loop. It is read only after the worker wakes from
        /// its wait, and WillTerminate sets it to false.
        /// </summary>
        private bool ProcessNotifications = true;

        private bool PingServer = true;

        /// <summary>
        /// Interval is 60000 ms, so the inactivity check in activityTimer_Elapsed runs once a
        /// minute while the timer is started.
        /// </summary>
        private System.Timers.Timer activityTimer = new System.Timers.Timer(60000);

        /// <summary>
        /// Current reachability monitor for the server host. RefreshReachability replaces it,
        /// removing the old handler first so status changes are not handled twice.
        /// </summary>
        private Reachability _reachability;
        
        /// <summary>
        /// Set when an authenticated user sends the app to the background. The inactivity check
        /// measures elapsed time from this moment.
        /// </summary>
        private DateTime lastTimeEnteredBackGround = DateTime.Now;

        /// <summary>
        /// Reads the stored settings and reports whether a connection is possible. It returns false
        /// if any of Server, UserName or Password is null, empty or whitespace. Launch and
        /// foreground handling use the result to decide whether to start services or show the login
        /// screen.
        /// </summary>
        private bool CheckSettings()
        {
            ZalraVan.Settings.IOS.Settings.Read();

            if (
                String.IsNullOrWhiteSpace(ZalraVan.Settings.IOS.Settings.Server)
                || String.IsNullOrWhiteSpace(ZalraVan.Settings.IOS.Settings.UserName)
                || String.IsNullOrWhiteSpace(ZalraVan.Settings.IOS.Settings.Password)
                )
            {
                Log.LogWarn("Failed to Read Current Application Settings.");
                return false;
            }

            Log.LogInfo("Application Settings successfully read.");
            
            return true;
        }

        /// <summary>
        /// Producer side of the notification hand-off. ReceivedRemoteNotification enqueues here and
        /// the worker started in InitialiseNotificationQueueHandler dequeues, so the two threads
        /// need no lock.
        /// </summary>
        private ConcurrentQueue<NSDictionary> notificationQueue = new ConcurrentQueue<NSDictionary>();

        /// <summary>
        /// Wakes the notification worker. AutoResetEvent releases one waiter per Set and then
        /// resets itself. Several Set calls before the worker wakes merge into one, so the worker
        /// drains the whole queue each time it wakes.
        /// </summary>
        private AutoResetEvent _queueNotifier = new AutoResetEvent(false);

        /// <summary>
        /// Launch sequence. Logging comes first so every later step can log. Services start only
        /// when the settings are complete. Otherwise the Settings.bundle defaults are registered
        /// and the check is repeated once. If it fails again, a settings-missing controller is
        /// shown. The inactivity timer handler is attached on every path, but the timer only starts
        /// in DidEnterBackground.
        /// </summary>
        public override bool FinishedLaunching(UIApplication app, NSDictionary options)
        {
            // Runs before anything else so crash reporting and the log file already exist when
            // later steps fail.
            InitialiseLogging();
            
            Log.LogInfo("---------- Application V" + CheckVersionStatus.GetCurrentVersion() + " (Build " + CheckVersionStatus.GetCurrentBuildVersion() + ") Started --------");

            // Logs any exception that reaches the app domain unhandled. The handler only records
            // it and does not stop the process from ending.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            window = new UIWindow (UIScreen.MainScreen.Bounds);

            tabBarController = new UITabBarController();
    
            // Example: if the stored Server is blank, this returns false and the else branch below
            // tries the bundle defaults.
            SettingsOK = CheckSettings();

            if (SettingsOK)
            {
                // Services must be up before the root controller, because the login resume check
                // may rely on the databases and network set up here.
                InitialiseServices();
                InitialiseRootController();
                
                // Passes the launch options with the second argument set to true, so a
                // notification that launched the app is handled here rather than through
                // ReceivedRemoteNotification.
                var notificationManager = new NotificationManager();
                notificationManager.ProcessNotifications(options, true);

                // Disabling the idle timer stops the screen from auto-locking while the app runs.
                // WillTerminate turns it back on.
                UIApplication.SharedApplication.IdleTimerDisabled = true;
                
                window.MakeKeyAndVisible ();
            }
            else
            {
                // Copies DefaultValue entries from the settings bundle into the user defaults, so
                // a fresh install can have usable settings without the user opening the Settings
                // app.
                RegisterDefaultsFromSettingsBundle ();
                Log.LogInfo("Restored Application Settings from Default Phone Values");

                // Second and final settings check. No further fallback exists after this.
                SettingsOK = CheckSettings();

                if (SettingsOK)
                {
                    InitialiseServices();
                    InitialiseRootController();

                    var notificationManager = new NotificationManager();
                    notificationManager.ProcessNotifications(options, true);

                    try
                    {
                        window.MakeKeyAndVisible();
                    }
                    catch (Exception e)
                    {
                        Log.LogErrorStr("Failed to display window", e);
                    }
                }
                else
                {
                    // With no usable settings, none of the services start and the window only
                    // shows this controller.
                    window.RootViewController = new NoSuchSettingsController();
                    window.MakeKeyAndVisible();
                }
            }

            // The handler is attached after every launch path, whether or not settings were found.
            activityTimer.Elapsed += activityTimer_Elapsed;

            Log.LogInfo ("Application finished launching");

            return true;
        }

        /// <summary>
        /// Records the unhandled exception in the app log. ExceptionObject is cast with as, so a
        /// non-Exception object is logged as null.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Log.LogErrorStr("********* Unhandled Exception *********", e.ExceptionObject as Exception);
        }

        public static bool RestoringApplicationState { get; set; }
        
        /// <summary>
        /// Reads Settings.bundle/Root.plist and registers each preference's DefaultValue under its
        /// Key in the standard user defaults. Registered defaults are returned only for keys that
        /// have no stored value, so existing settings are never overwritten. If the bundle is
        /// absent the method logs a warning and returns without changes.
        /// </summary>
        private void RegisterDefaultsFromSettingsBundle()
		{			
			// PathForResource returns null when the app contains no Settings.bundle, which is the
			// early exit below.
			string settingsBundle = NSBundle.MainBundle.PathForResource ("Settings", "bundle");
			
			if (null == settingsBundle) 
			{
				Log.LogWarn ("Could not find Settings.bundle");
				return;
			}

            // Key names of the entries inside each PreferenceSpecifiers dictionary of a settings
            // bundle plist.
            var Key = new NSString("Key");
            var DefaultValue = new NSString("DefaultValue");
			
			// PreferenceSpecifiers is the array of preference entries in Root.plist. Each element
			// is a dictionary describing one setting.
			var dictionaries = (NSArray)NSDictionary.FromFile (Path.Combine (settingsBundle, "Root.plist")).ValueForKey (new NSString("PreferenceSpecifiers"));
			
			var keysAndDefaultValues = new NSMutableDictionary ();
			
			// Entries without a Key, such as group headers, and entries without a DefaultValue are
			// skipped. Example: an entry with Key Server and a DefaultValue registers that value
			// for Server, while a group title entry adds nothing.
			foreach (var d in NSArray.FromArray<NSDictionary>(dictionaries))
			{
				var theKey = (NSString)d[Key];
				
				if (theKey != null)
				{
					var defaultValue = d[DefaultValue];
					
					if (null != defaultValue)
                        keysAndDefaultValues.SetValueForKey (defaultValue, theKey);
				}
			}
			
            // Synchronize writes the registered values out before the repeated CheckSettings call
            // reads them back.
            NSUserDefaults.StandardUserDefaults.RegisterDefaults (keysAndDefaultValues);
			NSUserDefaults.StandardUserDefaults.Synchronize();
		}

        /// <summary>
        /// Hex device token from the last successful remote registration. It is null until
        /// RegisteredForRemoteNotifications runs, and RegisterForNotifications uses that to decide
        /// whether to ask the OS for a token.
        /// </summary>
        public string CurrentToken { get; private set; }

        /// <summary>
        /// Called whenever the network comes up. Without a token it asks iOS to register,
        /// marshalled to the main thread. With a token it only re-sends the token to the server if
        /// the earlier send was not recorded as successful. Exceptions are logged and never
        /// propagate to the reachability callers.
        /// </summary>
        private void RegisterForNotifications () 
		{
            try
            {
                if (String.IsNullOrEmpty(CurrentToken))
                {
                    InvokeOnMainThread(() =>
                    {
                        Log.LogInfo("RegisterForNotifications::Registering for remote notifications");

                        // Reads the major version from SystemVersion. Example: "7.1" splits to
                        // "7", which is below 8, so the older single-step remote registration API
                        // is used. On 8 and later the user notification settings are registered
                        // first, and the remote registration follows in
                        // DidRegisterUserNotificationSettings.
                        if (Convert.ToInt16(UIDevice.CurrentDevice.SystemVersion.Split('.')[0].ToString()) < 8)
                        {
                            var notificationTypes = (UIRemoteNotificationType.Alert | UIRemoteNotificationType.Badge | UIRemoteNotificationType.Sound);
                            UIApplication.SharedApplication.RegisterForRemoteNotificationTypes(notificationTypes);
                        }
                        else
                        {
                            Log.LogInfo("RegisterForNotifications::IOS Version is " + UIDevice.CurrentDevice.SystemVersion + ". Calling RegisterUserNotificationSettings.");
                            // Requests alert, badge and sound permissions with no custom
                            // categories (empty NSSet).
                            var settings = UIUserNotificationSettings.GetSettingsForTypes((UIUserNotificationType.Alert | UIUserNotificationType.Badge | UIUserNotificationType.Sound), new NSSet());
                            UIApplication.SharedApplication.RegisterUserNotificationSettings(settings);
                        }
                    });
                }
                else
                {
                    Log.LogInfo("RegisterForNotifications::Already registered for remote notifications (Token - " + this.CurrentToken + ")");

                    // Covers the case where a token exists but queuing it to the server never
                    // succeeded, for example because the network was down at the time.
                    if (!TaskQueueRegisterDeviceIDForNotifications.RegistrationSuccessful)
                    {
                        Log.LogInfo("RegisterForNotifications::Device not registered with Mivoza server to received notifications. Sending token to server...");

                        new TaskQueueRegisterDeviceIDForNotifications(CurrentToken, ZalraVan.Settings.IOS.Settings.DeviceID).Enqueue();
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogErrorStr("RegisterForNotifications::Error", e);
            }
        }

        /// <summary>
        /// Second step of the iOS 8+ registration path. Once the user notification settings are
        /// accepted, the app asks for the remote device token, which arrives in
        /// RegisteredForRemoteNotifications or FailedToRegisterForRemoteNotifications.
        /// </summary>
        public override void DidRegisterUserNotificationSettings(UIApplication application, UIUserNotificationSettings notificationSettings)
        {
            Log.LogInfo("DidRegisterUserNotificationSettings::Now calling RegisterForRemoteNotifications.");
            application.RegisterForRemoteNotifications();
        }

        /// <summary>
        /// Turns the raw token into a string and queues it for the server only when it differs from
        /// the one already held, so repeated registrations with the same token do not create
        /// duplicate server tasks.
        /// </summary>
        public override void RegisteredForRemoteNotifications(UIApplication application, NSData deviceToken)
        {
            // BitConverter gives pairs such as "AB-0C-…". Removing the dashes and lowercasing
            // produces "ab0c…", two hex characters per token byte.
            string deviceTokenStr = BitConverter.ToString(deviceToken.ToArray()).Replace("-", "").ToLowerInvariant();

            if (!String.IsNullOrWhiteSpace(deviceTokenStr))
            {
                deviceTokenStr = deviceTokenStr.Trim('<').Trim('>').Replace(" ", "");
            }

            // On the first registration CurrentToken is null, so any non-null token is stored and
            // sent.
            if (deviceTokenStr != CurrentToken)
            {
                Log.LogInfo("Received registration for remote notifications. Token is " + deviceTokenStr);

                CurrentToken = deviceTokenStr;
                new TaskQueueRegisterDeviceIDForNotifications(deviceTokenStr, ZalraVan.Settings.IOS.Settings.DeviceID).Enqueue();
            }
        }

        /// <summary>
        /// Failure is only logged. CurrentToken stays null, so the next network-up event tries
        /// registration again.
        /// </summary>
        public override void FailedToRegisterForRemoteNotifications(UIApplication application, NSError error)
        {
            Log.LogWarn("Failed to Register for Remote Notifications: " + error.LocalizedDescription);
        }
        
		/// <summary>
		/// Runs when a remote notification arrives while the app is active. It only queues the
		/// payload and signals the worker, so no notification processing happens on this callback's
		/// thread.
		/// </summary>
		public override void ReceivedRemoteNotification (UIApplication application, NSDictionary userInfo)
		{
            Log.LogInfo("Received remote notification " + userInfo.Count + " items in userInfo");

            notificationQueue.Enqueue(userInfo);

            // Signalled after the enqueue, so the worker always finds the item once it wakes.
            _queueNotifier.Set();
        }

        /// <summary>
        /// Starts one long-running background loop that waits for the signal and then processes
        /// every queued notification in arrival order. A failure in one notification is logged and
        /// the loop moves on to the next. There is a 5 second pause after each notification that
        /// processed without an exception.
        /// </summary>
        private void InitialiseNotificationQueueHandler()
        {
            Task.Factory.StartNew(() =>
            {
                while (ProcessNotifications)
                {
                    NSDictionary nextNotification = null;

                    // Blocks the worker until ReceivedRemoteNotification signals.
                    _queueNotifier.WaitOne();

                    // Draining in an inner loop covers the case where several notifications
                    // arrived behind a single signal.
                    while (notificationQueue.TryDequeue(out nextNotification))
                    {
                        var manager = new NotificationManager();

                        try
                        {
                            manager.ProcessNotifications(nextNotification, false);

                            // Spaces consecutive notifications 5 seconds apart. Because the pause
                            // sits inside the try, it is skipped when processing throws.
                            Thread.Sleep(5000);
                        }
                        catch (Exception e)
                        {
                            Log.LogErrorStr("Error processing notification", e);
                        }
                    }
                }

            });
        }
        
        #region Logging & Crash reporting (AppCenter)
        
        /// <summary>
        /// Starts App Center analytics and crash reporting, and sets crashes to be sent without
        /// asking the user. Each crash report gets the current and, if present, the previous log
        /// file attached. It then initialises the app log with the device ID and, on a background
        /// task, tags App Center with the device and install IDs.
        /// </summary>
        private void InitialiseLogging()
        {
            // Starts App Center with the Analytics and Crashes services enabled.
            AppCenter.Start("APPCENTER_APP_SECRET",
                typeof(Analytics), typeof(Crashes));

            // Together these two calls send crash reports automatically without a confirmation
            // prompt.
            Crashes.ShouldAwaitUserConfirmation = () => false;
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);

            // Called by the crash reporter when it builds a report. Any error while reading the
            // logs is caught, so the report is still sent with whatever attachments were
            // collected, possibly none.
            Crashes.GetErrorAttachments = (report) => 
            {
                var errorAttachmentLogs = new List<ErrorAttachmentLog>();

                try
                {
                    var log = ErrorAttachmentLog.AttachmentWithText(Log.GetLogFileText(), Path.GetFileName(Log.GetLogFileName()));
                    errorAttachmentLogs.Add(log);

                    if (Log.OldLogExists())
                    {
                        var log1 = ErrorAttachmentLog.AttachmentWithText(Log.GetOldLogFileText(), Path.GetFileName(Log.GetOldLogFileName()));
                        errorAttachmentLogs.Add(log1);
                    }
                }
                catch (Exception e)
                {
                    Log.LogWarn("Crashes.GetErrorAttachments", e);
                }

                return errorAttachmentLogs.ToArray();
            };

            // Settings are read here because the device ID is needed before CheckSettings runs in
            // FinishedLaunching.
            ZalraVan.Settings.IOS.Settings.Read();

            var deviceID = ZalraVan.Settings.IOS.Settings.DeviceID;
            Log.Initialise(deviceID);

            // Runs off the launch path so the awaited App Center calls do not delay startup.
            Task.Run(async () =>
            {
                CustomProperties acCustomProps = new CustomProperties();
                acCustomProps.Set("DeviceID", deviceID);

                try
                {
                    var guid = await AppCenter.GetInstallIdAsync();

                    if (guid.HasValue)
                    {
                        Log.LogInfo(string.Format("AppCenter Install ID is {0}", guid));
                        acCustomProps.Set("InstallID", guid.Value.ToString());
                    }
                }
                catch { }

                // Runs even when fetching the install ID failed, so DeviceID is always set as a
                // custom property.
                AppCenter.SetCustomProperties(acCustomProps);
                
                // Only logged. The report itself is sent by the crash reporter.
                if (await Crashes.HasCrashedInLastSessionAsync())
                {
                    Log.LogInfo("Detected Crash from last session!!!!!!!!!!!!!!!!!!!!");
                }
            });

            // Logs report upload failures so they show up in the app log.
            Crashes.FailedToSendErrorReport += (object sender, FailedToSendErrorReportEventArgs e) =>
            {
                Log.LogWarn("********* Failed to send Error Report to App Center - Exception: " + e.Exception);
            };
        }
        #endregion
        
        /// <summary>
        /// Reconfigures everything that depends on the server address, then pings with the current
        /// device ID and IP. It is called when the Server setting changes. Unlike the launch path,
        /// it asks RefreshReachability to subscribe immediately, because no later step attaches the
        /// handler.
        /// </summary>
        public void RefreshNetwork()
        {
            RefreshHessianServices();
            RefreshNetworkUtility();
            RefreshReachability(true);
            
            new TaskQueueDevicePing(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP).Enqueue();
        }

        /// <summary>
        /// Points every Hessian service wrapper at the configured server, using the current or the
        /// OLD service paths depending on UseNewServices. It also records the chosen default
        /// service path, which RefreshNetworkUtility and the reachability handlers read later. The
        /// two XCS wrappers always use the current paths, whatever the flag.
        /// </summary>
        private void RefreshHessianServices()
        {
            // Example: UseNewServices true with UseXCS false makes DefaultService the security
            // service path, and every wrapper gets its current path.
            if (ZalraVan.Settings.IOS.Settings.UseNewServices)
            {
                if (ZalraVan.Settings.IOS.Settings.UseXCS)
                    ZalraVan.Settings.IOS.Settings.DefaultService = HessianServicesConfig.XCS_HESSIAN_SERVICE;
                else
                    ZalraVan.Settings.IOS.Settings.DefaultService = HessianServicesConfig.SECURITY_HESSIAN_SERVICE;

                // Persisted before the wrappers are configured, so the chosen DefaultService
                // survives a restart.
                ZalraVan.Settings.IOS.Settings.Write();

                HessianCodeTableWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.CODE_TABLE_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianGeoLocationWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.GEOLOCATIONS_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianMessageWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.MESSAGING_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianSecurityWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.SECURITY_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                // The run sheet wrapper is the only one that also receives
                // MessageDefaultTimeoutSeconds.
                HessianRunSheetWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.RUNSHEET_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password,
                    ZalraVan.Settings.IOS.Settings.MessageDefaultTimeoutSeconds);

                HessianDriverWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.DRIVER_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);
            }
            else
            {
                // The OLD path set has no XCS choice, so DefaultService is always the old security
                // service here.
                ZalraVan.Settings.IOS.Settings.DefaultService = HessianServicesConfig.OLD.SECURITY_HESSIAN_SERVICE;

                ZalraVan.Settings.IOS.Settings.Write();

                HessianCodeTableWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.CODE_TABLE_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianGeoLocationWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.GEOLOCATIONS_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianMessageWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.MESSAGING_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianSecurityWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.SECURITY_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);

                HessianRunSheetWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.RUNSHEET_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password,
                    ZalraVan.Settings.IOS.Settings.MessageDefaultTimeoutSeconds);

                HessianDriverWrapper.SetSettings(
                    ZalraVan.Settings.IOS.Settings.Server,
                    HessianServicesConfig.OLD.DRIVER_HESSIAN_SERVICE,
                    ZalraVan.Settings.IOS.Settings.UserName,
                    ZalraVan.Settings.IOS.Settings.Password);
            }

            // Configured outside the branch, so these wrappers get the same settings in both
            // modes.
            HessianXcsWrapper.SetSettings(
                ZalraVan.Settings.IOS.Settings.Server,
                HessianServicesConfig.XCS_HESSIAN_SERVICE,
                ZalraVan.Settings.IOS.Settings.UserName,
                ZalraVan.Settings.IOS.Settings.Password);

            HessianXcsQueuesWrapper.SetSettings(
                ZalraVan.Settings.IOS.Settings.Server,
                HessianServicesConfig.XCS_QUEUES_HESSIAN_SERVICE,
                ZalraVan.Settings.IOS.Settings.UserName,
                ZalraVan.Settings.IOS.Settings.Password);
        }

        /// <summary>
        /// Rebuilds the reachability monitor for the host in the Server setting. The old monitor is
        /// unsubscribed before it is disposed, so it can no longer raise NetworkStatusChanged.
        /// Subscription is optional because the launch path subscribes only after queued tasks are
        /// recovered.
        /// </summary>
        private void RefreshReachability(bool registerForUpdates)
        {
            if (_reachability != null)
            {
                // unregister
                _reachability.ReachabilityUpdated -= NetworkStatusChanged;

                // clean up existing
                _reachability.Dispose();
                _reachability = null;
            }

            // Reading the server here means a changed Server setting is picked up on every
            // refresh.
            var strServerURL = ZalraVan.Settings.IOS.Settings.Server;

            var lastPos = strServerURL.LastIndexOf(":");

            var trimmedFromEnd = lastPos > strServerURL.IndexOf("//") ? strServerURL.Remove(lastPos) : strServerURL;

            // Position of the scheme separator. The hostname starts two characters after it.
            var pos = strServerURL.IndexOf("//");

            //Use the trimmed URL which has http:// removed for the host name
            var hostname = trimmedFromEnd.Substring(pos + 2);

            // Monitors reachability of the extracted hostname.
            _reachability = new Reachability(hostname, true);
 
            if (registerForUpdates)
            {
                _reachability.ReachabilityUpdated += NetworkStatusChanged;
            }
        }

        /// <summary>
        /// Initialises the shared network utility with the combined server and default service URI,
        /// and gives it a callback for the status bar activity indicator. It must run after
        /// RefreshHessianServices, which sets DefaultService.
        /// </summary>
        private void RefreshNetworkUtility()
        {
            var server = ZalraVan.Settings.IOS.Settings.Server;
            var service = ZalraVan.Settings.IOS.Settings.DefaultService;
            // Plain string concatenation, so the separator between Server and DefaultService must
            // already be in one of them. A malformed result makes the Uri constructor throw
            // UriFormatException.
            var serviceUri = new Uri(server + service);

            NetworkUtility.Instance.Initialise(serviceUri);

            // The utility calls this delegate itself. The method marshals to the main thread,
            // since the indicator is UIKit state.
            NetworkUtility.Instance.ShowNetworkActivityIndicator = ShowNetworkActivityIndicator;
        }
                
        /// <summary>
        /// Brings up services in dependency order: service paths, then the network utility that
        /// reads them, then storage, monitoring, the notification worker, the scanner and the
        /// workflow. Reachability starts without a handler. Queued server updates are recovered on
        /// a background task, and only then is the current network status acted on and the change
        /// handler attached, so replayed tasks are in the queue before any network-up reaction.
        /// </summary>
        private void InitialiseServices()
        {
            // update Hessian services if needed.
            RefreshHessianServices();

            // Depends on the DefaultService value just written by RefreshHessianServices.
            RefreshNetworkUtility();

            // The databases must exist before queued tasks are recovered below.
            InitialiseDatabase();

            InitialiseBatteryMonitoring();

            InitialiseNotificationQueueHandler();
            
            InitialiseScanner();

            // Created after the databases are open.
            WorkFlow = new WorkFlow();
            
            // Set up the reachability monitor
            RefreshReachability(false);

            Log.LogInfo("AppDelegate::InitialiseServices - Recovering queued tasks for replay");

            // Recovery runs off the launch path. Its errors are logged and do not prevent the
            // continuation from running.
            Task.Factory.StartNew(()=>
            {
                try
                {
                    // Restores server update tasks queued before the app last stopped, so they can
                    // be replayed.
                    ServerUpdateQueue.RecoverTasks();
                }
                catch (Exception e)
                {
                    Log.LogErrorStr("Error recovering server updates", e);
                }

            }).ContinueWith(task => 
                {
                    //based on the initial status of the network, go ahead and perform updates etc
                    switch (_reachability.CurrentStatus)
                    {
                        // When offline, nothing is pinged or registered. The change handler
                        // attached below reacts once the network comes back.
                        case ReachabilityStatus.NotReachable:
                            Log.LogInfo("Network not online line - ReachabilityStatus.NotReachable");
                            break;
                        // On Wi-Fi the device IP is refreshed and persisted before the ping, so
                        // the ping carries the current address. The WWAN case below does the same
                        // with the cellular IP.
                        case ReachabilityStatus.ReachableViaWiFi:
                            ZalraVan.Settings.IOS.Settings.DeviceIP = NetworkUtility.Instance.GetDeviceWiFiIP();
                            ZalraVan.Settings.IOS.Settings.Write();
                            Log.LogInfo("Device IP for WIFI is " + ZalraVan.Settings.IOS.Settings.DeviceIP);
                            new TaskQueueDevicePing(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP).Enqueue();
                            RegisterForNotifications();
                            break;
                        case ReachabilityStatus.ReachableViaWWAN:
                            ZalraVan.Settings.IOS.Settings.DeviceIP = NetworkUtility.Instance.GetDeviceWANIP();
                            ZalraVan.Settings.IOS.Settings.Write();
                            Log.LogInfo("Device IP for 3G (WAN) is " + ZalraVan.Settings.IOS.Settings.DeviceIP);
                            new TaskQueueDevicePing(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP).Enqueue();
                            RegisterForNotifications();
                            break;
                    }

                    //start listening to changes in status
                    _reachability.ReachabilityUpdated += NetworkStatusChanged;
                }
            );

            // Any later change to the Server setting rebuilds the service wrappers, network
            // utility and reachability monitor against the new server. Other property changes are
            // ignored.
            ZalraVan.Settings.IOS.Settings.PropertyChanged += (sender, e) => {

                if (e.PropertyName == "Server")
                {
                    RefreshNetwork();
                }
            };
        }

        /// <summary>
        /// Callback given to NetworkUtility. UIKit properties must be set on the main thread, so
        /// the change is marshalled there.
        /// </summary>
        private void ShowNetworkActivityIndicator(bool value)
        {
            InvokeOnMainThread(() => {
                UIApplication.SharedApplication.NetworkActivityIndicatorVisible = value;
            });
        }

        /// <summary>
        /// Reacts to reachability changes. When the network goes away or its state is unknown, it
        /// shows an alert that closes itself after 5 seconds and plays a chime. When Wi-Fi or
        /// cellular comes up, it plays a chime, stores the new device IP, restarts the runtime's
        /// connection to the server and, if the restart succeeds, pings the server and registers
        /// for notifications. A null event argument is ignored.
        /// </summary>
        private void NetworkStatusChanged(object sender, ReachabilityEventArgs e)
        {
            if (e != null)
            {
                switch (e.Status)
                {
                    case ReachabilityStatus.NotReachable:
                        Log.LogInfo("Network has gone off line - ReachabilityStatus.NotReachable");

                        // Built and shown without checking the calling thread, so this relies on
                        // the reachability event arriving on the main thread.
                        var networkOffline = new UIAlertView(){
                            Title = "Network is offline"
                        ,   Message = "The device has gone off line so no contact with the server is possible."
                        };

                        networkOffline.AddButton("Ok");
                        networkOffline.Show();

                        // The sound and the 5 second wait run on a background task so the handler
                        // returns at once. Only the dismissal goes back to the main thread.
                        Task.Factory.StartNew(() =>
                        {
                            PlaySound("bigbenchime");

                            System.Threading.Thread.Sleep(5000);

                            // Dismisses as if button 0 (Ok) were tapped, without animation, in
                            // case the user has not closed it.
                            this.InvokeOnMainThread(() => networkOffline.DismissWithClickedButtonIndex(0, false));
                            
                        });
                        break;
                    case ReachabilityStatus.ReachableViaWiFi:

                        try
                        {
                            PlaySound("doorchime");

                            Log.LogInfo("Restarting WAN before trying to process tasks");

                            var server = ZalraVan.Settings.IOS.Settings.Server;
                            var service = ZalraVan.Settings.IOS.Settings.DefaultService;

                            // The new address is stored before the restart, so the ping in the
                            // callback below reports it.
                            ZalraVan.Settings.IOS.Settings.DeviceIP = NetworkUtility.Instance.GetDeviceWiFiIP();
                            ZalraVan.Settings.IOS.Settings.Write();
                            Log.LogInfo("New device IP for WIFI is " + ZalraVan.Settings.IOS.Settings.DeviceIP);

                            // Restarts the runtime's network connection against the combined
                            // server and default service URI. A null exception in the callback
                            // means success, and only then are the ping and notification
                            // registration queued.
                            Runtime.StartWWAN(new Uri(server + service), (ex) =>
                            {
                                if (ex == null)
                                {
                                    Log.LogInfo("WiFI Network has gone on line");

                                    new TaskQueueDevicePing(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP).Enqueue();
                                    RegisterForNotifications();
                                }
                                else
                                {
                                    // On failure the user is asked to restart the app. No retry
                                    // happens here.
                                    Log.LogErrorStr("Failed to restart Network", ex);

                                    var networkRestartFailedAlert = new UIAlertView(){
                                        Title = "Network Restart Problems"
                                        ,   Message = "The device has reported an unexpected status trying to restart the network connection. Please quit the application and restart it."
                                    };

                                    networkRestartFailedAlert.AddButton("Ok");
                                    networkRestartFailedAlert.Show();
                                }
                            });
                        }
                        catch (Exception exp)
                        {
                            Log.LogError(exp);
                        }
                        break;
                    // Same flow as Wi-Fi, except the IP comes from the cellular interface.
                    case ReachabilityStatus.ReachableViaWWAN:
                        try
                        {
                            PlaySound("doorchime");

                            var server = ZalraVan.Settings.IOS.Settings.Server;
                            var service = ZalraVan.Settings.IOS.Settings.DefaultService;

                            ZalraVan.Settings.IOS.Settings.DeviceIP = NetworkUtility.Instance.GetDeviceWANIP();
                            ZalraVan.Settings.IOS.Settings.Write();
                            Log.LogInfo("New device IP for 3G (WAN) is " + ZalraVan.Settings.IOS.Settings.DeviceIP);

                            Runtime.StartWWAN(new Uri(server + service), (ex) =>
                            {
                                if (ex == null)
                                {
                                    Log.LogInfo("3G Network has gone on line");

                                    new TaskQueueDevicePing(ZalraVan.Settings.IOS.Settings.DeviceID, ZalraVan.Settings.IOS.Settings.DeviceIP).Enqueue();
                                    RegisterForNotifications();
                                }
                                else
                                {
                                    Log.LogErrorStr("Failed to restart Network", ex);

                                    var networkRestartFailedAlert = new UIAlertView(){
                                        Title = "Network Restart Problems"
                                        ,   Message = "The device has reported an unexpected status trying to restart the network connection. Please quit the application and restart it."
                                    };

                                    networkRestartFailedAlert.AddButton("Ok");
                                    networkRestartFailedAlert.Show();
                                }
                            });
                        }
                        catch (Exception exp)
                        {
                            Log.LogError(exp);
                        }
                        break;
                    // Any other status is treated like offline: alert, chime and automatic
                    // dismissal after 5 seconds.
                    default:

                        Log.LogInfo("Network has gone off line - ReachabilityStatus not known");

                        var networkUnknown = new UIAlertView(){
                            Title = "Network Problems"
                        ,   Message = "The device has reported an unexpected network status no contact with the server maybe possible."
                        };

                        networkUnknown.AddButton("Ok");
                        networkUnknown.Show();
                        
                        Task.Factory.StartNew(() =>
                        {
                            PlaySound("bigbenchime");

                            System.Threading.Thread.Sleep(5000);

                            this.InvokeOnMainThread(() => networkUnknown.DismissWithClickedButtonIndex(0, false));

                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Plays a bundled sound named name + ".mp3" as an alert sound. If the file cannot be
        /// loaded, FromFile returns null and nothing plays.
        /// </summary>
        public static void PlaySound(string name)
        {
            var systemSound = SystemSound.FromFile(name + ".mp3");

            if (systemSound != null)
            {
                systemSound.PlayAlertSound();
            }
        }

        /// <summary>
        /// Both path properties read the helpers created in InitialiseDatabase, so they are only
        /// usable after that method has succeeded.
        /// </summary>
        public string MivozaDatabasePath
        {
            get
            {
                return mivozaDatabase.DBPath;
            }
        }

        public string ZalraVanDatabasePath
        {
            get
            {
                return zalraVanDatabase.DBPath;
            }
        }

        private Mivoza.Runtime.DataLayer.DatabaseHelper mivozaDatabase;

        private ZalraVan.DataLayer.DatabaseHelper zalraVanDatabase;

        /// <summary>
        /// Opens or creates both local databases, passing the ClearDB setting to both, and makes
        /// sure the admin user exists. ClearDB is reset and saved after use, so a requested clear
        /// happens on one launch only. Any failure is written to the console and the log and does
        /// not stop the launch.
        /// </summary>
        private void InitialiseDatabase()
        {
            try
            {
                // Read once, so both databases get the same clear decision.
                bool clearDB = ZalraVan.Settings.IOS.Settings.ClearDB;

                mivozaDatabase = new Mivoza.Runtime.DataLayer.DatabaseHelper("Mivoza", clearDB);
                zalraVanDatabase = new ZalraVan.DataLayer.DatabaseHelper("ZalraVanMobile", clearDB);

                Log.LogInfo("ZalraVan and Mivoza Databases Created here - " + zalraVanDatabase.DBPath);
                Logger.LogInfo("ZalraVan and Mivoza Databases Created here - " + zalraVanDatabase.DBPath);

                // Runs after the databases are opened.
                AuthenticationManager.CreateAdminUser();

                // If an exception occurs before this point, the flag stays set and the clear is
                // attempted again on the next launch.
                if (clearDB)
                {
                    ZalraVan.Settings.IOS.Settings.ClearDB = false;
                    ZalraVan.Settings.IOS.Settings.Write();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                Log.LogError(e);
            }
        }

        /// <summary>
        /// Only obtains the shared battery monitor. The scanner's battery handlers are attached in
        /// InitialiseScanner.
        /// </summary>
        private void InitialiseBatteryMonitoring()
        {
            batteryStatusMonitor = BatteryStatusMonitor.Instance();

            Log.LogInfo("Battery Status Monitor started");
        }

        /// <summary>
        /// Connects to the shared scanner device, configures it whenever it reports Connected, and
        /// reacts to phone battery level and state changes. Pass-through sync is set to false in
        /// the settings before connecting, so ConfigureScanner later applies that value to the
        /// device. Any exception during setup is logged and swallowed.
        /// </summary>
        private static void InitialiseScanner()
        {
            try
            {
                Log.LogInfo("AppDelegate::InitialiseScanner");

                //This stops the LineaPro sending sync messages to the iPhone after every scan
                ZalraVan.Settings.IOS.Settings.LineaPro.EnablePassThroughSync = false;

                // The delegate object is registered with the device before Connect, so the
                // Connected event that triggers configuration is not missed.
                LineaDevice = DTDevices.SharedDevice;
                LineaDispatcher = new DTDeviceDelegateEvents();
                LineaDispatcher.ConnectionState += HandleScannerConnectionStateChange;
                LineaDevice.AddDelegate(LineaDispatcher);
                LineaDevice.Connect();

                // BatteryLevel is a fraction that is multiplied by 100 for the log. Example: 0.42
                // is logged as 42%. The charging check runs here only when charging is enabled and
                // not set to always-on.
                BatteryStatusMonitor.Instance().BatteryLevelChanged += (object sender, EventArgs e) =>
                {
                    var batteryLevelPercent = BatteryStatusMonitor.Instance().BatteryLevel * 100f;
                    Log.LogInfo("AppDelegate::BatteryLevelChanged - iPhone battery level changed (Now at " + batteryLevelPercent + "%).");

                    if (ZalraVan.Settings.IOS.Settings.LineaPro.EnableCharging && !ZalraVan.Settings.IOS.Settings.LineaPro.AlwaysCharging)
                    {
                        Log.LogInfo("AppDelegate::BatteryLevelChanged - Checking scanner configuration as configured to not always charge.");
                        ConfigureScannerCharging();
                    }
                };

                // Every battery state change, such as plugging in or unplugging, triggers the
                // charging check, whatever the charging settings.
                BatteryStatusMonitor.Instance().BatteryStateChanged += (object sender, EventArgs e) =>
                {
                    Log.LogInfo("AppDelegate::BatteryStateChanged - iPhone battery state changed to " + BatteryStatusMonitor.Instance().BatteryState);
                    ConfigureScannerCharging();
                };
            }
            catch (Exception e)
            {
                Log.LogErrorStr("Failed to set charging", e);
            }
        }
        
        /// <summary>
        /// Scanner configuration runs only on the Connected state. Other states are only logged.
        /// </summary>
        private static void HandleScannerConnectionStateChange(object sender, DTDeviceDelegateConnectionStateEventArgs e)
        {
            if (e.State == ConnStates.Connected)
            {
                Log.LogInfo("AppDelegate::HandleScannerConnectionStateChange - Connection State is Connected. Configuring scanner.");
                ConfigureScanner();
            }
            else
            {
                Log.LogInfo("AppDelegate::HandleScannerConnectionStateChange - Connection State " + e.State.ToString());
            }
        }

        /// <summary>
        /// Applies the scanner settings. If the device is disconnected it only starts a connection,
        /// and configuration then happens through the Connected event. If it is connected it sets
        /// idle auto-off, pass-through sync, multi-scan mode, the USB charge current and the
        /// charging state. A failed device call is logged and the remaining steps still run.
        /// Exceptions are logged as warnings.
        /// </summary>
        public static void ConfigureScanner()
        {
            try
            {
                // States other than Disconnected and Connected, such as connecting, do nothing.
                if (LineaDevice.Connstate == ConnStates.Disconnected)
                {
                    LineaDevice.Connect();
                }
                else if (LineaDevice.Connstate == ConnStates.Connected)
                {
                    NSError error;

                    // Converts the setting from minutes to seconds. Example: 5 minutes gives 300
                    // seconds. The request timeout passed alongside is 30.
                    var autoOffWhenIdleSeconds = (ZalraVan.Settings.IOS.Settings.LineaPro.AutoOffWhenIdleMinutes * 60);
                    var requestTimeout = 30;

                    // The device call reports failure through its return value and an NSError out
                    // value. The error text is added to the log only when an error object came
                    // back.
                    if (LineaDevice.SetAutoOffWhenIdle(autoOffWhenIdleSeconds, requestTimeout, out error))
                    {
                        Log.LogInfo("CheckScanner:: Set AutoOffWhenIdle to " + ZalraVan.Settings.IOS.Settings.LineaPro.AutoOffWhenIdleMinutes + " minutes.");
                    }
                    else
                    {
                        string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                        Log.LogWarn("CheckScanner:: Failed to set AutoOffWhenIdle." + exceptionMessage);
                    }

                    // The error is reset before each call so the next log message never repeats a
                    // previous error.
                    error = null;
                    LineaDevice.SetPassThroughSync(ZalraVan.Settings.IOS.Settings.LineaPro.EnablePassThroughSync, out error);

                    error = null;
                    // Multi-scan mode is always applied and is not taken from the settings.
                    LineaDevice.BarcodeSetScanMode(ScanModes.MultiScan, out error);

                    int scannerBatteryCapacity = -1;
                    float scannerBatteryVoltage = -1.0f;

                    var isCharging = ZalraVan.Settings.IOS.Settings.LineaPro.EnableCharging;

                    error = null;
                    // Values are read only for the log line below, and the charging flag read from
                    // the device replaces the settings value assigned above.
                    LineaDevice.GetBatteryCapacity(out scannerBatteryCapacity, out scannerBatteryVoltage, out error);
                    LineaDevice.GetCharging(out isCharging, out error);

                    Log.LogInfo("Scanner battery status - Capacity=" + scannerBatteryCapacity + ", Voltage=" + scannerBatteryVoltage + ", Charging iPhone=" + (isCharging ? "YES" : "NO"));

                    error = null;
                    // The charge current comes from the settings in milliamps and is applied on
                    // every configuration pass.
                    int usbChargeCurrentMilliamps = ZalraVan.Settings.IOS.Settings.LineaPro.ChargingCurrentMilliamps;

                    if (LineaDevice.SetUSBChargeCurrent(usbChargeCurrentMilliamps, out error))
                    {
                        Log.LogInfo(string.Format("CheckScanner:: Set USB Charge current to {0}mA.", usbChargeCurrentMilliamps));
                    }
                    else
                    {
                        string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                        Log.LogWarn("CheckScanner:: Failed to set USB charge current." + exceptionMessage);
                    }

                    // Three cases: charging disabled forces it off, always-charging forces it on,
                    // and otherwise the phone battery level is compared with the start and stop
                    // thresholds.
                    if (ZalraVan.Settings.IOS.Settings.LineaPro.EnableCharging)
                    {
                        if (ZalraVan.Settings.IOS.Settings.LineaPro.AlwaysCharging)
                        {
                            Log.LogInfo("CheckScanner:: Always charging is set to ON. Enabling charging from linea scanner...");

                            error = null;
                            if (LineaDevice.SetCharging(true, out error))
                            {
                                Log.LogInfo("CheckScanner:: Successfully enabled charging from the linea scanner.");
                            }
                            else
                            {
                                string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                                Log.LogWarn("CheckScanner:: Failed to enable charging from the linea scanner." + exceptionMessage);
                            }
                        }
                        else
                        {
                            // Settings are whole percentages and are turned into the 0–1 scale of
                            // BatteryLevel. Example: start 30 and stop 80 give 0.30 and 0.80. A
                            // level of 0.85 turns charging off, 0.20 turns it on, and 0.50 leaves
                            // the device as it is. A stop setting of 0 gives 0.0, so any level
                            // turns charging off.
                            float startChargingPercent = ZalraVan.Settings.IOS.Settings.LineaPro.StartLineaProChargingAt != 0 ? ZalraVan.Settings.IOS.Settings.LineaPro.StartLineaProChargingAt / 100.0f : 0.0f;
                            float stopChargingPercent = ZalraVan.Settings.IOS.Settings.LineaPro.StopLineaProChargingAt != 0 ? ZalraVan.Settings.IOS.Settings.LineaPro.StopLineaProChargingAt / 100.0f : 0.0f;

                            // The stop test comes first, so when the thresholds overlap, disabling
                            // wins.
                            if (BatteryStatusMonitor.Instance().BatteryLevel >= stopChargingPercent)
                            {
                                error = null;
                                Log.LogInfo("CheckScanner:: iPhone battery level at " + ZalraVan.Settings.IOS.Settings.LineaPro.StopLineaProChargingAt + "%. Disabling charging from linea scanner...");

                                if (LineaDevice.SetCharging(false, out error))
                                {
                                    Log.LogInfo("CheckScanner:: Successfully disabled charging from the linea scanner.");
                                }
                                else
                                {
                                    string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                                    Log.LogWarn("CheckScanner:: Failed to disable charging from the linea scanner." + exceptionMessage);
                                }
                            }
                            else if (BatteryStatusMonitor.Instance().BatteryLevel < startChargingPercent)
                            {
                                // Reached only when the level is below the stop threshold.
                                Log.LogInfo("CheckScanner:: iPhone battery level is below " + ZalraVan.Settings.IOS.Settings.LineaPro.StartLineaProChargingAt + "%. Enabling charging from linea scanner...");

                                error = null;
                                if (LineaDevice.SetCharging(true, out error))
                                {
                                    Log.LogInfo("CheckScanner:: Successfully enabled charging from the linea scanner.");
                                }
                                else
                                {
                                    string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                                    Log.LogWarn("CheckScanner:: Failed to enable charging from the linea scanner." + exceptionMessage);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Charging is turned off explicitly, even if it may already be off, so the
                        // device matches the setting.
                        Log.LogInfo("CheckScanner:: Charging is set to be disabled. Ensuring that is the case...");

                        error = null;
                        if (LineaDevice.SetCharging(false, out error))
                        {
                            Log.LogInfo("CheckScanner:: Successfully disabled charging from the linea scanner.");
                        }
                        else
                        {
                            string exceptionMessage = error != null ? string.Format(" - Description: {0}, Reason: {1}", error.LocalizedDescription, error.LocalizedFailureReason) : string.Empty;
                            Log.LogWarn("CheckScanner:: Failed to disable charging from the linea scanner." + exceptionMessage);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogWarn("AppDelegate::CheckScanner", e);
            }
        }

        private static void ConfigureScannerCharging()
        {
        }
        
        /// <summary>
        /// Locks every window to portrait, whatever orientations the app declares elsewhere.
        /// </summary>
        public override UIInterfaceOrientationMask GetSupportedInterfaceOrientations(UIApplication application, UIWindow forWindow)
        {
            // only support portrait orientation
            return UIInterfaceOrientationMask.Portrait;
        }

        /// <summary>
        /// Logs the warning and forces a managed garbage collection to free memory held by
        /// unreferenced managed objects.
        /// </summary>
        public override void ReceiveMemoryWarning (UIApplication application)
		{
            Log.LogWarn("****** Received memory warning notification ******");

            System.GC.Collect();
        }
        
        /// <summary>
        /// Local notifications are only logged. No action is taken.
        /// </summary>
        public override void ReceivedLocalNotification (UIApplication application, UILocalNotification notification)
		{
            Log.LogInfo("Received Local Notification");
		}

        /// <summary>
        /// Converts the InactivePeriodMinutes setting into a TimeSpan. It is read each time, so a
        /// changed setting applies to the next check.
        /// </summary>
        private TimeSpan InactivePeriod
        {
            get
            {
                return TimeSpan.FromMinutes(ZalraVan.Settings.IOS.Settings.InactivePeriodMinutes);
            }
        }

        /// <summary>
        /// Fires every minute while the timer runs. Example: InactivePeriodMinutes 15 and a
        /// background entry 16 minutes ago gives more than 15 minutes, so the user is logged off.
        /// The timer is not stopped here, so later ticks keep calling the log-off until
        /// WillEnterForeground stops it.
        /// </summary>
        void activityTimer_Elapsed (object sender, ElapsedEventArgs e)
        {
            Log.LogInfo("Checking for inactivity @" + e.SignalTime);

            if (DateTime.Now.Subtract(lastTimeEnteredBackGround) > InactivePeriod)
            {
                Log.LogInfo ("User Inactive for " + InactivePeriod.ToString() + "- attempting to log off user");

                LogoffUser(true);
            }
        }

        /// <summary>
        /// Only an authenticated user starts the inactivity countdown. With no current manager or
        /// no logged-in user, the timer is left off.
        /// </summary>
        public override void DidEnterBackground (UIApplication app)
        {
            if (AuthenticationManager.Current != null && AuthenticationManager.Current.IsAuthenticated)
            {
                Log.LogInfo ("Application entered background - starting logoff wait timer with inactivity period " + InactivePeriod.ToString());

                // Records the start time before starting the timer, so the first tick measures
                // from this entry and not from an older one.
                lastTimeEnteredBackGround = DateTime.Now;
                //start the timer
                activityTimer.Start();
            }
            else
            {
                Log.LogInfo ("User not logged in - logoff background timer not started");
            }
            
            Log.LogInfo ("End of DidEnterBackground");
        }

        /// <summary>
        /// Runs the log-off action with the background flag passed through. The inactivity timer
        /// passes true.
        /// </summary>
        private void LogoffUser(Boolean runningInBackground)
        {           
            ZalraVan.Actions.LogOffAction logOffAction = new ZalraVan.Actions.LogOffAction();
            logOffAction.action(runningInBackground);
        }

        /// <summary>
        /// Stops the inactivity timer, re-reads the settings and, if a manager exists but the user
        /// is not authenticated, shows the login screen. It reuses the login controller when one
        /// exists and builds one otherwise. The idle timer is disabled again on every foreground
        /// return.
        /// </summary>
        public override void WillEnterForeground (UIApplication application)
        {
            try
            {
                Log.LogInfo ("Application entered foreground - stopping logoff wait timer");

                // Stopped first so no inactivity tick can log the user off while the app is in
                // front.
                activityTimer.Stop();

                // Settings are checked again because they may have been changed in the Settings
                // app while the app was in the background.
                SettingsOK = CheckSettings();

                if (SettingsOK)
                {
                    //Set the root controller to the login controllor if a user is not logged in 
                    if (AuthenticationManager.Current != null && !AuthenticationManager.Current.IsAuthenticated)
                    {
                        Log.LogInfo("Directing logged out user to Login screen after application entered foreground.");

                        // The login controller is null when launch found no usable settings, so in
                        // that case the full root controller setup runs instead.
                        if (LoginNavigationController != null)
                            window.RootViewController = LoginNavigationController;
                        else
                            InitialiseRootController();
                    }
                }

                UIApplication.SharedApplication.IdleTimerDisabled = true;
            }
            finally
            {
                Log.LogInfo ("End of WillEnterForeground");
            }
        }

        /// <summary>
        /// Builds the login navigation controller and asks the login handler whether the previous
        /// session can be resumed. The window root is set to the login screen only when resuming
        /// fails. When it succeeds, this method leaves the root untouched.
        /// </summary>
        private void InitialiseRootController()
        {
            LoginNavigationController = new UINavigationController(ViewsFactory.GetLoginViewController());
                        
            LoginHandler loginHandler = new LoginHandler();

            // The login controller is created before this check, so it exists on both paths for
            // later foreground returns.
            bool loggedin = loginHandler.CheckToResume();

            if (!loggedin)
            {
                window.RootViewController = LoginNavigationController;
            }
        }
        
        /// <summary>
        /// Cleanup when the app is terminating: save settings, allow auto-lock again, stop location
        /// updates, clear the loop flags, disconnect the scanner and remove old logs.
        /// </summary>
        public override void WillTerminate (UIApplication application)
        {
            Log.LogInfo ("Received WillTerminate notification");

            // Saves any settings changed in memory before the process ends.
            ZalraVan.Settings.IOS.Settings.Write();

            UIApplication.SharedApplication.IdleTimerDisabled = false;

            GPSLocationManager.getInstance().StopUpdatingLocations();

            // Clearing this flag lets the notification worker exit after it next wakes.
            ProcessNotifications = false;

            PingServer = false;

            // Disconnect errors are ignored so the remaining shutdown steps still run.
            try
            {
                //Disconnect from the scanner
                DTDevices.SharedDevice.Disconnect();
                Log.LogInfo("Disconnected the scanner");
            }
            catch { }

            // Removes old log files using a limit of 30 before the final log line.
            Logger.CleanupOldLogs (30);

            Log.LogInfo ("---------- Application Terminated ---------");
        }
	}
}
