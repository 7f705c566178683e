/*
 * A table cell that shows one message's subject in a label and its body in a text view.
 * BindDataToCell fills both and sets their fonts on every bind.
 */
using System;

using Foundation;
using UIKit;
using au.com.pelreza.mobile.messagemanagement;

namespace ZalraVan
{
	[Register ("MessageCellView")]
	public partial class MessageCellView : UITableViewCell
	{	
		public MessageCellView ()
		{
		}

		public MessageCellView (IntPtr handle) : base (handle)
		{

		}

		public void BindDataToCell (Message message)
		{
			MessageDetailsView.Text = message.MessageBody;
			MessageDetailsView.Font = UIFont.FromName("Helvetica", 12f);
			MessageSubject.Text = message.Subject;
			MessageSubject.Font = UIFont.FromName("Helvetica", 14f);
		}
	}
}
