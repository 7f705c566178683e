/*
 * Manages a Linea barcode and magnetic card reader and shows its connection state, last read and
 * battery level. ViewDidLoad takes the shared DTDevices instance, hooks a DTDeviceDelegateEvents
 * dispatcher to the connection, barcode and card events, and builds labels and buttons whose
 * handlers are kept in fields. ViewWillAppear registers the dispatcher and attaches those
 * handlers, and ViewWillDisappear removes them and sets the scan button mode to 0. The last
 * scanned value in ScanDataLabel feeds the test barcode button. Charging, pass-through sync and
 * shake-to-scan toggles are stored in Settings.IOS.Settings.LineaPro.
 */
using System;
using Foundation;
using MessageBar;
using UIKit;
using CoreGraphics;
using ObveTra.Sdk.iOS;
using System.Collections.Generic;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;
using au.com.pelreza.mobile.codetablemanagement;
using ZalraVan.Core.MT;
using System.Text.RegularExpressions;

namespace ZalraVan.Views
{
	[Register("ScannerController")]
	public class ScannerController : BaseViewController
	{
		UILabel ScannerBatteryStats;
		/// <summary>
		/// Handlers are stored so ViewWillDisappear can remove the same delegate instances that
		/// ViewWillAppear added; a new lambda would not unsubscribe anything.
		/// </summary>
		EventHandler ConnectButtonTouchUpInside;
		EventHandler SetAsTestBarCodeButtonTouchUpInside;
		EventHandler EnableChargingButtonTouchUpInside;
		EventHandler EnablePassThroughSyncButtonTouchUpInside;
		EventHandler EnableShakeToScanButtonTouchUpInside;
		EventHandler ResetScannerButtonTouchUpInside;

		/// <summary>
		/// Passed as the tones array, at volume 100, to PlaySound on each magnetic card read.
		/// </summary>
		readonly int[] BarcodeTone = new int[] { 1046, 80, 1397, 80 };

		DTDevices LineaDevice {get;set;}
		DTDeviceDelegateEvents LineaDispatcher { get; set; }
		UILabel ConnectionLabel { get; set; }
		UILabel ScanTypeLabel { get; set; }
		UILabel ScanDataLabel { get; set; }
		UIButton ConnectButton { get; set; }
		UIButton SetAsTestBarCodeButton { get; set; }
		UIButton EnableChargingButton { get; set; }
		UIButton EnablePassThroughSyncButton { get; set; }
		UIButton EnableShakeToScanButton { get; set; }

		/// <summary>
		/// Background colours chosen by updateConnectionState for the three connection states.
		/// </summary>
		readonly UIColor DisconnectedColor = UIColor.FromRGB(142, 27, 32);
		readonly UIColor ConnectingColor = UIColor.FromRGB(255, 206, 3);
		readonly UIColor ConnectedColor = UIColor.FromRGB(43, 174, 52);


		public ScannerController()
			: base("ScannerController", null)
		{
			Title = NSBundle.MainBundle.LocalizedString("Scanner", "Scanner");
			TabBarItem.Image = UIImage.FromBundle("barcode");
		}

		public override void DidReceiveMemoryWarning()
		{
			// Releases the view if it doesn't have a superview.
			base.DidReceiveMemoryWarning();
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			// Syncs the colours and labels with the current state first, because state events
			// raised while the dispatcher was removed were not received.
			updateConnectionState((ConnStates)LineaDevice.Connstate);
			LineaDevice.AddDelegate(LineaDispatcher);
			ConnectButton.TouchUpInside += ConnectButtonTouchUpInside;
			SetAsTestBarCodeButton.TouchUpInside += SetAsTestBarCodeButtonTouchUpInside;
			EnableChargingButton.TouchUpInside += EnableChargingButtonTouchUpInside;
			EnablePassThroughSyncButton.TouchUpInside += EnablePassThroughSyncButtonTouchUpInside;
			EnableShakeToScanButton.TouchUpInside += EnableShakeToScanButtonTouchUpInside;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);
			if (LineaDevice != null) 
			{
				LineaDevice.RemoveDelegate(LineaDispatcher);
				NSError error;
				// Mode 0 is set when leaving the screen; updateConnectionState sets mode 1 once
				// the device reports Connected.
				LineaDevice.BarcodeSetScanButtonMode(0, out error);
				if (error != null) {
					Log.LogWarn("ScannerController::Error disabling scan button - " + error.Description);
				}
			}
			if (ConnectButton != null)
				ConnectButton.TouchUpInside -= ConnectButtonTouchUpInside;
			if (SetAsTestBarCodeButton != null)
				SetAsTestBarCodeButton.TouchUpInside -= SetAsTestBarCodeButtonTouchUpInside;
			if (EnableChargingButton != null)
				EnableChargingButton.TouchUpInside -= EnableChargingButtonTouchUpInside;
			if (EnablePassThroughSyncButton != null)
				EnablePassThroughSyncButton.TouchUpInside -= EnablePassThroughSyncButtonTouchUpInside;
			if (EnableShakeToScanButton != null)
				EnableShakeToScanButton.TouchUpInside -= EnableShakeToScanButtonTouchUpInside;
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
                EdgesForExtendedLayout = UIRectEdge.None;
			
			// The shared instance is used, so delegate registration must be undone on disappear to
			// stop this screen receiving events while hidden.
			LineaDevice = DTDevices.SharedDevice;
			LineaDispatcher = new DTDeviceDelegateEvents ();
			LineaDispatcher.ConnectionState += HandleConnectionStateChanged;
			LineaDispatcher.BarcodeNSDataType += HandleBarcodeScanned;
			LineaDispatcher.MagneticCardDataTrack2Track3 += HandleMagcardRead;
            
			View.BackgroundColor = DisconnectedColor;
			// Controls are stacked at fixed y offsets (10, 70, 130, 180, 220, 260, 300, 340), each
			// spanning the view width minus 10 points on either side.
			ConnectionLabel = new UILabel(new CGRect(10, 10, View.Frame.Width - 20, 40));
            ConnectionLabel.BackgroundColor = UIColor.Clear;
			ConnectionLabel.TextAlignment = UITextAlignment.Center;
			ConnectionLabel.AdjustsFontSizeToFitWidth = true;
			ConnectionLabel.Font = UIFont.BoldSystemFontOfSize(26);
			ConnectionLabel.Text = "Linea disconnected";
            ConnectionLabel.TextColor = UIColor.FromRGB(245, 245, 245);
			View.Add(ConnectionLabel);
            
			ScanTypeLabel = new UILabel(new CGRect(10, 70, View.Frame.Width - 20, 40));
            ScanTypeLabel.BackgroundColor = UIColor.Clear;
			ScanTypeLabel.TextAlignment = UITextAlignment.Center;
			ScanTypeLabel.AdjustsFontSizeToFitWidth = true;
			ScanTypeLabel.Font = UIFont.BoldSystemFontOfSize(26);
			ScanTypeLabel.Text = "";
            ScanTypeLabel.TextColor = UIColor.FromRGB(245, 245, 245);
			View.Add(ScanTypeLabel);

			ScanDataLabel = new UILabel(new CGRect(10, 130, View.Frame.Width - 20, 40));
            ScanDataLabel.BackgroundColor = UIColor.Clear;
			ScanDataLabel.TextAlignment = UITextAlignment.Center;
			ScanDataLabel.AdjustsFontSizeToFitWidth = true;
			ScanDataLabel.Font = UIFont.BoldSystemFontOfSize(20);
			ScanDataLabel.Text = "";
            ScanDataLabel.TextColor = UIColor.FromRGB(245, 245, 245);
			View.Add(ScanDataLabel);

			ConnectButton = new UIKit.UIButton(UIButtonType.RoundedRect);
			ConnectButton.SetTitle("Connect", UIControlState.Normal);
			ConnectButton.Frame = new CGRect (10, 180, View.Frame.Width-20, 40);
			// Connected and Connecting both disconnect, and Disconnected connects; other states do
			// nothing. Labels and colours change only when the ConnectionState event arrives, not
			// here.
			ConnectButtonTouchUpInside = delegate 
			{
				try {
					switch (LineaDevice.Connstate)
					{
						case (int)ConnStates.Connected:
							LineaDevice.Disconnect();
							break;
						case (int)ConnStates.Connecting:
							LineaDevice.Disconnect();
							break;
						case (int)ConnStates.Disconnected:
							LineaDevice.Connect();
							break;
					}
				} catch (Exception ex) {
					Log.LogErrorStr ("Failed to connect to scanning device", ex);
				}
			};
            ConnectButton.BackgroundColor = UIColor.Clear;
            ConnectButton.SetTitleColor(UIColor.FromRGB(245, 245, 245), UIControlState.Normal);
			View.Add (ConnectButton);
			
			SetAsTestBarCodeButton = new UIKit.UIButton(UIButtonType.RoundedRect);
			SetAsTestBarCodeButton.SetTitle("Set Test Barcode", UIControlState.Normal);
			SetAsTestBarCodeButton.Frame = new CGRect (10, 220, View.Frame.Width-20, 40);
			SetAsTestBarCodeButtonTouchUpInside = delegate 
			{
				try {
					// Captured when the button is tapped, so the value saved is whatever
					// ScanDataLabel showed then.
					string testBarCode = ScanDataLabel.Text;
					UIAlertView alert = new UIAlertView {
						Title = "Setup Test Barcode",
						Message = "Do you want to use the last scanned barcode as the test barcode or clear it?",
					};

					// Add Buttons
					alert.AddButton("Yes");
					// Buttons are indexed in the order added: Yes is 0, Clear is 1, Cancel is 2.
					alert.AddButton("Clear");
					alert.AddButton("Cancel");
					
					// Set Cancel Button
					alert.CancelButtonIndex = 1;

					alert.Clicked += (sender, e) => {
						// The Cancel button was clicked
						if( e.ButtonIndex == 2 )
							return;
						// When the code already exists, Yes stores the captured barcode and Clear
						// stores null. When it does not exist, only Yes creates it; Clear then
						// does nothing.
						Code theTestBarcode = CodeTableManager.GetCodeByName(CodeTableManager.TEST_BARCODE_CODE_NAME);
						if (theTestBarcode != null) {
							// Get the updated barcode
							if (e.ButtonIndex == 1)
								testBarCode = null;
							try {
								theTestBarcode.Value = testBarCode;
								CodeTableManager.Update (theTestBarcode);
							} catch (Exception ex) {
								MessageBarManager.SharedInstance.ShowMessage ("CodeTableManager Error", 
									"Failed to update test bar code scan to database", 
									MessageType.Error);
								Log.LogErrorStr ("Failed to update test bar code scan to database", ex);
							}
						} else {
							if (e.ButtonIndex == 0) {
								try{
									CodeTables deviceConfig = CodeTableManager.GetCodeTable(CodeTableManager.DEVICE_CONFIG_TABLE_NAME);
									theTestBarcode = new Code();
									theTestBarcode.Name = CodeTableManager.TEST_BARCODE_CODE_NAME;
									theTestBarcode.Value = testBarCode;
									theTestBarcode.Guid = Guid.NewGuid().ToString().ToUpper();
									// The list is read, extended and assigned back before the
									// whole device config table is saved through Update.
									List<Code> codes = deviceConfig.Codes;
									codes.Add(theTestBarcode);
									deviceConfig.Codes = codes;
									CodeTableManager.Update(deviceConfig);
								} catch (Exception ex) {
									MessageBarManager.SharedInstance.ShowMessage (
										"CodeTableManager Error", 
										"Failed to add test bar code scan to database", 
										MessageType.Error);
									Log.LogErrorStr ("Failed to add test bar code scan to database", ex);
								}
							}
						}						
					};

					alert.Show ();

				} catch (Exception ex) {
					// Only covers building and showing the alert; failures inside the Clicked
					// handler are caught and reported there.
					Log.LogErrorStr ("Failed to connect to scanning device", ex);
				}
			};
            SetAsTestBarCodeButton.BackgroundColor  = UIColor.Clear;
            SetAsTestBarCodeButton.SetTitleColor(UIColor.FromRGB(245, 245, 245), UIControlState.Normal);
			View.Add (SetAsTestBarCodeButton);

			EnableChargingButton = new UIKit.UIButton(UIButtonType.RoundedRect);
			EnableChargingButton.Frame = new CGRect (10, 260, View.Frame.Width-20, 40);
			EnableChargingButton.SetTitle(
				Settings.IOS.Settings.LineaPro.EnableCharging ? "Disable Charging" : "Enable Charging", 
				UIControlState.Normal);
			EnableChargingButtonTouchUpInside = delegate {
				try {
					// Get Battery info
					NSError be = null;
					// Battery info is only logged here; the error output is not checked, and a
					// null result skips the log line.
					DTBatteryInfo info = LineaDevice.GetBatteryInfo(out be);
					if (info != null)
						Log.LogInfo("Scanner battery status - Capacity=" + info.Capacity + ", Voltage=" + info.Voltage + (info.Charging ? ", Charging" : ", Not Charging"));
					
					// When disabling, the setting is cleared before SetCharging runs, so it stays
					// false even if the device call returns false; only the success message
					// depends on that result.
					if (Settings.IOS.Settings.LineaPro.EnableCharging) {
						Settings.IOS.Settings.LineaPro.EnableCharging = false;
						NSError error = null;
						if (LineaDevice.SetCharging(false, out error))
						{
							Log.LogInfo("Disable charging successful from the linea scanner.");
							MessageBarManager.SharedInstance.ShowMessage ("Set Charging", 
								"Disable charging successful", 
								MessageType.Success, TimeSpan.FromSeconds(5));
						}
					} else {
						// Enabling sets the flag, reapplies the scanner configuration and opens
						// the charging settings screen on the settings navigation stack instead of
						// calling the device directly.
						Settings.IOS.Settings.LineaPro.EnableCharging = true;
						AppDelegate.ConfigureScanner();
						AppDelegate.SettingsNavigationController.PushViewController(new ScannerChargingSettingsViewController(), true);
					}
					// Update the dialog
					EnableChargingButton.SetTitle(
						Settings.IOS.Settings.LineaPro.EnableCharging ? "Disable Charging" : "Enable Charging", 
						UIControlState.Normal);
				} catch (Exception ex) {
					Log.LogErrorStr ("Failed to connect to scanning device", ex);
				}
			};
            EnableChargingButton.BackgroundColor = UIColor.Clear;
            EnableChargingButton.SetTitleColor(UIColor.FromRGB(245, 245, 245), UIControlState.Normal);
			View.Add (EnableChargingButton);

			EnablePassThroughSyncButton = new UIKit.UIButton(UIButtonType.RoundedRect);
			EnablePassThroughSyncButton.Frame = new CGRect (10, 300, View.Frame.Width-20, 40);
			EnablePassThroughSyncButton.SetTitle(
				Settings.IOS.Settings.LineaPro.EnablePassThroughSync ? "Disable Pass Through Sync" : "Enable Pass Through Sync", 
				UIControlState.Normal);
			EnablePassThroughSyncButton.BackgroundColor = UIColor.Clear;
            EnablePassThroughSyncButton.SetTitleColor(UIColor.FromRGB(245, 245, 245), UIControlState.Normal);
			EnablePassThroughSyncButtonTouchUpInside = delegate {
				try {
					// Pass-through sync is sent to the device, so it is refused with an error
					// message unless the device is connected.
					if (LineaDevice.Connstate != (int)ConnStates.Connected) {
						// Display an error
						MessageBarManager.SharedInstance.ShowMessage ("Set Pass Through Sync", 
							"Please connect before setting the Pass Through Sync", 
							MessageType.Error, TimeSpan.FromSeconds(5));
						return;
					}
					NSError ptse = null;
					// Computed before the toggle, so it names the action being taken: a current
					// value of true gives "Disable".
					string status = Settings.IOS.Settings.LineaPro.EnablePassThroughSync ? "Disable" : "Enable";
					if (LineaDevice.SetPassThroughSync(
						!Settings.IOS.Settings.LineaPro.EnablePassThroughSync, 
						out ptse)){
						Log.LogInfo(status + " pass through sync successful for the linea scanner.");
						MessageBarManager.SharedInstance.ShowMessage ("Set Pass Through Sync", 
							status  + " pass through sync successful", 
							MessageType.Success, TimeSpan.FromSeconds(5));
					}
					// The stored setting flips whether or not SetPassThroughSync returned true,
					// and the button title follows the stored setting.
					Settings.IOS.Settings.LineaPro.EnablePassThroughSync = 
						!Settings.IOS.Settings.LineaPro.EnablePassThroughSync;
					// Update the dialog
					EnablePassThroughSyncButton.SetTitle(
						Settings.IOS.Settings.LineaPro.EnablePassThroughSync ? "Disable Pass Through Sync" : "Enable Pass Through Sync", 
						UIControlState.Normal);
				} catch (Exception ex) {
					Log.LogErrorStr ("Failed to set pass through sync for the scanning device", ex);
				}
			};
			View.Add (EnablePassThroughSyncButton);

			EnableShakeToScanButton = new UIKit.UIButton(UIButtonType.RoundedRect);
			EnableShakeToScanButton.Frame = new CGRect (10, 340, View.Frame.Width-20, 40);
			EnableShakeToScanButton.SetTitle(
				Settings.IOS.Settings.LineaPro.EnableShakeToScan ? "Disable Shake to Scan" : "Enable Shake to Scan", 
				UIControlState.Normal);
            EnableShakeToScanButton.BackgroundColor = UIColor.Clear;
            EnableShakeToScanButton.SetTitleColor(UIColor.FromRGB(245, 245, 245), UIControlState.Normal);
			EnableShakeToScanButtonTouchUpInside = delegate {
				try {
					// Enabling with no test barcode sets the placeholder value; disabling clears
					// the test barcode only when it still equals that placeholder, so any other
					// value is kept. ConfigureScanner then applies the new setting.
					bool enableShakeToScan = !Settings.IOS.Settings.LineaPro.EnableShakeToScan;
					string testBarcode = SettingsManager.TestBarcode;
					if (enableShakeToScan) {
						if (string.IsNullOrEmpty(testBarcode))
							SettingsManager.TestBarcode = "1234567890";	// For debugging
					} else if ("1234567890" == testBarcode)
						SettingsManager.TestBarcode = null;	// For debugging
					Settings.IOS.Settings.LineaPro.EnableShakeToScan = enableShakeToScan;
					AppDelegate.ConfigureScanner();
					EnableShakeToScanButton.SetTitle(
						enableShakeToScan ? "Disable Shake to Scan" : "Enable Shake to Scan", 
						UIControlState.Normal);
				} catch (Exception ex) {
					Log.LogErrorStr ("Failed to set shake to scan", ex);
				}
			};
			View.Add (EnableShakeToScanButton);

			// Placed 45 points above the bottom of the view; when GetBatteryInfo returns null, the
			// label shows question marks and "Not Connected".
			ScannerBatteryStats = new UILabel(new CGRect(0, View.Frame.Bottom - 45, View.Frame.Width-20, 40));
			ScannerBatteryStats.BackgroundColor = UIColor.Clear;
            ScannerBatteryStats.TextColor = UIColor.FromRGB(245, 245, 245);
			ScannerBatteryStats.TextAlignment = UITextAlignment.Center;
			// Get the battery stats
			NSError err = null;
			DTBatteryInfo info2 = LineaDevice.GetBatteryInfo (out err);
			if (info2 != null)
				ScannerBatteryStats.Text = String.Format("Capacity:{0},V:{1},{2}", info2.Capacity, info2.Voltage, info2.Charging ? "Charging" : "Not Charging");
			else
				ScannerBatteryStats.Text = "Capacity:?,V:?, Not Connected";
			View.Add (ScannerBatteryStats);			
		}

		void HandleBarcodeScanned(object sender, DTDeviceDelegateBarcodeNSDataTypeEventArgs e)
		{
			// One leading "00" is removed, so "00123" becomes "123"; "0000123" becomes "00123",
			// and a barcode that is exactly "00" becomes empty.
			var barcode = e.Barcode.ToString();
			
			// Strip the first two chars, we have seen the scanner returning 00 in front of the barcode
			if(barcode.StartsWith("00"))
				barcode = barcode.Remove (0, 2);

			MessageBarManager.SharedInstance.ShowMessage ("Last Item scanned", 
				string.Format("Barcode scanned: {0} ({1})", barcode, e.Type), 
				MessageType.Info, TimeSpan.FromSeconds(1));
			Console.WriteLine(string.Format("Barcode scanned: {0} ({1})", barcode, e.Type));
			ScanTypeLabel.Text = string.Format("Barcode ({0})", e.Type);
			// This label is what the test barcode button later saves.
			ScanDataLabel.Text = barcode;
		}

		protected void HandleConnectionStateChanged(object sender, DTDeviceDelegateConnectionStateEventArgs e)
		{
			updateConnectionState(e.State);
		}

		/// <summary>
		/// Only the Connected case turns the scan button mode on and refreshes the battery label;
		/// on Disconnected the battery label keeps its last text.
		/// </summary>
		private void updateConnectionState(ConnStates state)
		{
			switch (state) {
				case ConnStates.Disconnected:
					Console.WriteLine("LineaPro disconnected.");
					View.BackgroundColor = DisconnectedColor;
					ConnectionLabel.Text = "Linea disconnected";
					ConnectButton.SetTitle("Connect", UIControlState.Normal);
					break;
				case ConnStates.Connecting:
					Console.WriteLine("LineaPro connecting...");
					View.BackgroundColor = ConnectingColor;
					ConnectionLabel.Text = "Linea connecting";
					ConnectButton.SetTitle("Stop Connecting", UIControlState.Normal);
					break;
				case ConnStates.Connected:
					Console.WriteLine("LineaPro connected.");
					View.BackgroundColor = ConnectedColor;
					ConnectionLabel.Text = "Linea connected!";
					ConnectButton.SetTitle("Disconnect", UIControlState.Normal);
					NSError error;
					LineaDevice.BarcodeSetScanButtonMode (1, out error);
					if (error != null) {
						Log.LogError("ScannerController::Error enabling scan button - " + error.Description);
					}
					// Get the battery stats
					NSError err = null;
					DTBatteryInfo info = LineaDevice.GetBatteryInfo (out err);
					if (info != null)
						ScannerBatteryStats.Text = String.Format("Capacity:{0},V:{1},{2}", info.Capacity, info.Voltage, info.Charging ? "Charging" : "Not Charging");
					break;
			}
		}

		void HandleMagcardRead(object sender, DTDeviceDelegateMagneticCardDataTrack2Track3EventArgs e)
		{
			// Null tracks are treated as empty, so the regex sees the tracks joined in order 1, 2,
			// 3.
			var cardData = string.Format("{0}{1}{2}", e.Track1 ?? string.Empty, e.Track2 ?? string.Empty, e.Track3 ?? string.Empty);
			Console.WriteLine("Magcard swiped.");
			// The beep plays before parsing, so it sounds even when the data cannot be parsed.
			PlaySound(LineaDevice, 100, BarcodeTone);
			
			var parsedData = ParseMagcardData(cardData);
			if (parsedData == null)
			{
				ScanTypeLabel.Text = "Magcard (Error)";
				ScanDataLabel.Text = "Could not parse!";
			}
			else
			{
				ScanTypeLabel.Text = "Magcard";
				ScanDataLabel.Text = parsedData;			
			}
		}

		string ParseMagcardData(string RawData)
		{
			// Accepts only data starting with "%B" and returns the digits before the first "^":
			// "%B12345^ABC" gives "12345", while "%12345^" or "%B^" gives null.
			Regex regex = new Regex(@"^%B(\d+)\^");
			var match = regex.Match(RawData);
			if (!match.Success)
				return null;

			return match.Groups[1].Value;
		}

		//-- the native api DIDN'T provide any way to determine an error, but if we simply PlaySound prior to us scanning a barcode, it will return false stating
		//-- an error occured, although in fact it works...therefore, we need to avoid this obviously
		//-- The error message is an indication that the device couldn't play a sound because the data hadn't been sent to the reader yet so it has failed to play the sound
		public static bool PlaySound(DTDevices device, int volume, int[] tones)
		{
			try{
				if (device != null && device.Connstate == (int)ConnStates.Connected){
					return device.PlaySound(volume, tones);
				}
			}catch (NSErrorException ex){
                Log.LogError(ex.Error.LocalizedDescription);
			}
			
			return false;
		}

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
