/*
 * Turns an incoming push payload into one of a few notification kinds and acts on it.
 * ProcessNotifications is the entry point. It records whether a user is authenticated, then calls
 * ProcessNotificationContent to classify the payload and copy its subject, body, sound and action
 * label into instance fields. It then branches on whether the app was started by the notification.
 * When it was not, it plays the sound, shows the alert through DisplayAlertDialog, does the
 * per-kind work and switches tabs; when it was, it only records or rejects a dispatched run sheet.
 * The parsed fields and the LoggedIn and fromFinishedLaunching flags are shared between these
 * methods, so classification must run before the dialog reads them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.runsheetmanagement;

using Mivoza.Runtime.iOS;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Notifications
{
    public class NotificationManager
    {
        // Add additional notification types as shortcuts if needed
        enum NOTIFICATION_TYPE
        {
            /// <summary>
            /// Kinds returned by ProcessNotificationContent. UNALLOCATTE_DOCKET covers both the
            /// unallocate and unassign actions, and UNKNOWN is returned when there is no aps key or
            /// no recognised top-level key.
            /// </summary>
            NEW_RUNSHEET,
            NEW_DOCKET,
            UNALLOCATTE_DOCKET,
            TRANSFER_DOCKET,
            TRANSFER_DOCKETS,
            DRIVER_MESSAGE,
            ITEM_ZONES,
            UNKNOWN
        };

        /// <summary>
        /// Copied from the argument on each classification, and read later by the driver-message
        /// callback to decide whether the message list can be refreshed.
        /// </summary>
        private bool fromFinishedLaunching;

        /// <summary>
        /// Raised after drop zones are fetched for an ITEM_ZONES notification while the app is
        /// active and the user is logged in; being static, it receives events from any instance.
        /// </summary>
        public static event EventHandler DropZonesReceivedHandler;

        /// <summary>
        /// Action labels compared with the alert's action-loc-key to pick the docket kind; the
        /// comparison is exact and case-sensitive.
        /// </summary>
        static string UNALLOCATE_DOCKET = "Unallocate Job";
        static string UNASSIGN_DOCKET = "Unassign Job";
        static string ITEM_ZONES = "Retrieve Zones";
        static string TRANSFER_DOCKET = "Acknowledge Docket";
        static string TRANSFER_DOCKETS = "Acknowledge Dockets";
        /// <summary>
        /// Set by ProcessNotifications before classification; it is true only when
        /// AuthenticationManager.Current exists and reports IsAuthenticated.
        /// </summary>
        private bool LoggedIn;

        /// <summary>
        /// Fills the alert, sound, badge, subject, body and action fields, then returns the kind.
        /// The top-level key decides the kind, checked in the order GUID, GUIDs, MessageGUID,
        /// DropZone. For example, a payload with GUID and action-loc-key "Unassign Job" yields
        /// UNALLOCATTE_DOCKET.
        /// </summary>
        private NOTIFICATION_TYPE ProcessNotificationContent(NSDictionary options, bool fromFinishedLaunching)
        {
            // Record where we are being called from:
            this.fromFinishedLaunching = fromFinishedLaunching;
            // Used only to label the log entry.
            string fl = fromFinishedLaunching ? "From Finished Launching (App Starting)" : "Not From Finished Launching (App Running)";

            Log.LogInfo("Processing notification " + fl);

            // Without an aps dictionary nothing is parsed, the fields keep their previous values
            // and the kind is UNKNOWN.
            if (options != null && options.ContainsKey(new NSString("aps")))
            {
                NSDictionary aps = (NSDictionary)(options.ObjectForKey(new NSString("aps")));
                NSDictionary alertDictionary = null;

                if (aps.ContainsKey(new NSString("alert")))
                {
                    alertDictionary = (NSDictionary)(aps.ObjectForKey(new NSString("alert")));
                    // Holds the text form of the whole alert dictionary, not just its body.
                    alert = alertDictionary.ToString();
                }

                if (aps.ContainsKey(new NSString("sound")))
                {
                    sound = ((NSString)(aps.ObjectForKey(new NSString("sound")))).ToString();
                }

                if (aps.ContainsKey(new NSString("badge")))
                {
                    // On a non-numeric badge, TryParse writes 0 into badge rather than keeping its
                    // earlier value.
                    Int32.TryParse(aps.ObjectForKey(new NSString("badge")).ToString(), out badge);
                }

                // Subject is read from the top level of the payload, not from inside aps.
                if (options.ContainsKey(new NSString("Subject")))
                {
                    subject = ((NSString)(options.ObjectForKey(new NSString("Subject")))).ToString();
                }

                if (alertDictionary != null)
                {
                    if (alertDictionary.ContainsKey(new NSString("body")))
                    {
                        body = ((NSString)(alertDictionary.ObjectForKey(new NSString("body")))).ToString();
                    }

                    // This label is both the dialog's only button text and the key that classifies
                    // GUID payloads.
                    if (alertDictionary.ContainsKey(new NSString("action-loc-key")))
                    {
                        action = ((NSString)(alertDictionary.ObjectForKey(new NSString("action-loc-key")))).ToString();
                    }
                }
                // A failed GUID read is only logged; classification still goes on by the action
                // label.
                if (options.ContainsKey(new NSString("GUID")))
                {
                    string GUID = null;
                    try
                    {
                        GUID = ((NSString)options.ObjectForKey(new NSString("GUID"))).ToString();
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorStr("Failed to determine RunSheet GUID", ex);
                    }
                    
                    if (action == UNALLOCATE_DOCKET)
                    {
                        Log.LogInfo("Docket UnAllocate Notification received " + GUID);
                        return NOTIFICATION_TYPE.UNALLOCATTE_DOCKET;
                    }
                    else if (action == UNASSIGN_DOCKET)
                    {
                        Log.LogInfo("Docket UnAssign Notification received " + GUID);
                        return NOTIFICATION_TYPE.UNALLOCATTE_DOCKET;
                    }
                    else if (action == TRANSFER_DOCKET)
                    {
                        Log.LogInfo("Docket Transfer Notification received " + GUID);
                        return NOTIFICATION_TYPE.TRANSFER_DOCKET;
                    }
                    // Any action not matched above is treated as a new run sheet dispatch. When
                    // the payload has no action-loc-key, the comparison uses whatever label an
                    // earlier notification left in the field.
                    return NOTIFICATION_TYPE.NEW_RUNSHEET;
                }
                else if (options.ContainsKey(new NSString("GUIDs")))
                {
                    string GUIDs = null;
                    try
                    {
                        GUIDs = ((NSString)options.ObjectForKey(new NSString("GUIDs"))).ToString();
                    }
                    catch (Exception ex)
                    {
                        Log.LogErrorStr("Failed to determine RunSheet GUIDs", ex);
                    }
                    // With GUIDs but a different action, this branch returns nothing and control
                    // falls through to the final UNKNOWN.
                    if (action == TRANSFER_DOCKETS)
                    {
                        Log.LogInfo("Dockets Transfer Notification received " + GUIDs);
                        return NOTIFICATION_TYPE.TRANSFER_DOCKETS;
                    }
                }
                else if (options.ContainsKey(new NSString("MessageGUID")))
                {
                    string GUID = ((NSString)options.ObjectForKey(new NSString("MessageGUID")));
                    // When no user is logged in, the button is forced to read Ok instead of the
                    // payload's action label.
                    if (!LoggedIn)
                        this.action = "Ok";
                    return NOTIFICATION_TYPE.DRIVER_MESSAGE;
                }
                else if (options.ContainsKey(new NSString("DropZone")))
                {
                    // The zone value is only logged; the zones themselves are fetched later by
                    // ProcessNotifications.
                    string DropZone = ((NSString)options.ObjectForKey(new NSString("DropZone")));
                    Log.LogInfo("Drop Zones -" + DropZone);
                    return NOTIFICATION_TYPE.ITEM_ZONES;
                }
                else
                {
                    Log.LogError("Notification Manager - known notification type detected");
                    return NOTIFICATION_TYPE.UNKNOWN;
                }
            }

            return NOTIFICATION_TYPE.UNKNOWN;
        }

        private int badge = -1;
        private string alert = string.Empty;
        private string sound = string.Empty;
        /// <summary>
        /// Fallback title and text for the dialog. The fields are never reset, so a later payload
        /// that lacks a key reuses the value from the previous one.
        /// </summary>
        private string subject = "Unknown Notification";
        private string body = "An unknown notification type has been sent. Please call dispatch";
        private string action = "Ok";

        /// <summary>
        /// Appends .mp3 to the payload's sound name and plays it. Nothing plays if the name is
        /// empty or FromFile returns null.
        /// </summary>
        private void PlayAlertSound()
        {
            if (!String.IsNullOrEmpty(sound))
            {
                AudioToolbox.SystemSound soundObject = AudioToolbox.SystemSound.FromFile(sound + ".mp3");
                if (soundObject != null)
                {
                    soundObject.PlayAlertSound();
                }
            }
        }

        /// <summary>
        /// Shows the parsed subject and body with one button, waits for it to be dismissed, then
        /// does the work for the kind. It reads the GUID, GUIDs or MessageGUID key again from
        /// options, so it relies on the kind matching the key present.
        /// </summary>
        private async Task DisplayAlertDialog(NOTIFICATION_TYPE NotificationType, NSDictionary options)
        {
            await Utils.ShowAlert(subject, body, new string[] { action });

            // Clearing all scheduled local notifications here removes any five-minute reminders
            // left by earlier unauthenticated dispatches.
            UIApplication.SharedApplication.CancelAllLocalNotifications();

            if (NotificationType == NOTIFICATION_TYPE.NEW_RUNSHEET)
            {
                string GUID = ((NSString)(options.ObjectForKey(new NSString("GUID")))).ToString();
                Log.LogInfo("DisplayAlertDialog::Received New   Notification for RunSheet " + GUID);

                // Check to see if we have an existing run BEFORE attempting to retrieve a new run:
                ApplicationState appState = ApplicationStateManager.Current;
                // A run counts as current only when its stored GUID resolves to a run sheet whose
                // status is neither COMPLETED nor COMPLIANCED; a finished run lets the new one
                // replace it.
                RunSheet existing = appState.RunSheetGuid != null ? ZalraVan.BusinessLayer.Managers.RunSheetManager.FindByGUID(appState.RunSheetGuid) : null;

                
                if (existing != null && existing.Status != ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.GetRunSheetStatus(ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED)
                                     && existing.Status != ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.GetRunSheetStatus(ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.RUN_SHEET_STATUS.COMPLIANCED))
                {
                    // Same GUID as the active run: only a notice is shown, and nothing is
                    // downloaded or rejected.
                    if (existing.Guid == GUID)
                    {
                        Log.LogInfo("DisplayAlertDialog:: RunSheet from notification is a duplicate.");
                        await Utils.ShowAlert("Duplicate Run", "You already have this run. Please ignore this message.", new string[] { "Ok" });
                    }
                    else
                    {
                        // Without the run sheet screen, the different dispatch is rejected with a
                        // fixed reason and no prompt.
                        if (AppDelegate.runSheetViewController != null)
                        {
                            var alertDialog = new UIAlertView()
                            {
                                Title = "Download Another Run?",
                                Message = "Another Run has been dispatched to your device even though you haven't completed your current run. Do you wish to download the Run?"
                            };
                            alertDialog.AddButton("Download");
                            alertDialog.AddButton("Reject");
                            alertDialog.Clicked += (s, evt) =>
                            {
                                // Index 0 is Download because it was added first; any other index,
                                // here only Reject, rejects with a null reason.
                                if (evt.ButtonIndex == 0)
                                {
                                    // Use new overlay path because if automatically downloading a run, a crash causing the data to be thrown away will never be able to redownload again.
                                    ZalraVan.Dialogs.DownloadRun.DownloadRunSheetWithOverLay (GUID);
                                }
                                else
                                {
                                    string reason = null;
                                    ZalraVan.BusinessLayer.Managers.RunSheetManager.RejectRunsheetDispatch(GUID, reason);
                                }
                            };
                            alertDialog.Show();
                        }
                        else
                        {
                            ZalraVan.BusinessLayer.Managers.RunSheetManager.RejectRunsheetDispatch(GUID, "Rejected automatically by the app as user is not logged in and already has a run.");
                        }
                    }
                }
                else
                {

                    // No active run: with the run sheet screen available the run is loaded at
                    // once; otherwise only its GUID is stored in application state.
                    if (AppDelegate.runSheetViewController != null)
                    {
                        ZalraVan.Dialogs.DownloadRun.SetRunSheetWithOverLay(GUID);
                    }
                    else
                    {
                        ApplicationStateManager.SetRunSheetGuid(GUID);
                    }
                }
                
            }
            else if (NotificationType == NOTIFICATION_TYPE.NEW_DOCKET || NotificationType == NOTIFICATION_TYPE.TRANSFER_DOCKET)
            {
                string GUID = ((NSString)(options.ObjectForKey(new NSString("GUID")))).ToString();
                // Docket work needs an authenticated session. Otherwise a single reminder is
                // scheduled five minutes from now, and RepeatInterval 0 means it does not repeat.
                if (ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current != null && ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current.IsAuthenticated)
                {
                    AppDelegate.runSheetViewController.SetDocketWithOverLay(GUID);
                }
                else
                {
                    UILocalNotification localNotification = new UILocalNotification();
                    localNotification.FireDate = DateTime.Now.AddMinutes(5).DateTimeToNSDate();
                    localNotification.TimeZone = NSTimeZone.LocalTimeZone;
                    localNotification.AlertBody = "A Docket dispatch message has been sent. Please start the ZalraVan application to automatically respond.";
                    localNotification.RepeatInterval = 0;

                    UIApplication.SharedApplication.ScheduleLocalNotification(localNotification);
                }
            }
            else if (NotificationType == NOTIFICATION_TYPE.TRANSFER_DOCKETS)
            {
                string GUIDs = ((NSString)(options.ObjectForKey(new NSString("GUIDs")))).ToString();
                if (ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current != null && ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current.IsAuthenticated)
                {
                    // GUIDs is a comma-separated list. Trimming outer commas first avoids empty
                    // first or last entries, so ",a,b," gives [a, b], while "a,,b" still gives an
                    // empty middle entry.
                    var arrayOfStrings = GUIDs.Trim(',').Split(',');
                    AppDelegate.runSheetViewController.SetDocketsWithOverLay(arrayOfStrings);
                }
                else
                {
                    UILocalNotification localNotification = new UILocalNotification();
                    localNotification.FireDate = DateTime.Now.AddMinutes(5).DateTimeToNSDate();
                    localNotification.TimeZone = NSTimeZone.LocalTimeZone;
                    localNotification.AlertBody = "A Docket dispatch message has been sent. Please start the ZalraVan application to automatically respond.";
                    localNotification.RepeatInterval = 0;

                    UIApplication.SharedApplication.ScheduleLocalNotification(localNotification);
                }
            }
            else if (NotificationType == NOTIFICATION_TYPE.UNALLOCATTE_DOCKET)
            {
                string GUID = ((NSString)(options.ObjectForKey(new NSString("GUID")))).ToString();
                if (ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current != null && ZalraVan.BusinessLayer.Managers.AuthenticationManager.Current.IsAuthenticated)
                {
                    AppDelegate.runSheetViewController.UnAllocateDocketWithOverLay(GUID);
                }
                else
                {
                    UILocalNotification localNotification = new UILocalNotification();
                    localNotification.FireDate = DateTime.Now.AddMinutes(5).DateTimeToNSDate();
                    localNotification.TimeZone = NSTimeZone.LocalTimeZone;
                    localNotification.AlertBody = "A Docket dispatch message has been sent. Please start the ZalraVan application to automatically respond.";
                    localNotification.RepeatInterval = 0;

                    UIApplication.SharedApplication.ScheduleLocalNotification(localNotification);
                }
            }
            else if (NotificationType == NOTIFICATION_TYPE.DRIVER_MESSAGE)
            {
                string MessageGUID = ((NSString)(options.ObjectForKey(new NSString("MessageGUID")))).ToString();
                // Logged in: fetch the message, acknowledge it in the completion callback, then
                // refresh the message list on the main thread.
                if (MessageGUID != null && LoggedIn)
                {
                    Log.LogInfo("Retriving Message after notification user is logged in");
                    try
                    {
                        ZalraVan.BusinessLayer.Managers.MessageManager.GetMessageFromServer(MessageGUID, new Action(() =>
                            {
                                ZalraVan.BusinessLayer.Managers.MessageManager.AcknowledgeMessage(MessageGUID);

                                UIApplication.SharedApplication.InvokeOnMainThread(() =>
                                {
                                    // The refresh is skipped when the field says the notification
                                    // came from launch or when the message screen is not created.
                                    // The field is read when the callback runs, so it reflects the
                                    // most recent classification.
                                    if (!fromFinishedLaunching && AppDelegate.messageViewController != null)
                                    {
                                        AppDelegate.messageViewController.SetMessages();
                                    }
                                    else
                                    {
                                        Log.LogInfo("Cannot update Messages as controller not available!");
                                    }
                                });

                            }), true);
                    }
                    catch (Exception ex)
                    {
                        // An exception from the fetch call is shown to the user with a hint to
                        // refresh the list by hand.
                        new UIAlertView("Failed to Retrieve Message From Server", "An error has occuurred retrieving the message from the server - " + ex.Message + ". Please try refreshing the message list.", null, null, new string[] { "Ok" }).Show();
                    }
                }
                else if (MessageGUID != null)
                {
                    // Not logged in: the message is still fetched and acknowledged, but no screen
                    // is updated.
                    Log.LogInfo("User is NOT logged in - acknowledging message receipt");

                    ZalraVan.BusinessLayer.Managers.MessageManager.GetMessageFromServer(MessageGUID, new Action(() =>
                    {
                        ZalraVan.BusinessLayer.Managers.MessageManager.AcknowledgeMessage(MessageGUID);
                    }), true);
                }
            }

            // Setting the badge to 1 and then 0 leaves the app icon with no badge.
            UIApplication.SharedApplication.ApplicationIconBadgeNumber = 1;
            UIApplication.SharedApplication.ApplicationIconBadgeNumber = 0;
        }

        /// <summary>
        /// fromFinishedLaunching is true when the notification launched the app. The running-app
        /// path works asynchronously on the main thread, while the launch path handles only a run
        /// sheet dispatch, synchronously, and then clears badges and local notifications.
        /// </summary>
        public void ProcessNotifications(NSDictionary options, bool fromFinishedLaunching)
        {
            // Ensure that notification is only handled IF on the main thread

            bool InForeGround = false;
            NSDictionary opts = options;
            // InForeGround is read only by the log lines below; the navigation step checks
            // ApplicationState again after the dialog closes.
            UIApplication.SharedApplication.InvokeOnMainThread(() => 
            { 
                /* Background */
                UIApplicationState state = UIApplication.SharedApplication.ApplicationState;
                InForeGround = (state == UIApplicationState.Active);
                /* Background/Foreground states...*/ 
            });

            // LoggedIn must be set before classification, because ProcessNotificationContent uses
            // it to choose the button label for driver messages.
            if (AuthenticationManager.Current != null)
            {
                Log.LogInfo("Processing Notification for a Logged In user with App in Fore ground = " + InForeGround);
                if (AuthenticationManager.Current.IsAuthenticated)
                {
                    this.LoggedIn = true;
                }
                else
                {
                    this.LoggedIn = false;
                }
            }
            else
            {
                Log.LogInfo("Processing Notification for NOT a Logged In user with App in Fore ground = " + InForeGround);
                this.LoggedIn = false;
            }
            // Classification also fills the subject, body, sound and action fields that the dialog
            // shows.
            NOTIFICATION_TYPE NotificationType = ProcessNotificationContent(options, fromFinishedLaunching);

            
            if (!fromFinishedLaunching)
            {
                // Sound, dialog and navigation run on the main thread because they touch UIKit;
                // navigation waits until the user dismisses the dialog.
                UIApplication.SharedApplication.InvokeOnMainThread(async () => {

                    this.PlayAlertSound();
                    await this.DisplayAlertDialog(NotificationType, opts);

                    // Tabs switch only when the app is active after the dialog and the user is
                    // logged in. NEW_RUNSHEET and TRANSFER_DOCKETS cause no tab change, and an
                    // inactive state does nothing.
                    if (UIApplication.SharedApplication.ApplicationState == UIApplicationState.Active)
                    {
                        if (NotificationType != NOTIFICATION_TYPE.NEW_RUNSHEET)
                        {
                            if (NotificationType == NOTIFICATION_TYPE.DRIVER_MESSAGE)
                            {
                                if (LoggedIn)
                                {
                                    // Switch to the messages tab and return it to its root screen.
                                    AppDelegate.tabBarController.SelectedViewController = AppDelegate.MessageNavigationController;
									
                                     AppDelegate.MessageNavigationController.PopToRootViewController(true);
                                }
                            }
                            else if (NotificationType == NOTIFICATION_TYPE.UNALLOCATTE_DOCKET || NotificationType == NOTIFICATION_TYPE.TRANSFER_DOCKET)
                            {
                                if (LoggedIn)
                                {
                                    AppDelegate.tabBarController.SelectedViewController = AppDelegate.RunSheetNavigationController;
                                    AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
                                }
                            }
                            else if (NotificationType == NOTIFICATION_TYPE.ITEM_ZONES)
                            {
                                if (LoggedIn)
                                {
                                    // Drop zones are fetched only here, not in DisplayAlertDialog;
                                    // DropZonesReceivedHandler subscribers are notified when the
                                    // fetch completes.
                                    ZalraVan.BusinessLayer.Managers.RunSheetManager.GetDropZonesForItems(new Action(() => {
                                        if (DropZonesReceivedHandler != null)
                                        {
                                            DropZonesReceivedHandler(this, EventArgs.Empty);
                                        }
                                    }));
                                }
                            }
                        }
                    }
                    else if (UIApplication.SharedApplication.ApplicationState == UIApplicationState.Background)
                    {
                        Log.LogInfo(">>>>>> Application in BACKGROUND NOT Processing !!!");
                    }

                    //clear the set alaram as an alert has popped up
                    foreach (UILocalNotification n in UIApplication.SharedApplication.ScheduledLocalNotifications)
                    {
                        // Cancels only scheduled notifications whose fire date equals the current
                        // moment; a reminder set five minutes ahead by DisplayAlertDialog does not
                        // match and stays.
                        if (n.FireDate == DateTime.Now.DateTimeToNSDate())
                        {
                            UIApplication.SharedApplication.CancelLocalNotification(n);
                        }
                    }
                });
            }
            else
            {
                // We need to determine if there is an unprocessed RunSheet notification...
                if (NotificationType == NOTIFICATION_TYPE.NEW_RUNSHEET)
                {

                    // Launch path: no dialog is shown and only a run sheet dispatch is acted on;
                    // other kinds get only the badge and local notification clearing below.
                    string GUID = ((NSString)(opts.ObjectForKey(new NSString("GUID")))).ToString();

                    // Only set the Current Run sheet IF there is no existing runsheet
                    ZalraVan.Core.MT.BusinessLayer.ApplicationState appState = ZalraVan.Core.MT.ApplicationStateManager.Current;
                    RunSheet existing = appState.RunSheetGuid != null ? ZalraVan.BusinessLayer.Managers.RunSheetManager.FindByGUID(appState.RunSheetGuid) : null;
                    // Same check as in DisplayAlertDialog, but it never prompts: a different
                    // dispatch while a run is active is rejected automatically, and a duplicate is
                    // only logged.
                    if (existing != null && existing.Status != ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.GetRunSheetStatus(ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.RUN_SHEET_STATUS.COMPLETED)
                                         && existing.Status != ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.GetRunSheetStatus(ZalraVan.BusinessLayer.Managers.RunSheetStateManagement.RUN_SHEET_STATUS.COMPLIANCED))
                    {
                        if (existing.Guid == GUID)
                        {
                            Log.LogInfo("ProcessNotifications:: RunSheet from notification is a duplicate.");
                        }
                        else
                        {
                            ZalraVan.BusinessLayer.Managers.RunSheetManager.RejectRunsheetDispatch(GUID, "Rejected automatically by the app as user is not logged in and already has a run.");
                        }
                    }
                    else
                    {
                        try
                        {
                            // With no active run, the GUID is stored in application state; a
                            // failure to store it is logged, and the dispatch is still reported as
                            // received.
                            ZalraVan.Core.MT.ApplicationStateManager.SetRunSheetGuid(GUID);
                        }
                        catch (Exception ex)
                        {
                            Log.LogErrorStr("Failed to update Application state during notifiction handling", ex);
                        }

                        Log.LogInfo("Dispatch Notification received for RunSheet GUID = " + GUID);
                    }

                   
                }

                //BADGE : Clears out badge for Application
                UIApplication.SharedApplication.ApplicationIconBadgeNumber = 1;
                // Leaves no badge; the call below then removes every scheduled local notification,
                // including pending reminders.
                UIApplication.SharedApplication.ApplicationIconBadgeNumber = 0;

                //clear the set alarm as an alert has popped up
                UIApplication.SharedApplication.CancelAllLocalNotifications();
            }
        }
    }
}
