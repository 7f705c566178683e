/*
 * Feeds the messages table from a dictionary keyed by row number, in one section with a row per
 * entry. Selecting a row acknowledges an unanswered message and pushes its details; the accessory
 * button pushes details without acknowledging. Swipe deletion removes the message through
 * MessageManager, then refills the same dictionary from a fresh newest-first list and reloads the
 * table.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	public class MessageTableDataSource : UITableViewSource
	{
		/// <summary>
		/// Keys must run from 0 to Count − 1 to match row indexes, since RowsInSection reports
		/// Count and GetCell looks up the row key without checking it.
		/// </summary>
		public Dictionary<int,Message> messages { get; set; } //we need the index of the message;
		
		private string DriverName { get; set;}

		TableCellFactory<MessageCellView> factory = new TableCellFactory<MessageCellView>("MessageCellID", "MessageCellView");

		/// <summary>
		/// Initializes a new instance of the <see cref="ZalraVan.MessageTableDataSource"/> class. 
		/// </summary>
		/// <param name="messages">Messages.</param>
		/// <param name="DriverName">Driver name.</param>
		public MessageTableDataSource (Dictionary<int,Message> messages, string DriverName)
		{
			this.messages = messages;
			this.DriverName = DriverName;

		}
		
		
		/// <summary>
		/// Returns a cell bound to the message for the given row.
		/// </summary>
		/// <returns>The cell.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="indexPath">Index path.</param>
		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			// When the factory yields null, binding is skipped and the null is returned as is.
			MessageCellView cell = factory.GetCell(tableView);
			
			if (cell != null)
				cell.BindDataToCell (messages[indexPath.Row]);
			
			return cell;
		}


		/// <summary>
		/// Indicate how many rows are in the section
		/// </summary>
		public override nint RowsInSection(UITableView tableview, nint section)
		{
			return messages.Count;
		}
		/// <summary>
		/// we only have 1
		/// </summary>
		public override nint NumberOfSections (UIKit.UITableView tableView)
		{
			return 1;
		}
		
		public override string TitleForHeader (UITableView tableView, nint section) {
			return "Messages for  " +DriverName; 
		}
		
		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{
			if ( messages.ContainsKey(indexPath.Row) )
			{
				Message driverMessage = messages[indexPath.Row];
				if(!driverMessage.RespondedTo)
				{
					// Only messages not yet responded to are acknowledged, and they are identified
					// by GUID rather than MessageId.
					MessageManager.AcknowledgeMessage(driverMessage.MessageGUID);
				}
				AppDelegate.MessageNavigationController.PushViewController( ViewsFactory.GetMessageDetailsController(driverMessage), true);
			}
		}
		
		public override void AccessoryButtonTapped (UITableView tableView, NSIndexPath indexPath)
		{
			if ( messages.ContainsKey(indexPath.Row) ){
				Message driverMessage = messages[indexPath.Row];
				AppDelegate.MessageNavigationController.PushViewController( ViewsFactory.GetMessageDetailsController(driverMessage), true);
			}

		}

		//add table delete
		public override void CommitEditingStyle (UITableView tableView, UITableViewCellEditingStyle editingStyle, NSIndexPath indexPath)
		{
			//remove message and refresh our table
			if ( messages.ContainsKey(indexPath.Row) )
			{
				// Rows whose key is missing never reach here, and only the Delete style changes
				// data.
				switch (editingStyle) {
					case UITableViewCellEditingStyle.None:
                        System.Console.WriteLine("CommitEditingStyle:None called");
						break;
					case UITableViewCellEditingStyle.Delete:
                        try
                        {
                            // A failed delete is logged and the list is still rebuilt below, so
                            // the table then shows whatever MessageManager still holds.
                            MessageManager.DeleteMessage(messages[indexPath.Row].MessageId);
                        }
                        catch(Exception ex)
                        {
                            Log.LogWarn("Failed to delete message " + ex.Message);
                        }
                        // The result is cast to List<Message>, so any other type throws
                        // InvalidCastException. Comparing b against a sorts by MessageId
                        // descending, so ids 3, 7, 5 become 7, 5, 3.
                        List<Message> message_datasource = (List<Message>)MessageManager.GetMessages();
                        message_datasource.Sort(delegate(Message a, Message b )
                                                {
                                                    return b.MessageId.CompareTo(a.MessageId);	
					                            });

                        // The dictionary is cleared and refilled in place, not replaced, so the
                        // instance passed to the constructor shows the change. In the example, 7,
                        // 5 and 3 get keys 0, 1 and 2.
                        int index = 0;
                        messages.Clear();
                        foreach (Message m in message_datasource)
                        {
                            messages.Add(index++, m);
                        }
                        tableView.ReloadData();
						break;
				}
			}
		}
		
		/// <summary>
		/// We can delete a message so we need to return true.
		/// </summary>
		public override bool CanEditRow (UITableView tableView, NSIndexPath indexPath)
		{
			return true;
		}
		
		public override string TitleForDeleteConfirmation (UITableView tableView, NSIndexPath indexPath)
		{
			string title = "Delete this message?";
            // Falls back to the generic question when the row has no message.
            if(messages.ContainsKey(indexPath.Row))
			    return "Delete (" + messages[indexPath.Row].Subject + ")";

            return title;
		}
	}
}
