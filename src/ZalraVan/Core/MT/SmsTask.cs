/*
 * Presents the system SMS composer with one recipient and a body, and hands the composer's result
 * to the caller once it has been dismissed.
 */
using System;
using MessageUI;
using UIKit;

namespace ZalraVan.Core.MT
{
	/// <summary>
	/// Sends an SMS through the iOS message composer, presented over the top screen.
	/// </summary>
	public class SmsTask
	{
		public bool CanSendSms {
			get { return MFMessageComposeViewController.CanSendText; }
		}

		public void SendSms (string phone, string body, Action<MessageComposeResult> completed)
		{
			var composer = new MFMessageComposeViewController {
				Recipients = new [] { phone },
				Body = body
			};
			composer.Finished += (sender, e) => {
				e.Controller.DismissViewController (true, null);
				completed (e.Result);
			};

			var top = UIApplication.SharedApplication.KeyWindow.RootViewController;
			// Walks up to the topmost presented controller, since UIKit will not present from a
			// controller that is already presenting.
			while (top.PresentedViewController != null)
				top = top.PresentedViewController;
			top.PresentViewController (composer, true, null);
		}
	}
}
