/*
 * Shows the scanner charging settings as two switches and three number fields, seeded from
 * Settings.IOS.Settings.LineaPro. Switch changes are wired once in ViewDidLoad. Text edits are
 * caught by a text-changed observer that is added on each appearance and removed on each
 * disappearance, so it listens only while the view is visible. Every accepted change writes the
 * setting first and then calls Changed, which refreshes which fields are editable, logs the full
 * state and reconfigures the scanner.
 */
using System;
using CoreGraphics;
using Foundation;
using UIKit;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
	/// <summary>
	/// When the Linea scanner charges the iPhone: on/off, always or between battery levels, and the charge current.
	/// Each change is saved at once and the scanner configured with it.
	/// </summary>
	public class ScannerChargingSettingsViewController : BaseViewController
	{
		UISwitch EnableChargingSwitch { get; set; }
		UISwitch AlwaysChargingSwitch { get; set; }
		UITextField StartChargingAtTF { get; set; }
		UITextField StopChargingAtTF { get; set; }
		UITextField ChargingCurrentTF { get; set; }
		/// <summary>
		/// Token returned by AddObserver, kept so ViewWillDisappear can remove that observer.
		/// </summary>
		NSObject textChangedObserver;

		public ScannerChargingSettingsViewController ()
		{
			Title = "Scanner Charging";
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			View.BackgroundColor = UIColor.White;

			EnableChargingSwitch = AddSwitch ("Charge iPhone from Scanner", 10, Settings.IOS.Settings.LineaPro.EnableCharging);
			AlwaysChargingSwitch = AddSwitch ("Always Charge", 60, Settings.IOS.Settings.LineaPro.AlwaysCharging);
			StartChargingAtTF = AddNumberField ("Start Charging at iPhone %", 110, Settings.IOS.Settings.LineaPro.StartLineaProChargingAt);
			StopChargingAtTF = AddNumberField ("Stop Charging at iPhone %", 160, Settings.IOS.Settings.LineaPro.StopLineaProChargingAt);
			ChargingCurrentTF = AddNumberField ("Charging Current (mA)", 210, Settings.IOS.Settings.LineaPro.ChargingCurrentMilliamps);
			// Sets the starting enabled state of the level fields before any change arrives.
			EnableLevels ();

			EnableChargingSwitch.ValueChanged += (sender, e) => {
				Settings.IOS.Settings.LineaPro.EnableCharging = EnableChargingSwitch.On;
				Changed ();
			};
			AlwaysChargingSwitch.ValueChanged += (sender, e) => {
				Settings.IOS.Settings.LineaPro.AlwaysCharging = AlwaysChargingSwitch.On;
				Changed ();
			};
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			// The notification fires for any text field, so the checks below match it to one of
			// this view's fields.
			textChangedObserver = NSNotificationCenter.DefaultCenter.AddObserver (UITextField.TextFieldTextDidChangeNotification, notification => {
				int value;
				// Text that is not a whole number, or is negative, is ignored and leaves the last
				// valid setting in place.
				if (!int.TryParse (((UITextField)notification.Object).Text, out value) || value < 0)
					return;
				// Levels above 100 are ignored, but the current has no upper bound. Typing 1, 15,
				// 150 in the start field stores 1, then 15, and then drops 150, so the setting
				// stays 15 while the field shows 150.
				if (notification.Object == StartChargingAtTF && value <= 100)
					Settings.IOS.Settings.LineaPro.StartLineaProChargingAt = value;
				else if (notification.Object == StopChargingAtTF && value <= 100)
					Settings.IOS.Settings.LineaPro.StopLineaProChargingAt = value;
				else if (notification.Object == ChargingCurrentTF)
					Settings.IOS.Settings.LineaPro.ChargingCurrentMilliamps = value;
				else
					return;
				Changed ();
			});
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (textChangedObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (textChangedObserver);
		}

		// The battery levels apply only when charging is on but not always.
		void EnableLevels ()
		{
			StartChargingAtTF.Enabled = StopChargingAtTF.Enabled = EnableChargingSwitch.On && !AlwaysChargingSwitch.On;
		}

		void Changed ()
		{
			EnableLevels ();
			// Logs the text fields as shown, which can differ from the saved settings when a value
			// was rejected.
			Log.LogInfo ("ScannerChargingSettingsViewController:: Charging " + (EnableChargingSwitch.On ? "enabled" : "disabled") + ", always " + AlwaysChargingSwitch.On
				+ ", from " + StartChargingAtTF.Text + "% to " + StopChargingAtTF.Text + "%, " + ChargingCurrentTF.Text + "mA");
			AppDelegate.ConfigureScanner ();
		}

		/// <summary>
		/// Puts a label on the left and a switch 70 points in from the right edge, both at height
		/// y.
		/// </summary>
		UISwitch AddSwitch (string title, nfloat y, bool on)
		{
			View.Add (new UILabel (new CGRect (10, y, View.Frame.Width - 90, 40)) { Text = title });
			var view = new UISwitch (new CGRect (View.Frame.Width - 70, y + 5, 60, 30)) { On = on };
			View.Add (view);
			return view;
		}

		UITextField AddNumberField (string title, nfloat y, int value)
		{
			View.Add (new UILabel (new CGRect (10, y, View.Frame.Width - 110, 40)) { Text = title });
			var view = new UITextField (new CGRect (View.Frame.Width - 90, y + 5, 80, 30)) {
				Text = value.ToString (),
				KeyboardType = UIKeyboardType.NumberPad
			};
			View.Add (view);
			return view;
		}
	}
}
