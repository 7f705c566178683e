/*
 * Lists dockets in a UIKit table, one row each, showing the docket number and its to-collect
 * amount, formatted as currency when it parses as a number. In checklist mode, tapping a row opens
 * an action sheet to toggle selection or open details, and the accessory button toggles selection
 * directly. Otherwise both open the docket details view on the run sheet navigation controller.
 * Selection lives in SelectedDockets, and ChangeSelection keeps that list and any visible
 * checkmarks in step, including when called by the select-all and deselect-all helpers.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;

namespace ZalraVan.Views
{
    public class DocketsToPayTableDataSource : UITableViewSource
    {
        /// <summary>
        /// The getter creates an empty list on first read, so a null from the constructor or setter
        /// becomes an empty list. Membership checks use List.Contains, so they follow Docket's
        /// equality.
        /// </summary>
        public List<au.com.pelreza.mobile.runsheetmanagement.Docket> SelectedDockets
        {
            get
            {
                if (this.selectedDockets == null)
                {
                    this.selectedDockets = new List<au.com.pelreza.mobile.runsheetmanagement.Docket>();
                }
                return this.selectedDockets;
            }
            set
            {
                this.selectedDockets = value;
            }
        }

        private List<au.com.pelreza.mobile.runsheetmanagement.Docket> docketsToPay;
        private bool showAsChecklist;
        private string cellIdentifier = "DocketToPayCell";
        private UITableViewCellStyle cellStyle;
        private bool showDetailAccessory;
        private bool showDefaultTitle;
        private List<au.com.pelreza.mobile.runsheetmanagement.Docket> selectedDockets;

        public DocketsToPayTableDataSource
        (
            List<au.com.pelreza.mobile.runsheetmanagement.Docket> docketsToPay,
            bool showAsChecklist = false,
            List<au.com.pelreza.mobile.runsheetmanagement.Docket> selectedDockets = null,
            UITableViewCellStyle cellStyle = UITableViewCellStyle.Subtitle,
            bool showDetailAccessory = false,
            bool showDefaultTitle = true
        )
        {
            this.docketsToPay = docketsToPay;
            this.showAsChecklist = showAsChecklist;
            // Assigning through the property stores the caller's list reference, so toggles made
            // here also change the list the caller passed in.
            this.SelectedDockets = selectedDockets;
            this.cellStyle = cellStyle;
            this.showDetailAccessory = showDetailAccessory;
            this.showDefaultTitle = showDefaultTitle;
        }

        public override UITableViewCell GetCell(UITableView tableView, Foundation.NSIndexPath indexPath)
        {

            // Reused cells keep whatever accessory they had for an earlier row, which is why the
            // accessory is reset below before being set.
            UITableViewCell cell = tableView.DequeueReusableCell(this.cellIdentifier);

            if (cell == null)
            {
                cell = new UITableViewCell(this.cellStyle, this.cellIdentifier);
            }

            au.com.pelreza.mobile.runsheetmanagement.Docket docket = this.docketsToPay[indexPath.Row];

            cell.TextLabel.Text = docket.DocketNumber;
            Single toCollect = 0;
            // For example, "12.5" parses and shows as currency in the current culture, while text
            // that does not parse, such as "N/A", is shown as it is.
            if (Single.TryParse(docket.ToCollect, out toCollect))
                cell.DetailTextLabel.Text = toCollect.ToString("C");
            else
                cell.DetailTextLabel.Text = docket.ToCollect;

            cell.Accessory = UITableViewCellAccessory.None;
            // In checklist mode a checkmark takes precedence over the detail button, so a selected
            // row shows only the checkmark.
            if (this.showAsChecklist)
            {
                if (this.SelectedDockets.Contains(docket))
                {
                    cell.Accessory = UITableViewCellAccessory.Checkmark;
                }
                else if (this.showDetailAccessory)
                {
                    cell.Accessory = UITableViewCellAccessory.DetailDisclosureButton;
                }
            }
            else if (this.showDetailAccessory)
            {
                cell.Accessory = UITableViewCellAccessory.DetailDisclosureButton;
            }

            return cell;
        }

        public override nint RowsInSection(UITableView tableview, nint section)
        {
            // A null docket list yields zero rows.
            return this.docketsToPay != null ? this.docketsToPay.Count : 0;
        }



        public override void RowSelected(UITableView tableView, Foundation.NSIndexPath indexPath)
        {
            var docket = this.docketsToPay[indexPath.Row];
            if (this.showAsChecklist)
            {
                // Worked out before the sheet opens, so the first button reads DESELECT for a
                // docket already in the list and SELECT otherwise.
                bool alreadySelected = true;
                if (!this.SelectedDockets.Contains(docket))
                {
                    alreadySelected = false;
                }

                UIActionSheet actionSheet = new UIActionSheet("Actions");
                actionSheet.Add(alreadySelected ? "DESELECT" : "SELECT");
                actionSheet.Add("Docket Details");
                actionSheet.Add("Cancel");

                // Index 2 matches "Cancel" only because of the order of the Add calls above, and
                // the switch below relies on that same 0, 1, 2 order.
                actionSheet.CancelButtonIndex = 2;

                // This handler runs later, when a button is tapped. Case 0 toggles through
                // ChangeSelection, which checks membership again at that moment.
                actionSheet.Clicked += delegate (object sender, UIButtonEventArgs e)
                {
                    switch (e.ButtonIndex)
                    {
                        case 0:
                            this.ChangeSelection(tableView, indexPath);
                            break;
                        case 1:
                            AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
                            break;
                        case 2:
                            tableView.DeselectRow(indexPath, true);
                            break;
                    }
                };

                actionSheet.ShowInView(tableView);
            }
            else
            {
                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
            }

            // Runs straight after the sheet is shown or the details are pushed, in both modes, so
            // the row highlight does not stay on.
            tableView.DeselectRow(indexPath, true);
        }

        public override void AccessoryButtonTapped(UITableView tableView, Foundation.NSIndexPath indexPath)
        {

            if (this.showAsChecklist)
            {
                this.ChangeSelection(tableView, indexPath);
            }
            else
            {
                var docket = this.docketsToPay[indexPath.Row];
                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
            }
        }

        /// <summary>
        /// Flips the docket's membership and updates the accessory of the cell only if it is on
        /// screen, since CellAt gives null otherwise. Off-screen rows get the right accessory from
        /// GetCell when they scroll in. Deselecting restores the detail button or no accessory,
        /// matching GetCell.
        /// </summary>
        private void ChangeSelection(UITableView tableView, Foundation.NSIndexPath indexPath)
        {

            var cell = tableView.CellAt(indexPath);
            var docket = this.docketsToPay[indexPath.Row];

            if (this.SelectedDockets.Contains(docket))
            {
                if (cell != null) cell.Accessory = this.showDetailAccessory ? UITableViewCellAccessory.DetailDisclosureButton : UITableViewCellAccessory.None;
                this.SelectedDockets.Remove(docket);
            }
            else
            {
                if (cell != null) cell.Accessory = UITableViewCellAccessory.Checkmark;
                this.SelectedDockets.Add(docket);
            }
        }

        /// <summary>
        /// Only dockets not yet selected are toggled, because calling ChangeSelection on a selected
        /// docket would remove it. Rows are addressed in section 0, the section RowsInSection
        /// counts regardless of the section asked for.
        /// </summary>
        public void SelectAllDockets(UITableView tableView)
        {
            if (this.showAsChecklist)
            {
                for (int i = 0; i < this.docketsToPay.Count; i++)
                {
                    var docket = docketsToPay[i];
                    if (!this.SelectedDockets.Contains(docket))
                    {
                        ChangeSelection(tableView, NSIndexPath.FromRowSection(i, 0));
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SelectAllDockets: only dockets already in the list are toggled off, so any other
        /// entries in SelectedDockets stay.
        /// </summary>
        public void DeselectAllDockets(UITableView tableView)
        {
            if (this.showAsChecklist)
            {
                for (int i = 0; i < this.docketsToPay.Count; i++)
                {
                    var docket = docketsToPay[i];
                    if (this.SelectedDockets.Contains(docket))
                    {
                        ChangeSelection(tableView, NSIndexPath.FromRowSection(i, 0));
                    }
                }
            }
        }
		public override string TitleForHeader(UITableView tableView, nint section)
		{
            if (this.showDefaultTitle)
            {
                // For example, a count of 1 gives "1 Docket", 3 gives "3 Dockets", and 0 gives "0
                // Docket". When showDefaultTitle is false, null is returned and no header title is
                // shown.
                return string.Format("{0} Docket{1}", this.docketsToPay.Count, this.docketsToPay.Count > 1 ? "s" : "");
            }
            else
            {
                return null;
            }
           
		}
    }
}
