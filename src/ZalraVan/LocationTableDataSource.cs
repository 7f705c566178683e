/*
 * Backs the run sheet's location table: one section of LocationWithDockets rows under a header
 * naming the run. Tapping a row shows an action sheet whose buttons depend on the run sheet
 * status. While the run is in progress, on hold or running low, the sheet starts, continues or
 * returns to a location; otherwise it reorders rows through the owning RunSheetViewController.
 * Both sheets can open location details with a callback that strips removed dockets from the
 * location and the run sheet. Both can also open the delivery window in one reused
 * ScheduledEventEditor, built from today's matching schedule event or from the location's own
 * window.
 */
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT;
using ZalraVan.Views;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using UICalendar;
using UICalendar.BusinessLayer;
using UICalendar.BusinessLayer.Managers;
using UIKit;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
    public class LocationTableDataSource : UITableViewSource
    {
        /// <summary>
        /// Owner of the table. Move Up, Move Down and the removal of a location left empty go
        /// through its MoveLocationRow and RemoveLocationRow.
        /// </summary>
        private RunSheetViewController controller;
        /// <summary>
        /// Created on the first delivery-window edit and reused afterwards with a new event.
        /// </summary>
        private ScheduledEventEditor editor;
        /// <summary>
        /// The table last used for a delivery-window edit, stored by EditDeliveryWindow.
        /// </summary>
        private UITableView currentTableView;

        TableCellFactory<LocationCellView> factory = new TableCellFactory<LocationCellView>("LocationCellID","LocationCellView");

        /// <summary>
        /// Row order matches this list; MoveRow reorders it in place.
        /// </summary>
        public List<LocationWithDockets> locations { get; set; }       
        public RunSheet RunSheet {get;set;}
        
        public LocationTableDataSource(List<LocationWithDockets> locations,RunSheet runSheet,RunSheetViewController controller)
        {
            this.locations = locations;
            this.RunSheet = runSheet;
            this.controller = controller;
        }
        
        /// <summary>
        /// Rows are bound by index with no bounds check, so locations must match the count reported
        /// by RowsInSection.
        /// </summary>
        public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
        {      
            var cell = factory.GetCell(tableView);
            if (cell!=null)
            {
                cell.BindDataToCell(locations[indexPath.Row]);
            }
            return cell;
        }
        
        public override nint RowsInSection (UITableView tableview, nint section)
        {
            return locations.Count;
        }

        public override nint NumberOfSections (UITableView tableView)
        {
            return 1;   
        }
        
        /// <summary>
        /// A null RunSheet shows "-Not Downloaded-" in place of the run number.
        /// </summary>
        public override string TitleForHeader(UITableView tableView, nint section)
        {
            String runNumber = "-Not Downloaded-";
            if(this.RunSheet != null){
                runNumber = RunSheet.RunNumber;
            }
            return "Locations for  Run " + runNumber;
        }
        
        public override bool CanEditRow (UITableView tableView, NSIndexPath indexPath)
        {
            return true;
        }
        
        public override bool CanMoveRow (UITableView tableView, NSIndexPath indexPath)
        {
            return true;
        }
        
        /// <summary>
        /// With the editing style set to None and no indent, edit mode shows only reorder controls,
        /// not delete or insert controls.
        /// </summary>
        public override UITableViewCellEditingStyle EditingStyleForRow (UITableView tableView, NSIndexPath indexPath)
        {
            return UITableViewCellEditingStyle.None;
        }
        
        /// <summary>
        /// Moves by removing and then inserting. For [A,B,C], moving row 0 to 2 removes A to leave
        /// [B,C], and inserting at 2 gives [B,C,A]. A drop on the same row is ignored.
        /// </summary>
        public override void MoveRow (UITableView tableView, NSIndexPath sourceIndexPath, NSIndexPath destinationIndexPath)
        {
            if (sourceIndexPath.Row != destinationIndexPath.Row) {
                LocationWithDockets location = locations[sourceIndexPath.Row];
                locations.RemoveAt(sourceIndexPath.Row);
                locations.Insert(destinationIndexPath.Row, location);
            }
        }
        
        public override bool ShouldIndentWhileEditing (UITableView tableView, NSIndexPath indexPath)
        {
            return false;
        }

        /// <summary>
        /// RunSheet must be non-null here because its status picks the sheet. The docket callback
        /// captures this row's location, table and index path.
        /// </summary>
        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            var location = locations [indexPath.Row];
            UIActionSheet actionSheet = null;
            Action<List<Docket>> handleDocketsRemovedAction = (d) => handleDocketsRemoved(d,location,tableView,indexPath);
            // These three active statuses get the start/continue sheet; any other status gets the
            // sheet with Move Up and Move Down.
            if (RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus (RunSheetStateManagement.RUN_SHEET_STATUS.IN_PROGRESS) || RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.ON_HOLD) || RunSheet.Status == RunSheetStateManagement.GetRunSheetStatus(RunSheetStateManagement.RUN_SHEET_STATUS.RUNNING_LOW)){
                string continueButtonTitle = "";
                // The second button's title shows what case 1 will do: Start for an unfinished
                // location, Return when the location can still be returned to, and Continue
                // otherwise. The handler switches on the index, so all three titles share case 1.
                if (location.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNFINISHED)) {
                    continueButtonTitle = "Start";
                } else {
                    if (RunStatusManager.CanReturnToLocation(location.Location)) {
                    continueButtonTitle = "Return";
                    } else{
                        continueButtonTitle = "Continue";
                    }
                }
                    // Cancel is added fourth, at index 3, and the switch cases 0 to 3 follow the
                    // same Add order.
                    actionSheet = new UIActionSheet("Actions");
                    actionSheet.Add ("Details");
                    actionSheet.Add (continueButtonTitle);
                    actionSheet.Add ("Delivery Window");
                    actionSheet.Add ("Cancel");
                    actionSheet.CancelButtonIndex = 3;
                    actionSheet.Clicked += delegate (object sender, UIButtonEventArgs e) {
                        long index = e.ButtonIndex;
                        switch (index) {
                            case 0:
                              AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController(location,handleDocketsRemovedAction),true);
                              break;
                            // Any action is refused while the app has arrived at a location with a
                            // different site code. A null current site code skips this check.
                            case 1:
                                // Start/Continue Location
                                if(ApplicationStateManager.CurrentStatus == ApplicationStateManager.APPLICATION_STATUS.ARRIVED_AT_LOCATION && ApplicationStateManager.Current.CurrentLocationSiteCode != null && ApplicationStateManager.Current.CurrentLocationSiteCode != location.Location.SiteCode ){
                                    UIAlertView alertView = new UIAlertView();
                                    alertView.Title = "Cannot Start";
                                    alertView.Message = "You have already arrived at another location.";
                                    alertView.AddButton("OK");
                                    alertView.Show();
                                    return;
                                }
                                // An unfinished location opens the location details screen with
                                // the full list. A started one records the arrival and opens the
                                // arrival screen. Any other location is returned to only if
                                // RunStatusManager allows it and ReturnToLastLocation succeeds.
                                if (location.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.UNFINISHED)) {
                                    AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationDetailsController(location,locations),true);
                                } else if (location.Location.Status == LocationStateManagement.GetLocationStatus (LocationStateManagement.LOCATION_STATUS.STARTED)) {
                                    ApplicationStateManager.SetLocation (location.Location);
                                    RunStatusManager.ArriveLocation (location);
                                    AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetArriveLocationWithDocketsController (location, locations), true);
                                } else {
                                    if (RunStatusManager.CanReturnToLocation(location.Location)) {
                                        if(RunStatusManager.ReturnToLastLocation(location)){
                                            ApplicationStateManager.SetLocation (location.Location);
                                            // After a successful return, the workflow is advanced
                                            // with the ARRIVE command, in place of the
                                            // ArriveLocation call used for a started location.
                                            AppDelegate.WorkFlow.MoveNext (Command.ARRIVE);
                                            AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetArriveLocationWithDocketsController (location, locations), true);
                                        }else{
                                            UIAlertView alertView = new UIAlertView();
                                            alertView.Title = "Cannot Return";
                                            alertView.Message = "Your chance to return to "+location.Location.Name+" has expired.";
                                            alertView.AddButton("Ok");
                                            alertView.CancelButtonIndex = 0;
                                            alertView.Show();
                                        }
                                    } else {
                                        UIAlertView alertView = new UIAlertView();
                                        alertView.Title = "Cannot Continue";
                                        // The message names the location's current status, so the
                                        // user sees why it cannot be continued.
                                        alertView.Message = location.Location.Name + " has been set to " + location.Location.Status + ". You cannot continue from this point.";
                                        alertView.AddButton("Ok");
                                        alertView.CancelButtonIndex = 0;
                                        alertView.Show();
                                    }
                                }
                                break;
                            case 2:
                              EditDeliveryWindow(tableView,location);
                              break;
                            // Only the Cancel button deselects the row; the other buttons leave it
                            // selected.
                            case 3:
                                tableView.DeselectRow(indexPath,true);
                                //Act as cancel  
                                Log.LogInfo("Cancelled pressed");
                                break;
                            default: 
                                Log.LogWarn("Error in handling switch from action sheet");
                                break;
                        }
                    };
                }
                else {
                    actionSheet = new UIActionSheet("Actions");
                    actionSheet.Add ("Details");
                    actionSheet.Add ("Move Up");
                    actionSheet.Add ("Move Down");
                    actionSheet.Add ("Delivery Window");
                    actionSheet.Add ("Cancel");
                    // Cancel sits at index 4 here, after the two move buttons, and the switch
                    // below follows that order.
                    actionSheet.CancelButtonIndex = 4;
                    actionSheet.Clicked += delegate (object sender, UIButtonEventArgs e)
                    {
                        long index = e.ButtonIndex;
                        switch (index)
                        {
                            case 0:
                                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetLocationWithDocketsDetailsController(location,handleDocketsRemovedAction), true);
                                break;
                            case 1:
                                //Move Up
                                if (indexPath.Row > 0)
                                {
                                    // Row 0 has no row above it, so Move Up does nothing there;
                                    // likewise, Move Down does nothing on the last row.
                                    controller.MoveLocationRow(indexPath.Row, indexPath.Row - 1,true);
                                }
                                break;
                            case 2:
                                //Move Down
                                if (indexPath.Row < locations.Count - 1)
                                {
                                    controller.MoveLocationRow(indexPath.Row, indexPath.Row + 1,true);
                                }
                                break;
                            case 3:
                                EditDeliveryWindow(tableView,location);
                                break;
                            case 4:
                                tableView.DeselectRow(indexPath, true);
                                //Act as cancel  
                                Log.LogInfo("Cancelled pressed");
                                break;
                            default:
                                Log.LogWarn("Error in handling switch from action sheet");
                                break;
                        }
                    };
                }
            actionSheet.ShowInView(tableView);
        }
      
        /// <summary>
        /// Each call loads the event for the given location. The first call builds the editor with
        /// editing disabled; later calls swap in the new event, so the same controller instance is
        /// pushed again.
        /// </summary>
        private void EditDeliveryWindow(UITableView tableView,LocationWithDockets location)
        {
            currentTableView = tableView;
            var evt = GetScheduledEvent(location);
            if (editor == null){
                editor = new ScheduledEventEditor(evt,"Delivery Window");
                editor.EditingEnabled = false;
            }else{
                editor.TheEvent = evt;
            }
                        
            AppDelegate.RunSheetNavigationController.PushViewController(editor,true);
        }
              
        void Editor_EventSaved(ScheduledEvent theEvent)
        {   
            var location = locations.Find(l => l.Location.SiteCode == theEvent.LocationIdentifier);
            location.WindowStart = theEvent.StartDate;
            location.WindowEnd = theEvent.EndDate;
            DocketManager.UpdateDocketsDeliveryTimes(location.Dockets,theEvent.StartDate,theEvent.EndDate);
            if (currentTableView != null){
                currentTableView.ReloadData();    
            }
        }
        
        /// <summary>
        /// Matches today's scheduled events by site code. Without a match it builds a new event
        /// that this method does not store. The event takes its window from the location, and its
        /// description puts Address1 on the first line, then Address2, Suburb and Postcode
        /// separated by spaces.
        /// </summary>
        ScheduledEvent GetScheduledEvent(LocationWithDockets location)
        {
            var evt = ScheduleManager.ListTodaysEvents().Find(e => e.LocationIdentifier == location.Location.SiteCode);
            if (evt == null){
                evt = new ScheduledEvent();
                             
                evt.AllDay = false;
                evt.LocationName = location.Location.Name;
                evt.LocationIdentifier = location.Location.SiteCode;
                evt.Title = location.GetLocationTypeDescription() + " @ "+ location.Location.Name;
                evt.Description = location.Location.Address1 + "\n"  
                                + location.Location.Address2 + " "  
                                + location.Location.Suburb + " " 
                                + location.Location.Postcode;
                evt.StartDate = location.WindowStart;
                evt.EndDate = location.WindowEnd;
            }

           return evt;
        }
        
        /// <summary>
        /// Skips the action sheet and opens details directly, with the same docket-removal callback
        /// as the Details button.
        /// </summary>
        public override void AccessoryButtonTapped (UITableView tableView, NSIndexPath indexPath)
        {
            var location = locations[indexPath.Row];
            Action<List<Docket>> handleDocketsRemovedAction = (d) => handleDocketsRemoved(d,location,tableView,indexPath);
            AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationWithDocketsDetailsController(location,handleDocketsRemovedAction), true);
        }

        /// <summary>
        /// Called by the details screen with the dockets it removed. They are taken out of both the
        /// location and RunSheet.Dockets. A location left with no dockets loses its row through the
        /// controller, using the row captured when the callback was built.
        /// </summary>
        void handleDocketsRemoved (List<Docket> dockets,LocationWithDockets location,UITableView tableView,NSIndexPath indexPath)
        {
            location.Remove (dockets);
            RunSheet.Dockets.RemoveAll (d => dockets.Contains (d));
            if (location.Dockets.Count == 0)
            {
                controller.RemoveLocationRow(indexPath.Row);
            }
            tableView.ReloadData ();
        }
    }
}
