/*
 * Downloads a run sheet by GUID from the server while a loading overlay covers a screen, then
 * acknowledges its dispatch. Both methods follow the same path. They add the overlay on the main
 * thread, start a task that calls RunSheetManager.GetRunSheetFromServerByGUID with a success
 * action and a failure action, and hide the overlay in a continuation. The failure action shows an
 * alert and retries once, passing false and no failure action, so a second failure raises no
 * further alert from here. SetRunSheetWithOverLay also makes the downloaded sheet current in the
 * run sheet view, slide menu, application state and workflow.
 */
using System;
using System.Threading.Tasks;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using ZalraVan.Views.Menus;
using UIKit;

namespace ZalraVan.Dialogs
{
    public class DownloadRun
    {
        /// <summary>
        /// Covers the run sheet navigation view. On success it looks the sheet up again by GUID and
        /// acknowledges the dispatch only if the sheet is found locally.
        /// </summary>
        public static void DownloadRunSheetWithOverLay(string runSheetGUID)
        {
            var topView = AppDelegate.RunSheetNavigationController.View;
            LoadingOverlay loadPop = new LoadingOverlay(topView.Bounds, "Requesting Run Sheet from Server.....");

            Action successfulDownloadAction = () =>
            {
                var currentRunSheet = RunSheetManager.FindByGUID(runSheetGUID);
                if (currentRunSheet != null)
                    RunSheetManager.AcknowledgeRunSheetDispatch(currentRunSheet.RunSheetId);
            };

            UIApplication.SharedApplication.InvokeOnMainThread(() => { topView.Add(loadPop); });

            // The ContinueWith below hides the overlay once this delegate returns, whether the
            // task ran to completion or threw.
            Task.Factory.StartNew(() => { RunSheetManager.GetRunSheetFromServerByGUID(runSheetGUID, true, successfulDownloadAction, () =>
                {
                    UIApplication.SharedApplication.InvokeOnMainThread (() => {
                        new UIAlertView("Failed to Retrieve RunSheet From Server", "An error has occurred retrieving the RunSheet from the server. Please wait a few moments while a retry is attempted.", null, null, "Ok").Show();
                        // Here the retry is made inside the main-thread block, after the alert has
                        // been shown.
                        RunSheetManager.GetRunSheetFromServerByGUID(runSheetGUID, false, successfulDownloadAction, null);
                    });
                });
            })
                .ContinueWith (t => {
                    UIApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            loadPop.Hide();
                        });
                });
        }

        public static void SetRunSheetWithOverLay(string runSheetGUID)
        {

            // Covers the whole tab bar view rather than a single navigation view.
            var topView = AppDelegate.tabBarController.View;
            LoadingOverlay loadPop = new LoadingOverlay (topView.Bounds, "Requesting Run Sheet from Server.....");

            UIApplication.SharedApplication.InvokeOnMainThread (() => {
                topView.Add(loadPop);
            });

            // All of the success work is marshalled to the main thread because it assigns view
            // state, reloads a table and switches tabs.
            Action successfulDownloadAction = () =>
                {
                    UIApplication.SharedApplication.InvokeOnMainThread (() =>
                        {

                            // FindByGUID can return null. In that case the menu update and the
                            // acknowledgement are skipped, but the GUID is still stored and the
                            // workflow still advances.
                            AppDelegate.runSheetViewController.RunSheet = RunSheetManager.FindByGUID(runSheetGUID);
                            var slideMenu = AppDelegate.runSheetViewController.SlideMenuController();

                            if (AppDelegate.runSheetViewController.RunSheet != null && slideMenu != null)
                            {
                                slideMenu.Title = AppDelegate.runSheetViewController.RunSheet.RunNumber;

                                if (slideMenu.GetMenuViewController() != null)
                                {
                                    // The cast throws InvalidCastException if the menu controller
                                    // is of another type.
                                    var rsCtrl = (RunSheetMenuViewController)slideMenu.GetMenuViewController();
                                    rsCtrl.TableView.ReloadData();
                                }
                            }

                            ApplicationStateManager.SetRunSheetGuid(runSheetGUID);
                            if (AppDelegate.runSheetViewController.RunSheet != null)
                                RunSheetManager.AcknowledgeRunSheetDispatch(AppDelegate.runSheetViewController.RunSheet.RunSheetId);
                            AppDelegate.WorkFlow.MoveNext(Command.RunSheetPrompt);

                            // The switch to the run sheet tab and the pop to its root screen
                            // happen only for an authenticated user.
                            if (AuthenticationManager.Current != null && AuthenticationManager.Current.IsAuthenticated)
                            {
                                AppDelegate.tabBarController.SelectedViewController = AppDelegate.RunSheetNavigationController;
                                AppDelegate.RunSheetNavigationController.PopToRootViewController(true);
                            }
                        });
                };

            Task.Factory.StartNew(() => { RunSheetManager.GetRunSheetFromServerByGUID(runSheetGUID, true, successfulDownloadAction, () =>
                {
                    UIApplication.SharedApplication.InvokeOnMainThread (() => {
                        new UIAlertView("Failed to Retrieve RunSheet From Server", "An error has occurred retrieving the RunSheet from the server. Please wait a few moments while a retry is attempted.", null, null, "Ok").Show();
                    });

                    // Unlike DownloadRunSheetWithOverLay, this retry runs on the thread that
                    // invoked the failure action, not inside the main-thread block.
                    RunSheetManager.GetRunSheetFromServerByGUID(runSheetGUID, false, successfulDownloadAction, null);
                });
            })
                .ContinueWith (t => {
                    UIApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            loadPop.Hide();
                        });
                });
        }
    }
}
