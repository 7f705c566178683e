// Stand-in for Xamarin.iOS MessageUI: mail and SMS composers that keep what would be sent; the user's send or cancel is Finish(result).
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;

namespace MessageUI
{
	public enum MFMailComposeResult { Cancelled, Saved, Sent, Failed }
	public enum MessageComposeResult { Cancelled, Sent, Failed }

	public class MFComposeResultEventArgs : EventArgs
	{
		public MFComposeResultEventArgs(MFMailComposeViewController controller, MFMailComposeResult result)
		{
			Controller = controller;
			Result = result;
		}
		public MFMailComposeViewController Controller { get; }
		public MFMailComposeResult Result { get; }
	}

	public class MFMessageComposeResultEventArgs : EventArgs
	{
		public MFMessageComposeResultEventArgs(MFMessageComposeViewController controller, MessageComposeResult result)
		{
			Controller = controller;
			Result = result;
		}
		public MFMessageComposeViewController Controller { get; }
		public MessageComposeResult Result { get; }
	}

	public class MFMailComposeViewController : UINavigationController
	{
		/// <summary>
		/// Always true in this stub, whereas MessageUI gives false when no mail account is set up
		/// on the device.
		/// </summary>
		public static bool CanSendMail => true;

		public string[] ToRecipients { get; private set; } = new string[0];
		public string Subject { get; private set; }
		public string Body { get; private set; }
		public List<(NSData Data, string MimeType, string FileName)> Attachments { get; } = new List<(NSData, string, string)>();

		public event EventHandler<MFComposeResultEventArgs> Finished;

		public void SetToRecipients(string[] recipients) => ToRecipients = recipients ?? new string[0];
		public void SetSubject(string subject) => Subject = subject;
		/// <summary>
		/// isHtml is ignored in this stub, whereas MessageUI renders the body as HTML when it is
		/// true.
		/// </summary>
		public void SetMessageBody(string body, bool isHtml) => Body = body;
		public void AddAttachmentData(NSData attachment, string mimeType, string fileName) => Attachments.Add((attachment, mimeType, fileName));

		internal override string ScreenTitle => Subject + "\" to \"" + string.Join(",", ToRecipients);

		// Stand-in only: the user sends, saves or cancels the mail.
		public void Finish(MFMailComposeResult result) => Finished?.Invoke(this, new MFComposeResultEventArgs(this, result));
	}

	public class MFMessageComposeViewController : UINavigationController
	{
		/// <summary>
		/// Always true in this stub, whereas MessageUI gives false on a device that cannot send
		/// text messages.
		/// </summary>
		public static bool CanSendText => true;

		public string[] Recipients { get; set; }
		public string Body { get; set; }

		public event EventHandler<MFMessageComposeResultEventArgs> Finished;

		internal override string ScreenTitle => Body + "\" to \"" + string.Join(",", Recipients ?? new string[0]);

		// Stand-in only: the user sends or cancels the message.
		public void Finish(MessageComposeResult result) => Finished?.Invoke(this, new MFMessageComposeResultEventArgs(this, result));
	}
}
