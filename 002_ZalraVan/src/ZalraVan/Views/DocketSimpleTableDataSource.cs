using System.Collections.Generic;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
    /// <summary>
    /// Dockets by number with their item count; a row opens the docket's details, or ticks it when shown as a checklist.
    /// </summary>
    public class DocketSimpleTableDataSource : UITableViewSource
    {
        private List<Docket> dockets;
        private List<Docket> selectedDockets;
        private bool showAsChecklist;
        private string cellIdentifier = "DocketSimpleCell";
        private UITableViewCellStyle cellStyle;
        private bool showDetailAccessory;

        public DocketSimpleTableDataSource
        (
            List<Docket> dockets,
            bool showAsChecklist = false,
            List<Docket> selectedDockets = null,
            UITableViewCellStyle cellStyle = UITableViewCellStyle.Subtitle,
            bool showDetailAccessory = false
        )
        {
            this.dockets = dockets;
            this.showAsChecklist = showAsChecklist;
            this.selectedDockets = selectedDockets ?? new List<Docket>();
            this.cellStyle = cellStyle;
            this.showDetailAccessory = showDetailAccessory;
        }

        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            UITableViewCell cell = tableView.DequeueReusableCell(this.cellIdentifier) ?? new UITableViewCell(this.cellStyle, this.cellIdentifier);

            Docket docket = this.dockets[indexPath.Row];
            cell.TextLabel.Text = docket.DocketNumber;
            if (cell.DetailTextLabel != null)
                cell.DetailTextLabel.Text = docket.Items.Count + (docket.Items.Count == 1 ? " Item" : " Items");

            if (this.showAsChecklist && this.selectedDockets.Contains(docket))
                cell.Accessory = UITableViewCellAccessory.Checkmark;
            else
                cell.Accessory = this.showDetailAccessory ? UITableViewCellAccessory.DetailDisclosureButton : UITableViewCellAccessory.None;

            return cell;
        }

        public override nint RowsInSection(UITableView tableview, nint section)
        {
            return this.dockets != null ? this.dockets.Count : 0;
        }

        public override string TitleForHeader(UITableView tableView, nint section)
        {
            return string.Format("{0} Docket{1}", this.dockets.Count, this.dockets.Count > 1 ? "s" : "");
        }

        public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
        {
            var docket = this.dockets[indexPath.Row];
            if (this.showAsChecklist)
            {
                if (!this.selectedDockets.Remove(docket))
                    this.selectedDockets.Add(docket);
                tableView.ReloadData();
            }
            else
            {
                AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
            }

            tableView.DeselectRow(indexPath, true);
        }

        public override void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath)
        {
            AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(this.dockets[indexPath.Row]), true);
        }
    }
}
