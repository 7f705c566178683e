/*
 * Screen that composes an SMS to a delivery location, with an ETA in minutes that is sometimes
 * optional and sometimes required. ViewDidLoad fills the labels, wires the ETA buttons to
 * ShowETAEditor and to clearing, and adds a Send button. Send checks the ETA, fills the Sms
 * template with SmartFormat and hands the message to SmsTask. A successful send records the
 * location and ETA in the Sms settings. When the screen is opened again for that same location,
 * the message counts as an update and an ETA becomes required.
 */
using System;
using UIKit;
using System.CodeDom.Compiler;
using Foundation;
using System.Collections.Generic;
using static ZalraVan.Settings.IOS.Settings;
using MessageUI;
using XamDialogs;
using System.Text;
using ZalraVan.Core.MT;
using SmartFormat;

namespace ZalraVan.Views
{
	[Register ("NextCustomerSmsViewController")]
	public partial class NextCustomerSmsViewController : UIViewController
	{
		LocationWithDockets mLocation = null;
		/// <summary>
		/// A null value means no ETA has been chosen, and the label then shows "-- min".
		/// </summary>
		int? mETAMinutes = null;
		int? existingETAMinutes = null;
		bool existingSms = false;
		private const string TIME_FORMAT = "h:mm tt";

        public NextCustomerSmsViewController (LocationWithDockets location) : base ("NextCustomerSmsViewController", null)
		{
            mLocation = location;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			this.Title = "Send SMS";
            this.CustomerNameLbl.Text = this.mLocation.Location.Name;
			this.ContactNumberLbl.Text = this.mLocation.Location.Phone;
			// Blank parts are skipped, and each part after Address1 is prefixed with a newline.
			// Lines = 0 lets the label grow to as many lines as needed.
			var address = new StringBuilder();
			if (!string.IsNullOrWhiteSpace(this.mLocation.Location.Address1))
				address.Append(this.mLocation.Location.Address1);
			if (!string.IsNullOrWhiteSpace(this.mLocation.Location.Address2))
				address.Append("\n" + this.mLocation.Location.Address2);
			if (!string.IsNullOrWhiteSpace(this.mLocation.Location.Suburb))
				address.Append("\n" + this.mLocation.Location.Suburb);
			if (!string.IsNullOrWhiteSpace(this.mLocation.Location.Postcode))
				address.Append("\n" + this.mLocation.Location.Postcode);
			
			this.AddressLbl.Text = address.ToString();
			this.AddressLbl.Lines = 0;
			this.AddressLbl.SizeToFit();

			// Both the name and the ID must match the last successfully sent SMS, which is stored
			// on Sent below. Only then is this an update that needs an ETA, and the clear button
			// is hidden.
			if (this.mLocation.Location.Name == Sms.NextCustomerName && 
				this.mLocation.Location.LocationId == Sms.NextCustomerID)
			{
				this.existingSms = true;
				this.existingETAMinutes = Sms.NextCustomerETAMinutes;
				this.EtaTitleLbl.Text = "ETA (required)";
                this.ClearETABtn.Hidden = true;
			}
			else
				this.EtaTitleLbl.Text = "ETA (optional)";

			this.PreviousETAView.Hidden = true;
            this.EtaLbl.Text = "-- min";

			this.SetEtaBtn.TouchUpInside += (sender, e) => 
			{
				this.ShowETAEditor();
			};

            this.ClearETABtn.TouchUpInside += (sender, e) =>
            {
                this.mETAMinutes = null;
                this.EtaLbl.Text = "-- min";
            };
			var send = new UIBarButtonItem("Send", UIBarButtonItemStyle.Done, async (sender, e) => 
			{
				// For an update, sending stops until an ETA is picked.
				if (this.existingSms && !this.mETAMinutes.HasValue)
				{
					await Utils.ShowAlert("Missing ETA", "Need an ETA to send to the customer", 0, new[] { "OK" });
					this.ShowETAEditor();
					return;
				}
				if (!this.mETAMinutes.HasValue)
				{
                    // Button 0 ("Set ETA") reopens the picker, and button 1 continues without an
                    // ETA.
                    var result = await Utils.ShowAlert("Missing ETA", "Do you wish to send an SMS without an ETA?",0, new[]{ "Set ETA", "Send SMS" });
                    if (result == 0)
                    {
                        this.ShowETAEditor();
                        return;
                    }
				}
				var smsTask = new SmsTask();
				// When the device cannot send SMS, the tap does nothing further.
				if (smsTask.CanSendSms)
				{
					// A missing ETA goes into the template as 0. UpdateETA lets the template tell
					// a first message from an update.
					var time = mETAMinutes ?? 0;
					var options = new { Location = this.mLocation, ETA = time, UpdateETA = this.existingSms };
					var smsBody = Smart.Format(Sms.NextCustomerSmsTemplate, options);
					smsTask.SendSms(this.mLocation.Location.Phone, smsBody, (smsResult) =>
						{
							switch (smsResult)
							{
				                case MessageComposeResult.Sent:
				                    // Recording the ETA (possibly null), name and ID makes the
				                    // next visit to this location an update. A cancelled or failed
				                    // send leaves the stored values unchanged.
				                    Sms.NextCustomerETAMinutes = this.mETAMinutes;
				                    Sms.NextCustomerName = this.mLocation.Location.Name;
				                    Sms.NextCustomerID = this.mLocation.Location.LocationId;
                                    NavigationController.PopViewController(true);
				                    break;
				                case MessageComposeResult.Cancelled:
                                    Utils.ShowAlert("SMS Cancelled", "No SMS was sent to the customer.", 0, new[] { "OK" });
				                    break;
				                case MessageComposeResult.Failed:
                                    Utils.ShowAlert("SMS Failed", "No SMS was sent to the customer.", 0, new[] { "OK" });
				                    break;
							}
						});
				}
			});
			this.NavigationItem.RightBarButtonItem = send; 
		}

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
		}

        private void ShowETAEditor()
        {
            // The options are 10, 20 and so on up to 90, nine values in all. The picker starts at
            // the current ETA, or at 10 when there is none.
            var existing = this.mETAMinutes ?? 10;
            var pickerOptions = new List<string>();
            for (int i = 10; i < 100; i += 10)
            {
				pickerOptions.Add(i.ToString());
            }
            var picker = new XamSimplePickerDialog(pickerOptions);
            picker.Title = "ETA";
            picker.Message = "Please select ETA in minutes";
            picker.BlurEffectStyle = UIBlurEffectStyle.ExtraLight;
            picker.CancelButtonText = "Cancel";
            picker.ConstantUpdates = false;
            picker.SelectedItem = existing.ToString();
			picker.ButtonMode = ButtonMode.One;
			picker.OnSelectedItemChanged += (s2, e2) => 
			{
				var eta = (s2 as XamSimplePickerDialog).SelectedItem;
				// Every item is built from an integer, so the parse succeeds. The choice applies
				// at once, without waiting for the picker to close.
				this.mETAMinutes = int.Parse(eta);
				this.EtaLbl.Text = string.Format("{0} min", eta);
			};
			picker.Show ();
        }
	}
}
