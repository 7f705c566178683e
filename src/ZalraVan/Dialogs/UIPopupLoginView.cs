/*
 * Runs the driver login flow and supplies a custom login alert. LoginHandler.Clicked reads the
 * driver, password and vehicle from a LoginDialogController and tries a server logon on a
 * background task, falling back to a local logon. On success it downloads code tables, store
 * locations and run numbers, starts GPS updates, builds the tabbed UI and records the login.
 * CheckToResume skips the logon and downloads when the last user's token is still within the
 * expiry period, then goes straight to the GPS and UI setup. SetupUI either recovers an unfinished
 * run or clears old state, offers an app update, and loads the next run sheet. Several of these
 * methods replace and hide the shared _loadPop overlay. UIPopupLoginView is a UIAlertView subclass
 * that adds labelled driver, password and vehicle fields and positions them by subview index.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using Foundation;
using CoreGraphics;
using Mivoza.Runtime.Logging;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.BusinessLayer.Managers.IOS;
using ZalraVan.Views;
using ZalraVan.Views.Menus;
using ZalraVan.Actions;
using au.com.pelreza.mobile.securitymanagement;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Dialogs
{
    internal class LoginHandler
    {
        /// <summary>
        /// Static, so the value passed to the one-argument constructor is shared by every
        /// LoginHandler instance and is replaced by the next such construction.
        /// </summary>
        public static int NoOfTries;
        /// <summary>
        /// Holds whichever loading overlay was created most recently. Clicked, SetupUI and
        /// SetupNextRun each assign a new overlay here, so any later Hide call acts on that latest
        /// one and not on an earlier overlay.
        /// </summary>
        protected LoadingOverlay _loadPop;

        public LoginHandler(int noOfTries)
        {
            NoOfTries = noOfTries;
        }
        public LoginHandler()
        {
        }

        /// <summary>
        /// Starts the logon on a background task and returns at once; the outcome is handled in a
        /// continuation. On failure the login screen stays up after an alert; on success the
        /// window's root becomes the tab bar.
        /// </summary>
        public void Clicked(LoginDialogController loginView)
        {
            // The field values are copied here, on the calling thread, so the background task and
            // the continuation never read the dialog itself.
            var drivername = loginView.DriverName;
            var password = loginView.Password;
            var vehicle = loginView.Vehicle;

            // Starting from a new Authentication means the continuation always has an object to
            // read, even if both logon calls throw. A plain ContinueWith also runs after a faulted
            // task.
            Authentication token = new Authentication();
            UIApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                _loadPop = new LoadingOverlay(AppDelegate.LoginNavigationController.View.Bounds, "Logging In.....");
                AppDelegate.LoginNavigationController.View.Add(_loadPop);
            });
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Any exception from the server logon, not only a network failure, leads to a
                    // local logon with the same credentials.
                    token = AuthenticationManager.Logon(drivername, password, vehicle);
                }
                catch (Exception x)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to logon - server error. Trying locally...", x);

                    token = AuthenticationManager.LogonLocally(drivername, password, vehicle);
                }

            })
            .ContinueWith(async t =>
            {
                // This continuation runs on the synchronization context captured when Clicked was
                // called. Because the lambda is async, anything after the first await is covered
                // only by this try/catch and not by the returned task.
                try
                {
                    if (!token.IsAuthenticated)
                    {
                        // Fills in a default message when the failed token carries no error text,
                        // so the alert never shows an empty message.
                        if (token.Error == null)
                        {
                            token.Error = "Unknown Login Failure - check username and password";
                        }

                        // The overlay is hidden only after the alert is awaited. The early return
                        // leaves the user on the login screen and skips every download and UI
                        // step.
                        await Utils.ShowAlert("Failed to Logon", token.Error, new string[] { "Ok" });
                        UIApplication.SharedApplication.InvokeOnMainThread(delegate
                        {
                            _loadPop.Hide();
                        });
                        return;
                    }
                    else
                    {
                        Mivoza.Runtime.Logging.Log.LogInfo("Logged in user " + token.Username + " using device " + Settings.IOS.Settings.DeviceID + " and vehicle " + token.VehicleName);
                    }
                    // Order matters here. DownloadData applies the device config tables before
                    // InitialiseLocationServices reads GPSUpdatePeriod from Settings. SetupUI runs
                    // only after GPS updates have started, and the driver and vehicle are recorded
                    // last, once the UI is built.
                    await this.DownloadData();
                    InitialiseLocationServices();

                    GPSLocationManager.getInstance().StartUpDatingLocations(true);
                    SetupUI(token);

                    ApplicationStateManager.SetLogin(drivername, vehicle);
                }
                catch (Exception x)
                {
                    // Any exception after authentication lands here. The user is told to try
                    // again, and pressing OK logs off and removes the overlay, so the app is not
                    // left half logged in.
                    Mivoza.Runtime.Logging.Log.LogErrorStr("LoginHandler :: Error trying to login", x);
                    try
                    {
                        UIAlertView alert = new UIAlertView();
                        alert.Title = "Failed to Logon";
                        alert.Message = "There was a problem with logging in. Please try again.";
                        alert.AddButton("OK");
                        alert.Clicked += (object sender, UIButtonEventArgs e) =>
                        {
                            UIApplication.SharedApplication.InvokeOnMainThread(() =>
                            {
                                try
                                {
                                    LogOffAction logOffAction = new LogOffAction();
                                    // Run on the main thread from the alert's button handler,
                                    // because the log-off work follows a UI interaction.
                                    logOffAction.action(false);
                                }
                                catch (Exception ex)
                                {
                                    Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to logoff after problem with logging on.", ex);
                                }
                                _loadPop.Hide();

                            });
                        };
                        alert.Show();
                    }
                    catch (Exception y)
                    {
                        // If even the alert cannot be shown, the log-off is still attempted
                        // directly, so a failed login does not stay logged in.
                        Mivoza.Runtime.Logging.Log.LogErrorStr("LoginHandler :: Error warning user of login error.", y);
                        try
                        {
                            LogOffAction logOffAction = new LogOffAction();
                            logOffAction.action(false);
                        }
                        catch (Exception xx)
                        {
                            Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to logoff after problem with logging on.", xx);
                        }
                    }
                }


            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Returns true only when a last user and a last vehicle are both stored,
        /// AuthenticationManager.FindLast returns a token for that user, and the time since the
        /// token was last used does not exceed LoginExpiryMinutes. For example, with a 30-minute
        /// expiry, 20 minutes since use resumes the session and 45 minutes does not. A resume skips
        /// DownloadData and SetLogin.
        /// </summary>
        public bool CheckToResume()
        {
            bool bResume = false;
            ApplicationState currentAppState = ApplicationStateManager.Current;
            if (!String.IsNullOrEmpty(currentAppState.LastUser) && !String.IsNullOrEmpty(currentAppState.LastVehicle))
            {
                Log.LogInfo(String.Format("LoginHandler::Attempting to resume (LastUser: {0}, LastVehicle: {1})", currentAppState.LastUser, currentAppState.LastVehicle));
                Authentication token = AuthenticationManager.FindLast(currentAppState.LastUser);
                if (token != null)
                {
                    // Uses local time (DateTime.Now), so token.LastTimeUsed has to be on the same
                    // clock for the comparison to mean anything.
                    TimeSpan sinceLogin = DateTime.Now.Subtract(token.LastTimeUsed);
                    TimeSpan loginExpiry = TimeSpan.FromMinutes(Settings.IOS.Settings.LoginExpiryMinutes);
                    Log.LogInfo(String.Format("LoginHandler::{0} since logged in (Login expiry set to {1}).", DateTime.Now.Subtract(token.LastTimeUsed), loginExpiry));
                    // The test is strictly greater than, so a session exactly at the expiry limit
                    // still resumes.
                    if (sinceLogin > loginExpiry)
                    {
                        Log.LogInfo("LoginHandler::Login has expired.");
                    }
                    else
                    {
                        // The restored token becomes the current authentication, in place of the
                        // result a fresh logon would have produced.
                        AuthenticationManager.Current = token;
                        InitialiseLocationServices();

                        GPSLocationManager.getInstance().StartUpDatingLocations(true);
                        SetupUI(token);
                        bResume = true;
                        Log.LogInfo("LoginHandler::Resume successful.");
                    }
                }
                else if (token == null)
                {
                    Log.LogWarn("LoginHandler::Tried resuming but token is null.");
                }
                else
                {
                    Log.LogWarn(String.Format("LoginHandler::Tried resuming but vehicle doesn't match with last token used ({0})", token.VehicleName));
                }
            }
            return bResume;
        }
        /// <summary>
        /// Builds the four tabs, makes the tab bar the window root, and then either restores an
        /// unfinished run or prepares a new one from the stored application state.
        /// </summary>
        private void SetupUI(Authentication token)
        {
            // Setup the runsheet, deliverywindow, messages, and settings controllers

            RunSheetViewController runSheetController = new RunSheetViewController();
            // The run sheet content is wrapped in a SlideMenuController. Its menu controller is
            // given the same content controller, so menu actions can reach the run sheet.
            SlideMenuController runSheetSlideMenuController = new SlideMenuController(new RunSheetMenuViewController(UITableViewStyle.Grouped, null, runSheetController), runSheetController);
            // Kept on AppDelegate because SetupNextRun and RecoverRunState reach the run sheet
            // through this static reference and not through the tab hierarchy.
            AppDelegate.runSheetViewController = runSheetController;

            // Built the same way as the run sheet tab: a slide menu around the delivery window
            // content.
            DeliveryWindowViewController deliveryWindowController = new DeliveryWindowViewController();
            SlideMenuController deliveryWindowSlideMenuController = new SlideMenuController(new DeliveryWindowMenuViewController(UITableViewStyle.Grouped, null, deliveryWindowController), deliveryWindowController);
            AppDelegate.deliveryWindowViewController = deliveryWindowController;

            AppDelegate.messageViewController = new MessagesViewController("Unknown");
            AppDelegate.settingsViewController = new SettingsViewController(token);

            AppDelegate.RunSheetNavigationController = new ZalraVanNavigationController(runSheetSlideMenuController);
            AppDelegate.DeliveryWindowNavigationController = new ZalraVanNavigationController(deliveryWindowSlideMenuController);
            AppDelegate.MessageNavigationController = new ZalraVanNavigationController(AppDelegate.messageViewController);
            AppDelegate.SettingsNavigationController = new ZalraVanNavigationController(AppDelegate.settingsViewController);

            // The messages screen is created with a placeholder name, and the logged-in username
            // replaces it here.
            AppDelegate.messageViewController.DriverName = token.Username;

            AppDelegate.tabBarController = new ZalraVanTabBarController();

            // The array order sets the tab order: run sheet, delivery window, messages, settings.
            AppDelegate.tabBarController.ViewControllers = new UIViewController[] {
                AppDelegate.RunSheetNavigationController,
                AppDelegate.DeliveryWindowNavigationController,
                AppDelegate.MessageNavigationController,
                AppDelegate.SettingsNavigationController
			};
            // Returning false when the already-selected tab is tapped again stops UIKit's default
            // reselect behaviour, which pops that tab's navigation stack back to its root.
            AppDelegate.tabBarController.ShouldSelectViewController = delegate (UITabBarController tabBarController, UIViewController viewController)
            {
                if (tabBarController.SelectedViewController == viewController)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            };
            // The root controller swap must happen on the main thread. The null-conditional Hide
            // is needed because the resume path reaches this point without Clicked having created
            // an overlay.
            UIApplication.SharedApplication.InvokeOnMainThread(delegate
            {
                AppDelegate.window.RootViewController = AppDelegate.tabBarController;
                _loadPop?.Hide();
            });
            // Determine what actions to take based on the app state retreived from the app state manager
            ApplicationState Current = ApplicationStateManager.Current;
            // A run is recovered only when a run sheet GUID is stored and the status is anything
            // other than delivery complete. A completed run, or no stored run at all, takes the
            // else branch.
            if (Current.RunSheetGuid != null && ApplicationStateManager.Current.Status != ApplicationStateManager.GetApplicationStatus(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_DELIVERY_COMPLETE))
            {
                UIApplication.SharedApplication.InvokeOnMainThread(delegate
                {
                    // The overlay is created, RecoverRunState runs, and the overlay is hidden, all
                    // inside one main-thread block.
                    _loadPop = new LoadingOverlay(AppDelegate.tabBarController.View.Bounds, "Downloading Run Sheet ....");
                    AppDelegate.tabBarController.View.Add(_loadPop);
                    RecoverRunState(Current);
                   
                    _loadPop.Hide();
                });

            }
            else
            {
                // Clear the run sheets
                // Clear the application state
                if (Current.RunSheetGuid != null)
                {
                    // A stored run that is already complete is cleared, both the run sheets and
                    // the current application state, before the workflow is reset to the start
                    // state.
                    RunSheetManager.ClearRunSheets();
                    ApplicationStateManager.ClearCurrentState(false, false);

                }

                // Set the current workflow state of the application to startapp
                AppDelegate.WorkFlow.ResetToState(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_STARTAPP);

                // If there is a application update available ask the user if they would like to update now
                // Otherwise setup the next run
                UIApplication.SharedApplication.InvokeOnMainThread(delegate ()
                {
                    // CheckForUpdates returns true when an update alert is showing. In that case
                    // SetupNextRun is left to the alert's Cancel button, so it runs only once.
                    if (!CheckForUpdates())
                    {
                        SetupNextRun();
                    }
                });

            }

        }
        /// <summary>
        /// Downloads in three stages, in order: code tables with their settings, store locations,
        /// then run numbers. A failure in one stage is logged and shown in the message bar but does
        /// not stop the later stages, so login goes on with partial data.
        /// </summary>
        private async Task DownloadData()
        {
            // Need to run this async since it causes a context swith and we need to
            // return back to the calling thread

            await Task.Run(() =>
            {
                try
                {
                    // Passes a success callback and a failure callback. On success the device
                    // config and then the device-specific config are applied. On failure the
                    // download is retried with true, and the empty failure action means a second
                    // failure is simply dropped.
                    CodeTableManager.AddCodeTables(false, new Action(() =>
                    {
                        // Determine if there was a change to the config
                        UpdateSettings();
                        DownloadAndApplyDeviceSpecificSettings();
                    }), new Action(() =>
                    {
                        // Try to download it the old way ...
                        CodeTableManager.AddCodeTables(true, new Action(() =>
                        {
                            // Determine if there was a change to the config
                            UpdateSettings();
                            DownloadAndApplyDeviceSpecificSettings();
                        }), new Action(() =>
                        {
                        }));
                    }));
                }
                catch (Exception x)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to retrieve Code Table Information", x);
                    MessageBar.MessageBarManager.SharedInstance.ShowMessage("System Error", "Failed to retrieve Code Table Information", MessageBar.MessageType.Error);
                }
            });

            // Need to run this async since it causes a context swith and we need to
            // return back to the calling thread
            await Task.Run(() =>
            {
                try
                {
                    // Runs in its own Task.Run and starts only after the code table task has
                    // completed.
                    LocationManager.DownloadStoreLocations();
                }
                catch (Exception x)
                {
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to retrieve store locations", x);
                    MessageBar.MessageBarManager.SharedInstance.ShowMessage("Download Warning", "Failed to retrieve Store Locations", MessageBar.MessageType.Error);
                }
            });

            // Download the run numbers from the server
            try
            {
                // Not wrapped in Task.Run, so this call runs on whatever context the method
                // resumes on after the second await.
                RunSheetManager.GetRunSheetNumbers(true);
            }
            catch (Exception x)
            {
                Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to retrieve Run numbers", x);
                MessageBar.MessageBarManager.SharedInstance.ShowMessage("Download Warning", "Failed to retrieve Run Numbers", MessageBar.MessageType.Error);
            }
        }
        /// <summary>
        /// Returns whether an update is available, whether or not the alert was shown. The try
        /// block covers only building and showing the alert, so an exception from IsUpDateAvailable
        /// reaches the caller.
        /// </summary>
        private bool CheckForUpdates()
        {
            // Determine if an application update is available - always the latest version
            bool bUpdateAvailable = CheckVersionStatus.IsUpDateAvailable();
            if (bUpdateAvailable)
            {
                Mivoza.Runtime.Logging.Log.LogInfo("Application update available");
                try
                {
                    // There is an update available from web site. Ask the user if they would like to update now
                    UIAlertView updateAlert = new UIAlertView();
                    updateAlert.Title = "An Application Update is Available";
                    updateAlert.Message = "A new version of the application is available from the download site. Do you want to update to the latest version?.";
                    updateAlert.AddButton("Update");
                    updateAlert.AddButton("Cancel");
                    updateAlert.Clicked += (sender1, e) =>
                    {
                        // Update was added first, so it has index 0. Any other button, which here
                        // is Cancel, goes on to set up the next run.
                        if (e.ButtonIndex == 0)
                        {
                            Mivoza.Runtime.Logging.Log.LogInfo("Updating application...");
                            // Pushes a web view that opens an itms-services download-manifest
                            // request onto the run sheet navigation stack, which starts the
                            // over-the-air install.
                            UpdateWebViewController modalWebView = new UpdateWebViewController(new NSUrl("itms-services://?action=download-manifest&url=http://updates.example:8080/OTA/manifest.plist"));
                            AppDelegate.RunSheetNavigationController.PushViewController(modalWebView, true);
                        }
                        else
                        {
                            SetupNextRun();
                        }
                    };
                    updateAlert.Show();
                }
                catch (Exception x)
                {
                    // If the alert cannot be shown, the method still returns true, so SetupNextRun
                    // is not called by SetupUI.
                    Mivoza.Runtime.Logging.Log.LogErrorStr("Can't determine if a new version is available - ignoring", x);
                }

            }

            return bUpdateAvailable;
        }
        /// <summary>
        /// Does nothing when RunSheetManager.GetNext returns null. Otherwise it shows the next
        /// sheet, moves the workflow to the runs-downloaded state and stores the sheet's GUID, so a
        /// later resume can find it.
        /// </summary>
        private void SetupNextRun()
        {
            // Retrieve the next run sheet from the next run sheet
            RunSheet NextRunSheet = RunSheetManager.GetNext();
            if (NextRunSheet != null)
            {
                _loadPop = new LoadingOverlay(AppDelegate.tabBarController.View.Bounds, "Downloading Next Run Sheet ....");
                AppDelegate.tabBarController.View.Add(_loadPop);
                AppDelegate.runSheetViewController.RunSheet = NextRunSheet;

                // Set the application state to Runsheet Downloaded
                AppDelegate.WorkFlow.ResetToState(ApplicationStateManager.APPLICATION_STATUS.APP_STATUS_RUNSDOWNLOADED);

                // Remember the run sheet number
                Core.MT.ApplicationStateManager.SetRunSheetGuid(NextRunSheet.Guid);
                // The overlay is added and hidden within this same synchronous call.
                _loadPop.Hide();
            }
            
        }
        /// <summary>
        /// Sets RestoringApplicationState before anything else, because the restore runs with that
        /// flag already set. The flag is not cleared here. The workflow is reset to the stored
        /// status before RestoreRun, so the run sheet restores into the matching state.
        /// </summary>
        private void RecoverRunState(ApplicationState Current)
        {
            AppDelegate.RestoringApplicationState = true;
            RunSheet restoreRunSheet = RunSheetManager.FindByGUID(Current.RunSheetGuid);
            AppDelegate.runSheetViewController.RunSheet = restoreRunSheet;
            AppDelegate.WorkFlow.ResetToState(ApplicationStateManager.CurrentStatus);
            AppDelegate.runSheetViewController.RestoreRun();
        }
        /// <summary>
        /// Starts from a 60-second default and keeps it only when reading the GPS update period
        /// from Settings throws.
        /// </summary>
        private void InitialiseLocationServices()
        {
            // Initialise the Position Manager
            int gpsUpdatePeriod = 60;
            try
            {
                gpsUpdatePeriod = Settings.IOS.Settings.GPSUpdatePeriod;
            }
            catch (Exception x)
            {
                Mivoza.Runtime.Logging.Log.LogErrorStr("Failed to parse GPS Update period", x);
            }
            // The period is set before SetupUI and before any caller starts location updates, so
            // the first updates already use it.
            GPSLocationManager.getInstance().UpdatePeriod = gpsUpdatePeriod;
            Mivoza.Runtime.Logging.Log.LogInfo("Location Services Initialised with Update Period of " + gpsUpdatePeriod);
        }

        /// <summary>
        /// Applies the codes from the device config table to Settings. A missing table leaves the
        /// settings unchanged, and an exception is logged without being passed on.
        /// </summary>
        private void UpdateSettings()
        {
            try
            {
                CodeTables CodeTable = CodeTableManager.GetCodeTable(CodeTableManager.DEVICE_CONFIG_TABLE_NAME);
                if (CodeTable != null)
                {
                    Settings.IOS.Settings.UpdateSettings(CodeTable.Codes);
                }
            }
            catch (Exception x)
            {
                Mivoza.Runtime.Logging.Log.LogErrorStr("Error updating settings from PDA Config", x);
            }

        }
        /// <summary>
        /// Follows the same two-attempt pattern as the code table download, but for the
        /// device-specific table alone. It is called only from a success callback, so these values
        /// are applied after the general device config.
        /// </summary>
        private void DownloadAndApplyDeviceSpecificSettings()
        {
            CodeTableManager.AddCodeTable(CodeTableManager.DEVICE_SPECIFIC_CONFIG_TABLE_NAME, false, new Action(() =>
            {
                UpdateDeviceSpecificSettings();
            }), new Action(() =>
            {
                CodeTableManager.AddCodeTable(CodeTableManager.DEVICE_SPECIFIC_CONFIG_TABLE_NAME, true, new Action(() =>
                {
                    UpdateDeviceSpecificSettings();
                }), new Action(() =>
                {
                }));
            }));
        }
        /// <summary>
        /// Reads the device-specific table and applies its codes to Settings. A null table changes
        /// nothing, and errors are logged without being passed on.
        /// </summary>
        private void UpdateDeviceSpecificSettings()
        {
            try
            {
                CodeTables CodeTable = CodeTableManager.GetCodeTable(CodeTableManager.DEVICE_SPECIFIC_CONFIG_TABLE_NAME);
                if (CodeTable != null)
                {
                    Settings.IOS.Settings.UpdateSettings(CodeTable.Codes);
                }
            }
            catch (Exception x)
            {
                Mivoza.Runtime.Logging.Log.LogErrorStr("Error updating settings from Device specific Config", x);
            }

        }
    }
    /// <summary>
    /// 
    /// Login View class
    ///     This class manages the behaviour of the login dialog used to login into the application 
    ///     
    /// </summary>
    public class UIPopupLoginView : UIAlertView
    {
        /// <summary>
        /// Created in InitializeControl, but added to the view only in LayoutSubviews, once the
        /// base alert has built its own subviews.
        /// </summary>
        private UITextField _DriverName;
        private UITextField _Password;
        private UITextField _Vehicle;
        /// <summary>
        /// Calculated in AdjustControlSize. SetNeedsDisplay reads ButtonFrame to put the button
        /// back at the computed height.
        /// </summary>
        private CGRect ButtonFrame;
        private CGRect ViewFrame;
        private CGRect AlertViewFrame;
        private UIView ButtonView;
        private UIView ImageView;

        /// <summary>
        /// Set at the end of InitializeControl. SetNeedsDisplay repositions the button only when
        /// this is set.
        /// </summary>
        private bool Initialised = false;
        /// <summary>
        /// Initializes a new instance of the <see cref="UIPopupLoginView"/> class
        /// </summary>
        public UIPopupLoginView()
        {
            // Uses "Login" as the submit button title.
            InitializeControl("Login");
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="UIPopupLoginView"/> class
        /// </summary>
        /// <param name="buttonName">The name of the button for submitting the login information</param>
        public UIPopupLoginView(string buttonName)
        {
            InitializeControl(buttonName);
        }
        /// <summary>
        /// Sets whether this instance needs to be displayed 
        /// </summary>
        public override void SetNeedsDisplay()
        {
            // Call base method
            base.SetNeedsDisplay();

            // Calculate the new bounds
            this.Bounds = new CGRect(0, 0, 280, 225);

            // Update the computed button area
            if (Initialised == true)
            {
                // Puts the button 20 points right of the image view's X, at the Y stored in
                // ButtonFrame, 252 wide and 45 high. This undoes the base layout, which the forced
                // bounds above would otherwise leave in place.
                ButtonView.Frame = new CGRect(ImageView.Frame.X + 20, ButtonFrame.Y, 252, 45);
                ButtonView.Alpha = 1.0f;
            }
        }
        /// <summary>
        /// Initializes the control.
        /// </summary>
        /// <param name="ButtonName">The button name</param>
        private void InitializeControl(string ButtonName)
        {
            // Add the button
            AddButton(ButtonName);

            // Add the text fields
            _DriverName = ComposeTextFieldControl(false);
            // The return keys chain focus from driver to password to vehicle. On the vehicle
            // field, return dismisses the keyboard and calls SetNeedsDisplay to restore the
            // layout.
            _DriverName.ReturnKeyType = UIReturnKeyType.Next;
            _DriverName.ShouldReturn = delegate (UITextField a)
            {
                _Password.BecomeFirstResponder();
                return true;
            };
            _Password = ComposeTextFieldControl(true);
            _Password.ReturnKeyType = UIReturnKeyType.Next;
            _Password.ShouldReturn = delegate (UITextField a)
            {
                _Vehicle.BecomeFirstResponder();
                return true;
            };
            _Vehicle = ComposeTextFieldControl(false);
            _Vehicle.ReturnKeyType = UIReturnKeyType.Done;
            _Vehicle.ShouldReturn = delegate (UITextField a)
            {
                _Vehicle.ResignFirstResponder();
                SetNeedsDisplay();
                return true;
            };

            // Flag that initialise is completed
            Initialised = true;

        }
        /// <summary>
        /// Gets or sets the name of the driver
        /// </summary>
        /// <value>The name of the driver</value>
        public string DriverName
        {
            get
            {
                // Returns an empty string instead of null when the field is empty, so callers such
                // as the logon can pass the value on without a null check.
                if (!String.IsNullOrEmpty(this._DriverName.Text))
                {
                    return this._DriverName.Text;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                this._DriverName.Text = value;
            }
        }
        /// <summary>
        /// Gets or sets the password
        /// </summary>
        /// <value>The password</value>
        public string Password
        {
            get
            {
                // Same empty-to-"" rule as DriverName, applied to the secure password field.
                if (!String.IsNullOrEmpty(this._Password.Text))
                {
                    return this._Password.Text;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                this._Password.Text = value;
            }
        }
        /// <summary>
        /// Gets or sets the vehicle
        /// </summary>
        /// <value>The vehicle</value>
        public string Vehicle
        {
            get
            {
                // Same empty-to-"" rule, applied to the vehicle field.
                if (!String.IsNullOrEmpty(this._Vehicle.Text))
                {
                    return this._Vehicle.Text;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                this._Vehicle.Text = value;
            }
        }
        /// <summary>
        /// Layouts the subviews.
        /// </summary>
        public override void LayoutSubviews()
        {
            // Call base method
            base.LayoutSubviews();

            // Add the controls when the Layout subviews event is raised
            if (this.Subviews.Count() == 2)
            {
                // Add all controls
                this.AddSubview(ComposeLabelControl("Driver"));
                // This block runs only while the alert has exactly its two base subviews; after
                // the six additions there are eight, so it runs once. The order of these
                // AddSubview calls fixes indices 2 to 7, which AdjustControlSize reads directly.
                this.AddSubview(_DriverName);
                this.AddSubview(ComposeLabelControl("Password"));
                this.AddSubview(_Password);
                this.AddSubview(ComposeLabelControl("Vehicle"));
                this.AddSubview(_Vehicle);

                // Manually adjust the view to ensure controls are well placed
                AdjustControlSize();

                // Update the display
                SetNeedsDisplay();
            }
        }
        /// <summary>
        /// Composes a text field control.
        /// </summary>
        /// <returns>The text field control</returns>
        /// <param name="secureTextEntry">if set to <c>true</c> use secure text entry</param>
        private UITextField ComposeTextFieldControl(bool secureTextEntry)
        {
            // Create a new instance of the text field
            var tfNewControl = new UITextField(new CGRect(12, 0, 252, 25))
            {
                BackgroundColor = UIColor.White,
                UserInteractionEnabled = true,
                KeyboardType = UIKeyboardType.Default,
                AutocorrectionType = UITextAutocorrectionType.No,
                AutocapitalizationType = UITextAutocapitalizationType.None,
                SecureTextEntry = secureTextEntry
            };

            // Return the control to the caller
            return tfNewControl;
        }
        /// <summary>
        /// Composes a label control.
        /// </summary>
        /// <returns>The label control.</returns>
        /// <param name="LabelText">The label text.</param>
        private UILabel ComposeLabelControl(string LabelText)
        {
            // Create a new instance of the label control
            var lblNewControl = new UILabel(new CGRect(12, 0, 252, 25))
            {
                UserInteractionEnabled = false,
                TextColor = UIColor.White,
                Text = LabelText
            };

            // Return the control to the caller
            return lblNewControl;
        }
        /// <summary>
        /// Adjusts the size of the control.
        /// </summary>
        private void AdjustControlSize()
        {
            // Allocate an offset
            nfloat yOffset = 00f;
            // Y stacks the six controls downward from 40. Each label and field is 25 high, so
            // after all six Y is 40 + 150 = 190.
            nfloat Y = 40.0f;

            // _DriverName Configuration
            var LabelControl = this.Subviews[2];
            // Moves each control 5 points right, from X 12 to 17, and sets it at the current Y.
            LabelControl.Frame = new CGRect(LabelControl.Frame.X + 5, Y, LabelControl.Frame.Size.Width, LabelControl.Frame.Size.Height);
            Y = Y + LabelControl.Frame.Size.Height;
            // The labels copy the alert's alpha and background and are marked non-opaque, so they
            // blend into the alert.
            LabelControl.Alpha = this.Alpha;
            LabelControl.BackgroundColor = this.BackgroundColor;
            LabelControl.Opaque = false;
            var _DriverControl = this.Subviews[3];
            _DriverControl.Frame = new CGRect(_DriverControl.Frame.X + 5, Y, _DriverControl.Frame.Size.Width, _DriverControl.Frame.Size.Height);
            Y = Y + _DriverControl.Frame.Size.Height;

            // _Password Configuration
            LabelControl = this.Subviews[4];
            LabelControl.Frame = new CGRect(LabelControl.Frame.X + 5, Y, LabelControl.Frame.Size.Width, LabelControl.Frame.Size.Height);
            Y = Y + LabelControl.Frame.Size.Height;
            LabelControl.Alpha = this.Alpha;
            LabelControl.BackgroundColor = this.BackgroundColor;
            LabelControl.Opaque = false;
            var passwordControl = this.Subviews[5];
            passwordControl.Frame = new CGRect(passwordControl.Frame.X + 5, Y, passwordControl.Frame.Size.Width, passwordControl.Frame.Size.Height);
            Y = Y + passwordControl.Frame.Size.Height;

            // _Vehicle Configuration
            LabelControl = this.Subviews[6];
            LabelControl.Frame = new CGRect(LabelControl.Frame.X + 5, Y, LabelControl.Frame.Size.Width, LabelControl.Frame.Size.Height);
            Y = Y + LabelControl.Frame.Size.Height;
            LabelControl.Alpha = this.Alpha;
            LabelControl.BackgroundColor = this.BackgroundColor;
            LabelControl.Opaque = false;
            var vehicleControl = this.Subviews[7];
            vehicleControl.Frame = new CGRect(vehicleControl.Frame.X + 5, Y, vehicleControl.Frame.Size.Width, vehicleControl.Frame.Size.Height);
            Y = Y + vehicleControl.Frame.Size.Height;

            // Update the offset
            yOffset = yOffset + Y + 20;

            // Update the ButtonFrame
            ButtonView = this.Subviews[1];
            // Index 1 is taken to be the base alert's button view and index 0 its background image
            // view. These indices depend on the base class creating them in that order.
            ButtonView.Alpha = 1.0f;

            // Update the ImageView
            ImageView = this.Subviews[0];
            ImageView.UserInteractionEnabled = true;

            // Update the bounds
            nfloat useWidth = (nfloat)Math.Max((nfloat)280.0f, this.Frame.Size.Width);
            // With the values above, yOffset is 190 + 20 = 210. The height is then max(185, 210 -
            // 100) = 185 and the width is at least 280.
            nfloat useHeight = (nfloat)Math.Max((nfloat)185.0f, yOffset - 100);

            // Adjust the position of all controls
            ViewFrame = new CGRect(0, 0, useWidth - 10, useHeight);
            // The image view is 10 points narrower than the computed width and 185 high.
            ImageView.Frame = ViewFrame;
            // The button sits at Y 210, just below the vehicle field plus 20 points of margin. The
            // extra 40 then makes the alert frame 250 high.
            ButtonFrame = new CGRect(ButtonView.Frame.X + 5, yOffset, 252, 45);
            ButtonView.Frame = ButtonFrame;
            yOffset += 40;

            // And finally the parent frame that hosts it all
            this.Bounds = new CGRect(0, 0, 280, 225);
            // Keeps the current origin but sets the width and the height (yOffset) calculated
            // above. The bounds set just before this are replaced by this frame.
            AlertViewFrame = new CGRect(this.Frame.X, this.Frame.Y, useWidth, yOffset);
            this.Frame = AlertViewFrame;
        }
    }
}
