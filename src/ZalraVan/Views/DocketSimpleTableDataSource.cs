/*
 * Lets the base source build each docket cell, then replaces its detail text with the docket's
 * item count, such as 1 Item or 3 Items.
 */
using System.Collections.Generic;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
    /// <summary>
    /// The dockets of DocketsToPayTableDataSource with their item count in place of the amount to collect.
    /// </summary>
    public class DocketSimpleTableDataSource : DocketsToPayTableDataSource
    {
        /// <summary>
        /// Keeps its own reference to the list passed to the base, so each row's docket can be
        /// found by index.
        /// </summary>
        private List<Docket> dockets;

        public DocketSimpleTableDataSource(List<Docket> dockets, bool showAsChecklist, List<Docket> selectedDockets, UITableViewCellStyle cellStyle, bool showDetailAccessory)
            : base(dockets, showAsChecklist, selectedDockets, cellStyle, showDetailAccessory)
        {
            this.dockets = dockets;
        }

        public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
        {
            UITableViewCell cell = base.GetCell(tableView, indexPath);
            // The row index is used directly on this list, so rows must follow the list order.
            int count = this.dockets[indexPath.Row].Items.Count;
            cell.DetailTextLabel.Text = count + (count == 1 ? " Item" : " Items");
            return cell;
        }
    }
}
