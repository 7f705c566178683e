/*
 * Base view controller that connects a screen to the shared DTDevices scanner and routes its
 * events to handlers. ViewDidLoad takes the shared device and builds a dispatcher whose barcode,
 * connection, magnetic-card and RF-card events go to the handlers here. ViewDidAppear registers
 * that dispatcher and then either connects the device or applies the scan-button state, and
 * ViewWillDisappear removes the dispatcher again, so events reach the screen only while it is
 * shown. Every barcode source funnels into the virtual ProcessBarcodeScanned, which subclasses
 * override. A test barcode from settings can be replayed by shaking the device, either once or
 * every second in a background loop governed by ContinuousScanningEnabled.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using ZalraVan.Core.MT;


using Mivoza.Runtime.Logging;

using UIKit;
using Foundation;
using ObveTra.Sdk.iOS;
using MessageBar;

namespace ZalraVan.Views
{
    public class BaseScanViewController : BaseViewController
    {
        #region Fields

        /// <summary>
        /// These tone arrays are passed unchanged to the device's PlaySound through PlayLineaSound,
        /// and BarcodeTone is played when a magnetic card is read.
        /// </summary>
        protected readonly int[] BarcodeTone = { 1046, 80, 1397, 80 };
        protected readonly int[] ErrorTone = { 800, 200 };

        /// <summary>
        /// Reloaded from settings on every ViewWillAppear. A null or empty value turns off shake
        /// replay.
        /// </summary>
        protected string TestBarcodeValue;
        /// <summary>
        /// Shared between the main thread and the background loop in StartContinuousScan. Setting
        /// it to false from MotionEnded or ViewWillDisappear ends the loop at its next check,
        /// within about one second.
        /// </summary>
        protected bool ContinuousScanningEnabled;
        /// <summary>
        /// Set by the alert's third button. Once set, later shakes replay the test barcode once
        /// without asking. It lives only in this instance and is not written to settings.
        /// </summary>
        protected bool ContinuousScanningDontAskAgain;

        /// <summary>
        /// Starts as true, so ViewDidAppear and a Connected event enable the hardware scan button
        /// by default.
        /// </summary>
        private bool mScanningEnabled = true;

        protected UITextField invisibleTextField;

        #endregion

        #region Properties

        public ObveTra.Sdk.iOS.DTDevices LineaDevice { get; set; }
        public DTDeviceDelegateEvents LineaDispatcher { get; set; }

        /// <summary>
        /// Assigning a new value pushes it to the device scan button right away. Assigning the
        /// current value makes no device call.
        /// </summary>
        protected bool ScanningEnabled
        {
            get
            {
                return mScanningEnabled;
            }
            set
            {
                if (mScanningEnabled != value)
                {
                    mScanningEnabled = value;
                    SetScanButtonEnabled(value);
                }
            }
        }

        #endregion

        #region Constructors

        public BaseScanViewController(string nibName, NSBundle bundle) : base(nibName, bundle)
        {

        }

        public BaseScanViewController(NSObjectFlag t) : base(t)
        {
        }

        public BaseScanViewController (NSCoder coder) : base (coder)
		{
		}

		public BaseScanViewController ()
		{
		}

		public BaseScanViewController (IntPtr handle) : base (handle)
		{
		}
        
        #endregion

        public override void ViewWillAppear(bool animated)
		{
            Log.LogDebug (GetType ().Name + "::ViewWillAppear - Start");
            base.ViewWillAppear(animated);

            // Get the test barcode if there is one
            try
            {
                TestBarcodeValue = SettingsManager.TestBarcode;
                if (!string.IsNullOrEmpty(TestBarcodeValue))
                {
                    MessageBar.MessageBarManager.SharedInstance.ShowMessage("Test Bar code", "Using Test Barcode " + TestBarcodeValue, MessageType.Info);
                }
            }
            catch (Exception ex)
            {
                Log.LogErrorStr("Failed to determine test bar code", ex);
                TestBarcodeValue = string.Empty;
            }

            Log.LogDebug (GetType ().Name + "::ViewWillAppear - End");
		}

		public override void ViewWillDisappear(bool animated)
		{
            Log.LogDebug (GetType ().Name + "::ViewWillDisappear - Start");
            base.ViewWillDisappear(animated);

            // Stops any continuous-scan loop, so the test barcode is not sent to a screen that is
            // no longer shown.
            this.ContinuousScanningEnabled = false;

            if(this.LineaDevice != null)
            {
                // Detaching the dispatcher stops device events from reaching this controller's
                // handlers while it is hidden. ViewDidAppear adds it back.
                this.LineaDevice.RemoveDelegate(this.LineaDispatcher);
                SetScanButtonEnabled(false);
            }

            this.ResignFirstResponder();
            Log.LogDebug (GetType ().Name + "::ViewWillDisappear - End");
		}

        /// <summary>
        /// Returns true only when a device exists and the mode call reports no error. A missing
        /// device or an NSError returns false, and the error is logged as a warning.
        /// </summary>
        private bool SetScanButtonEnabled(bool enable)
        {
            if (this.LineaDevice != null)
            {
                NSError error;
                var state = enable ? ButtonStates.Enabled : ButtonStates.Disabled;
                LineaDevice.BarcodeSetScanButtonMode((int)state, out error);
                if (error != null)
                {
                    Log.LogWarn(string.Format("{0}::Error setting scan button state to {1} - {2}", GetType().Name, state, error.Description));
                    return false;
                }
                else
                    return true;
            }
            else
                return false;
        }

		public override void ViewDidLoad()
		{
			Log.LogDebug (GetType ().Name + "::ViewDidLoad - Start");
			base.ViewDidLoad ();

			// The device and dispatcher must exist before ViewDidAppear registers the dispatcher.
			// The events are wired here once, not on every appearance.
			this.LineaDevice = DTDevices.SharedDevice;
			this.LineaDispatcher = new DTDeviceDelegateEvents();
			LineaDispatcher.ConnectionState += HandleConnectionStateChanged;
			LineaDispatcher.BarcodeNSDataType += HandleBarcodeScanned;
			LineaDispatcher.MagneticCardDataTrack2Track3 += HandleMagcardRead;
            LineaDispatcher.RfCardDetected += HandleRfCardDetected;
			Log.LogDebug (GetType ().Name + "::ViewDidLoad - End");
		}

        /// <summary>
        /// Clears the field before processing, so the next input starts empty. The Task returned by
        /// ProcessBarcodeScanned is not awaited.
        /// </summary>
        private bool HandleTextFieldShouldReturn(UITextField textField)
        {
            var barcode = textField.Text;
            textField.Text = string.Empty;
            this.ProcessBarcodeScanned(barcode);
            return true;
        }

		public override void ViewDidAppear(bool animated)
		{
			Log.LogDebug (GetType ().Name + "::ViewDidAppear - Start");
			base.ViewDidAppear(animated);

            try
            {
				// Registering on each appearance pairs with the removal in ViewWillDisappear.
				this.LineaDevice.AddDelegate (LineaDispatcher);

				ConnStates state;
                state = this.LineaDevice.Connstate;

				// A Disconnected device is asked to connect. Its button state is applied later by
				// HandleConnectionStateChanged when the Connected event arrives, and a Connecting
				// device is likewise left to that event.
				if (state == ConnStates.Disconnected)
					this.LineaDevice.Connect();
				else if (state == ConnStates.Connected)
					SetScanButtonEnabled(ScanningEnabled);
            }
            catch(Exception ex)
            {
                Log.LogErrorStr("Failed to connect to scanner", ex);
            }
                

            // Being first responder is what lets MotionEnded receive shake events.
            // CanBecomeFirstResponder returns true for this reason.
            this.BecomeFirstResponder();

			Log.LogDebug (GetType ().Name + "::ViewDidAppear - End");
		}

        public async override void MotionEnded(UIEventSubtype motion, UIEvent evt)
        {
			Log.LogDebug (GetType ().Name + "::MotionEnded - Start");

			// While continuous scanning is on, a shake only turns it off. This happens even when
			// shake-to-scan is disabled in settings.
			if (this.ContinuousScanningEnabled)
            {
                this.ContinuousScanningEnabled = false;
                return;
            }

            if (Settings.IOS.Settings.LineaPro.EnableShakeToScan)
            {
                base.MotionEnded(motion, evt);

                // If the shaking motion has ended
                if (motion == UIEventSubtype.MotionShake)
                {
                    // Shake replay only works when ViewWillAppear loaded a test barcode.
                    if (!string.IsNullOrEmpty(TestBarcodeValue))
                    {
                        try
                        {
                            if (ContinuousScanningDontAskAgain)
                            {
                                await ProcessBarcodeScanned(TestBarcodeValue);
                            }
                            else
                            {
                                // The result is the index of the tapped button. 0 (Yes) starts the
                                // loop, 1 (No) replays the barcode once, and 2 also replays once
                                // and stops this alert appearing on later shakes.
                                int result = await Utils.ShowAlert("Turn On Continuous Scanning", "Select Yes to turn on continuous scanning. Shake again to turn off", new string[] { "Yes", "No", "No and Don't Ask Again" });
                                ZalraVanUIAlertView.IsAlertViewShowing = false;

                                // If "Yes" was clicked
                                if (result == 0)
                                {
                                    this.StartContinuousScan();
                                }
                                else
                                {
                                    if (result == 2)
                                    {
                                        ContinuousScanningDontAskAgain = true;
                                    }

                                    await ProcessBarcodeScanned(TestBarcodeValue);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.LogErrorStr("Error in MotionEnded", ex);
                        }
                    }
                }
            }

			Log.LogDebug (GetType ().Name + "::MotionEnded - End");
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each pass posts ProcessBarcodeScanned to the main thread
        /// without awaiting it, then sleeps one second, so the barcode goes out about once a
        /// second. The finally block clears the flag even when an exception ends the loop.
        /// </summary>
        private void StartContinuousScan()
        {
            Task.Run(() =>
            {
                try
                {
                    this.ContinuousScanningEnabled = true;
					Log.LogInfo(GetType().Name + " - Continuous Scanning started");
                    while (this.ContinuousScanningEnabled)
                    {
                        UIApplication.SharedApplication.InvokeOnMainThread(() =>
                        {
                            this.ProcessBarcodeScanned(TestBarcodeValue);
                        });
                        
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError(ex);
                }
                finally
                {
                    this.ContinuousScanningEnabled = false;
					Log.LogInfo(GetType().Name + " - Continuous Scanning ended");
                }
            });
        }

        public override bool CanBecomeFirstResponder
        {
            get
            {
                return true;
            }
        }

        protected void HandleBarcodeScanned(object sender, DTDeviceDelegateBarcodeNSDataTypeEventArgs e)
        {
            // Converts the device's barcode data to a string and hands it to ProcessBarcodeScanned
            // without awaiting it.
            this.ProcessBarcodeScanned(e.Barcode.ToString());
        }

        /// <summary>
        /// Each handled state shows a one-second banner. On Connected, the current ScanningEnabled
        /// value is pushed to the hardware button, which covers a device that ViewDidAppear found
        /// not yet connected. Any other state is ignored.
        /// </summary>
        protected void HandleConnectionStateChanged(object sender, DTDeviceDelegateConnectionStateEventArgs e)
        {
            switch (e.State)
            {
                case ConnStates.Disconnected:
                    MessageBarManager.SharedInstance.ShowMessage("Scanner Disconnected.", "The attached scanner device is disconnected.", MessageType.Info, TimeSpan.FromSeconds(1));
                    break;
                case ConnStates.Connecting:
                    MessageBarManager.SharedInstance.ShowMessage("Scanner Connecting.", "The attached scanner device is connecting.", MessageType.Info, TimeSpan.FromSeconds(1));
                    break;
                case ConnStates.Connected:
                    MessageBarManager.SharedInstance.ShowMessage("Scanner Connected.", "The attached scanner device is connected.", MessageType.Info, TimeSpan.FromSeconds(1));
                    SetScanButtonEnabled(ScanningEnabled);
                    break;
            }
        }

        protected void HandleMagcardRead(object sender, DTDeviceDelegateMagneticCardDataTrack2Track3EventArgs e)
        {
            // Joins tracks 1, 2 and 3 in that order, with null tracks treated as empty, so the
            // parser sees Track1 first.
            var result = string.Format("{0}{1}{2}", e.Track1 ?? string.Empty, e.Track2 ?? string.Empty, e.Track3 ?? string.Empty);
            // The tone plays before parsing, so it sounds whether or not the card can be read.
            PlayLineaSound(this.LineaDevice, 100, this.BarcodeTone);

            // Only a non-null result counts as a successful read. The card number itself is not
            // used further here.
            var cardNumber = ParseMagcardData(result);

            if (cardNumber == null)
            {
                MessageBarManager.SharedInstance.ShowMessage("Magcard (Error)", "Cannot read the card details. Try again!", MessageType.Error);
                return;
            }

            MessageBarManager.SharedInstance.ShowMessage("Magcard (Success)", "Card data has been read successfully", MessageType.Success);
        }

        #region Public methods

        /// <summary>
        /// Every barcode path ends here: device events, the text field, a single shake and the
        /// continuous loop. The base version throws NotImplementedException, so any subclass that
        /// can receive scans must override it.
        /// </summary>
        protected virtual Task ProcessBarcodeScanned(string barcode)
        {
			throw new NotImplementedException ("ProcessBarcodeScanned is not implemented");
        }

        /// <summary>
        /// Matches raw data that begins with "%B", then digits, then "^", and returns those digits.
        /// For example, "%B12345^X" yields "12345". Any other start, an empty string included,
        /// returns null.
        /// </summary>
        protected virtual string ParseMagcardData(string RawData)
        {
            var match = new Regex(@"^%B(\d+)\^").Match(RawData);
            if (!match.Success)
            {
                return null;
            }
            else
            {
                return match.Groups[1].Value;
            }
        }

        /// <summary>
        /// Plays only when the device is non-null and connected, and otherwise returns false. An
        /// NSErrorException from the device is logged and also returns false, while any other
        /// exception propagates to the caller.
        /// </summary>
        public static bool PlayLineaSound(DTDevices device, int volume, int[] tones)
        {
            try
            {
                if (device != null && device.Connstate == ConnStates.Connected)
                {
					return device.PlaySound(volume, tones);
                }
            }
            catch (Foundation.NSErrorException ex)
            {
                Log.LogError(ex.Error.LocalizedDescription);
            }

            return false;
        }

		/// <summary>
		/// Holds the scheduled auto-close timer while the RF reader is open, and is null when no
		/// timer runs.
		/// </summary>
		private NSTimer RfidTimer { get; set; }

        /// <summary>
        /// Only a connected device whose model string contains "r6" or "rf" (case-insensitive) is
        /// initialised. If a timer already exists it is cancelled and no new one is scheduled;
        /// otherwise StopRfid is scheduled to run after 30 seconds. An init error closes the reader
        /// immediately.
        /// </summary>
        private void StartRfid()
        {
			if (this.LineaDevice.Connstate == ConnStates.Connected)
			{
				// If the current device has an RF reader
				if (this.LineaDevice.DeviceModel.ToLower().Contains("r6") || LineaDevice.DeviceModel.ToLower().Contains("rf"))
				{

					if (RfidTimer != null)
					{
						RfidTimer.Invalidate();
						RfidTimer = null;
					}
					else
					{
						// Initialize a 30 second timer to close the rfid device
						RfidTimer = NSTimer.CreateScheduledTimer(TimeSpan.FromSeconds (30), delegate(NSTimer timer)
						{
							this.StopRfid();
						});
					}

					// Initialize the rf device
					NSError error;
					this.LineaDevice.RfInit (295, out error);

					// If something went wrong
					if (error != null)
					{
						// Close the device
						this.StopRfid ();
					}
				}
			}
        }

        /// <summary>
        /// Cancels the timer first so it cannot fire later, then closes the RF reader.
        /// </summary>
        private void StopRfid()
        {
            if (RfidTimer != null)
            {
                RfidTimer.Invalidate();
                RfidTimer = null;
            }
            this.LineaDevice.RfClose();
        }

        /// <summary>
        /// Built once. Each of the 256 entries packs the two uppercase hex characters for one byte
        /// value.
        /// </summary>
        private static readonly uint[] hexLookup32 = CreateHexLookup32();

		private static uint[] CreateHexLookup32()
		{
			var result = new uint[256];
			for (int i = 0; i < 256; i++)
			{
				string s = i.ToString("X2");
				// The first character goes in the low 16 bits and the second in the high 16 bits.
				// For example, i = 171 gives "AB", stored as 'A' + ('B' << 16).
				result [i] = s[0] + ((uint)s [1] << 16);
			}
			return result;
		}

		/// <summary>
		/// Reads two characters per byte straight from the table, so {0x0F, 0xA0} becomes "0FA0"
		/// and an empty array gives an empty string.
		/// </summary>
		private static string ByteArrayToHexString(byte[] bytes)
		{
			var lookup32 = hexLookup32;
			var result = new char[bytes.Length * 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				var val = lookup32[bytes[i]];
				result[2*i] = (char)val;
				result[2*i+1] = (char)(val>>16);
			}
			return new string(result);
		}

        private void HandleRfCardDetected(object sender, DTDeviceDelegateRfCardDetectedEventArgs e)
        {
            // The card UID is only written to the console, as uppercase hex.
            var card = ByteArrayToHexString(e.Info.Uid.ToArray());
            Console.WriteLine($"RF Card detected: {card}");
        }
        #endregion
    }
}
