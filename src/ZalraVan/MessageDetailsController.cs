/*
 * Shows one message's subject, creation date and body, with a trash button that deletes it.
 * ViewDidLoad creates the button and its handler. ViewWillAppear refreshes the fields from message
 * and attaches the handler, and ViewWillDisappear detaches it, so the handler is attached once per
 * appearance.
 */
using System;
using UIKit;
using ZalraVan.Views;
using au.com.pelreza.mobile.messagemanagement;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	[Foundation.Register ("MessageDetailsController")]
	public partial class MessageDetailsController : BaseViewController
    {	
		/// <summary>
		/// The message shown. It is read into the labels on every appearance, so replacing it takes
		/// effect the next time the view appears.
		/// </summary>
		public Message message {
			get;
			set;
		}

		EventHandler DeleteButtonClicked;
        UIBarButtonItem DeleteButton;

		public MessageDetailsController (Message message) : base ("MessageDetailsController", null)
		{
			this.message = message;
            this.Title = "Message Details Message# " + message.MessageId;
		}

		private void setFont(UILabel label)
		{
			label.Font = UIFont.FromName ("Helvetica", 14f);
		}

		private void UpdateView (){
            this.Title = "Message Details Message# " + message.MessageId;
			MessageSubject.Text = message.Subject;
			// Uses the current culture's short date and short time formats, separated by a space.
			MessageDate.Text = message.Created.ToShortDateString() + " " + message.Created.ToShortTimeString();
			MessageBody.Text = message.MessageBody;
		}

		#region View lifecycle
		
		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);
			UpdateView ();
			// DeleteButton exists by now because ViewDidLoad runs before the first ViewWillAppear.
			DeleteButton.Clicked += DeleteButtonClicked;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);
			if (DeleteButton != null)
				DeleteButton.Clicked -= DeleteButtonClicked;
		}
		
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

            DeleteButton = new UIBarButtonItem(UIBarButtonSystemItem.Trash);
            DeleteButton.Title = "Delete";
            DeleteButtonClicked = delegate(object sender, EventArgs e) {
                try
                {
                    // On success, the message navigation stack returns to its root. If the delete
                    // throws, the warning is logged and the details stay on screen.
                    MessageManager.DeleteMessage(message.MessageId);
                    AppDelegate.MessageNavigationController.PopToRootViewController(true);
                }
                catch (Exception ee)
                {
                    Log.LogWarn("Failed to delete message " + ee.Message);
                }
            };
            NavigationItem.RightBarButtonItem = DeleteButton;
		}
		
		public override void ViewDidUnload ()
		{
			base.ViewDidUnload ();
			ReleaseDesignerOutlets();
		}
		
		public override bool ShouldAutorotateToInterfaceOrientation (UIInterfaceOrientation toInterfaceOrientation)
		{
			// Return true for supported orientations
			return (toInterfaceOrientation == UIInterfaceOrientation.LandscapeLeft || toInterfaceOrientation == UIInterfaceOrientation.LandscapeRight);
		}
		#endregion
	}
}
