/*
 * View controller, loaded from the "QueueTableViewController" nib, that lists every stored server
 * update queue record in QueueTableView. On load it reads all records from
 * ServerUpdateQueueRepository. The first time, it creates a QueueTableDataSource; on later loads
 * it gives the existing source the new list and reloads the table. Only the landscape orientations
 * are allowed, and the table outlet is released when the view unloads.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;
using Mivoza.Runtime.DataAccessLayer;

namespace Mivoza.Runtime.Views
{
    [Register("QueueTableViewController")]
    public class QueueTableViewController : UIViewController
	{
		/// <summary>
		/// Null until the first load; after that, the same source is reused with a replaced record
		/// list.
		/// </summary>
		QueueTableDataSource queueTableDataSource;

		public QueueTableViewController () : base("QueueTableViewController", null) { }

		public override void DidReceiveMemoryWarning ()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewDidLoad ()
		{
            base.ViewDidLoad();
            // On iOS 7 and later, this stops the view from extending under the navigation and
            // status bars, so the first rows are not hidden.
            if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
            {
                EdgesForExtendedLayout = UIRectEdge.None;
            }
			// Nothing loads if the nib did not connect the table outlet.
			if (this.QueueTableView != null) 
			{
				// The table work is queued on the main thread, where UIKit requires view updates
				// to run.
				InvokeOnMainThread (new System.Action (() => 
				{
                    var records = (List<ServerUpdateQueueRecord>)ServerUpdateQueueRepository.Find();
                    Log.LogInfo("Found " + records.Count + " queue records not yet processed");
                    // A height of 60 points gives each cell room for its two text views.
                    this.QueueTableView.RowHeight = 60;
                    if (queueTableDataSource == null)
                    {
                        queueTableDataSource = new QueueTableDataSource(records);
                        this.QueueTableView.Source = queueTableDataSource;
                    } 
                    else 
                    {
                        queueTableDataSource.QueueRecords = records;
                        this.QueueTableView.ReloadData();
                    }
				}));
			}
		}

		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			
			// Clear any references to subviews of the main view in order to
			// allow the Garbage Collector to collect them sooner.
			ReleaseDesignerOutlets ();
		}

		/// <summary>
		/// Only the two landscape orientations return true.
		/// </summary>
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
			// Return true for supported orientations
			return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
		}

        #region -- Designer Outlets --
        [Outlet]
        UITableView QueueTableView { get; set; }

        /// <summary>
        /// Disposes the table outlet and sets it to null; the null check lets this run safely more
        /// than once.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (QueueTableView != null)
            {
                QueueTableView.Dispose();
                QueueTableView = null;
            }
        }
        #endregion -- Designer Outlets --
    }
}
