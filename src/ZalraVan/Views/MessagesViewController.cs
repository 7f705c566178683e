/*
 * Lists the driver's messages from MessageManager and keeps the tab badge in step. A server fetch
 * is queued once when the view loads, and when it finishes the list is rebuilt on the main thread.
 * Each appearance also rebuilds the list from what MessageManager holds at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using UIKit;
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.BusinessLayer;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
	/// <summary>
	/// Messages tab: the driver's messages, newest first; the tab badge counts those not yet read.
	/// </summary>
	public class MessagesViewController : UITableViewController
	{
		public string DriverName { get; set; }

		public MessagesViewController (string driverName) : base (UITableViewStyle.Plain)
		{
			DriverName = driverName;
			Title = "Messages";
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			TableView.RowHeight = 90;

			// The driver's messages held on the server are listed once fetched.
			new TaskQueueGetDriverMessages (AuthenticationManager.Current.DriverGUID, () => BeginInvokeOnMainThread (SetMessages)).Enqueue ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
			SetMessages ();
		}

		public void SetMessages ()
		{
			var list = MessageManager.GetMessages ().OrderByDescending (m => m.MessageId).ToList ();
			// The table source takes messages keyed by row, so after the newest-first sort key 0
			// holds the highest MessageId.
			var messages = new Dictionary<int, Message> ();
			for (int i = 0; i < list.Count; i++)
				messages.Add (i, list [i]);

			TableView.Source = new MessageTableDataSource (messages, DriverName);
			TableView.ReloadData ();

			// Unread means not yet responded to. With none, the badge is set to null, which hides
			// it.
			var unread = list.Count (m => !m.RespondedTo);
			(NavigationController ?? (UIViewController)this).TabBarItem.BadgeValue = unread > 0 ? unread.ToString () : null;
		}
	}
}
