/*
 * Feeds a single-section table from the QueueRecords list, where each row index is also the list
 * index. Cells come from a factory that reuses cells by the id "QueueCellID" or loads them from
 * the "QueueTableCellView" nib. Tapping a row asks the user to confirm a deletion. On OK, the
 * record is deleted from the database, removed from the list, and the table is reloaded.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using Mivoza.Runtime.DataAccessLayer;
using Mivoza.Runtime.Logging;

namespace Mivoza.Runtime.Views
{
	public class QueueTableDataSource : UITableViewSource
	{
		/// <summary>
		/// The public setter lets the owning controller swap in a freshly loaded list before it
		/// calls ReloadData.
		/// </summary>
		public List<ServerUpdateQueueRecord> QueueRecords { get; set; }

		string DriverName { get; set; }

		/// <summary>
		/// One factory per data source holds the reuse identifier and nib name used for every cell.
		/// </summary>
		private TableCellFactory<QueueTableCellView> factory = new TableCellFactory<QueueTableCellView>("QueueCellID", "QueueTableCellView");

		public QueueTableDataSource (List<ServerUpdateQueueRecord> QueueRecords) 
		{ 
			this.QueueRecords = QueueRecords;
		}

		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
		    // The factory returns null if the nib's first object is not a QueueTableCellView; in
		    // that case no data is bound.
		    QueueTableCellView cell = factory.GetCell(tableView);
			if (cell != null) 
			{
				// Bind cell data
				cell.BindDataToCell(QueueRecords[indexPath.Row]);
			}
			return cell;
		}

		public override nint RowsInSection (UITableView tableview, nint section)
		{
			// The row count equals the list count, which keeps indexPath.Row a valid index into
			// QueueRecords.
			return QueueRecords.Count;
		}

		public override nint NumberOfSections (UITableView tableView)
		{
			return 1;
		}

		public override string TitleForHeader (UITableView tableView, nint section)
		{
			return "Queue Records in Database";
		}

		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
            // The record is read before the alert appears, so the handler deletes the record that
            // was tapped.
            ServerUpdateQueueRecord record = this.QueueRecords[indexPath.Row];
            UIAlertView alert = new UIAlertView()
            {
                Title = "Delete",
                Message = "Do you wish to delete this message?"
            };
            alert.AddButton("OK");
            alert.AddButton("Cancel");
            // Index 1 is Cancel; only index 0 (OK) triggers the deletion.
            alert.CancelButtonIndex = 1;
            alert.Clicked += (sender, e) =>
            {
                if (e.ButtonIndex == 0)
                {
                    // The database delete comes first, then the list removal, so the list matches
                    // storage; ReloadData then redraws the rows, which have shifted up by one.
                    ServerUpdateQueueRepository.Delete(record.ServerUpdateQueueRecordId);
                    QueueRecords.RemoveAt(indexPath.Row);
                    tableView.ReloadData();
                }
            };
            alert.Show();
		}

		public override void AccessoryButtonTapped (UITableView tableView, NSIndexPath indexPath)
		{
			ServerUpdateQueueRecord queueRecord = this.QueueRecords [indexPath.Row];
		}

		public override void CommitEditingStyle (UITableView tableView, UITableViewCellEditingStyle editingStyle, NSIndexPath indexPath)
		{
		}

		public override bool CanEditRow (UITableView tableView, NSIndexPath indexPath)
		{
			// Returning false turns off swipe editing, so deletion happens only through
			// RowSelected.
			return false;
		}

		public override string TitleForDeleteConfirmation (UITableView tableView, NSIndexPath indexPath)
		{
			// For example, a TypeName of "Orders.UpdateCommand" gives "Delete
			// (Orders.UpdateCommand)".
			return "Delete (" + this.QueueRecords [indexPath.Row].TypeName + ")";
		}
	}
}
