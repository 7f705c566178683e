/*
 * Turns the device delegate's callbacks into .NET events. DTDeviceDelegateEvents overrides each
 * callback of DTDeviceDelegate, copies the callback's parameters into a matching event-args
 * object, and raises the matching C# event if a handler is attached. Handlers run synchronously,
 * on the thread that invoked the override, before the override returns. The class keeps no state
 * beyond its event handler lists. Three callbacks hand a value back to their caller: handlers
 * answer by setting Return on the args object they receive, and the override reads it back after
 * all handlers have run.
 */
using System;
using Foundation;
using ObjCRuntime;
using UIKit;
using CoreBluetooth;
namespace ObveTra.Sdk.iOS
{
	/// <summary>
	/// Subscribe to the events here instead of subclassing DTDeviceDelegate. Each override follows
	/// the same steps: build the args, skip raising when no handler is attached, then raise.
	/// Overloaded callbacks such as OnBarcodeData or OnMagneticCardData each raise their own event,
	/// so a handler sees only the overload it is attached to.
	/// </summary>
	public class DTDeviceDelegateEvents : DTDeviceDelegate
	{
		public event EventHandler<DTDeviceDelegateConnectionStateEventArgs> ConnectionState;
		/// <summary>
		/// Builds the args before the null check, so an args object is created even when nobody
		/// listens. The state value is passed through unchanged.
		/// </summary>
		public override void OnConnectionState (ConnStates state)
		{
			var args = new DTDeviceDelegateConnectionStateEventArgs() { State = state };

			// A field-like event is null while no handler is attached, so this check is what keeps
			// a callback with no subscriber from throwing a NullReferenceException.
			if (ConnectionState != null) {
				ConnectionState (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateDeviceButtonPressedEventArgs> DeviceButtonPressed;
		/// <summary>
		/// Which is passed through as the raw integer from the callback and is not checked or
		/// mapped here.
		/// </summary>
		public override void OnDeviceButtonPressed (int which)
		{
			var args = new DTDeviceDelegateDeviceButtonPressedEventArgs() { Which = which };

			if (DeviceButtonPressed != null) {
				DeviceButtonPressed (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateDeviceButtonReleasedEventArgs> DeviceButtonReleased;
		/// <summary>
		/// Mirrors OnDeviceButtonPressed. Handlers for the pressed and released events are kept
		/// separately, so a press with no released handler raises nothing on release.
		/// </summary>
		public override void OnDeviceButtonReleased (int which)
		{
			var args = new DTDeviceDelegateDeviceButtonReleasedEventArgs() { Which = which };

			if (DeviceButtonReleased != null) {
				DeviceButtonReleased (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBarcodeDataTypeEventArgs> BarcodeDataType;
		/// <summary>
		/// This integer-type overload raises only BarcodeDataType. Data arriving through the string
		/// isotype overload goes to BarcodeDataIsotype, so a handler that should see every barcode
		/// must attach to both.
		/// </summary>
		public override void OnBarcodeData (string barcode, int type)
		{
			var args = new DTDeviceDelegateBarcodeDataTypeEventArgs() { Barcode = barcode, Type = type };

			if (BarcodeDataType != null) {
				BarcodeDataType (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBarcodeDataIsotypeEventArgs> BarcodeDataIsotype;
		/// <summary>
		/// Same barcode string as the overload above, but the type arrives as a string and is
		/// routed to its own event.
		/// </summary>
		public override void OnBarcodeData (string barcode, string isotype)
		{
			var args = new DTDeviceDelegateBarcodeDataIsotypeEventArgs() { Barcode = barcode, Isotype = isotype };

			if (BarcodeDataIsotype != null) {
				BarcodeDataIsotype (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBarcodeNSDataTypeEventArgs> BarcodeNSDataType;
		/// <summary>
		/// The NSData is placed on the args without conversion. A handler that needs it after the
		/// event returns must keep its own reference.
		/// </summary>
		public override void OnBarcodeNSData (NSData barcode, int type)
		{
			var args = new DTDeviceDelegateBarcodeNSDataTypeEventArgs() { Barcode = barcode, Type = type };

			if (BarcodeNSDataType != null) {
				BarcodeNSDataType (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBarcodeNSDataIsotypeEventArgs> BarcodeNSDataIsotype;
		public override void OnBarcodeNSData (NSData barcode, string isotype)
		{
			var args = new DTDeviceDelegateBarcodeNSDataIsotypeEventArgs() { Barcode = barcode, Isotype = isotype };

			if (BarcodeNSDataIsotype != null) {
				BarcodeNSDataIsotype (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardDataTrack2Track3EventArgs> MagneticCardDataTrack2Track3;
		/// <summary>
		/// Despite the event name, all three tracks, including track1, are copied onto the args.
		/// </summary>
		public override void OnMagneticCardData (string track1, string track2, string track3)
		{
			var args = new DTDeviceDelegateMagneticCardDataTrack2Track3EventArgs() { Track1 = track1, Track2 = track2, Track3 = track3 };

			if (MagneticCardDataTrack2Track3 != null) {
				MagneticCardDataTrack2Track3 (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardDataTrack2Track3SourceEventArgs> MagneticCardDataTrack2Track3Source;
		/// <summary>
		/// Adds the source integer to the three tracks and raises a separate event from the
		/// overload without source.
		/// </summary>
		public override void OnMagneticCardData (string track1, string track2, string track3, int source)
		{
			var args = new DTDeviceDelegateMagneticCardDataTrack2Track3SourceEventArgs() { Track1 = track1, Track2 = track2, Track3 = track3, Source = source };

			if (MagneticCardDataTrack2Track3Source != null) {
				MagneticCardDataTrack2Track3Source (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardEncryptedDataTracksDataEventArgs> MagneticCardEncryptedDataTracksData;
		/// <summary>
		/// The encrypted payload and the encryption and tracks integers are forwarded untouched.
		/// Nothing is decrypted or parsed here.
		/// </summary>
		public override void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data)
		{
			var args = new DTDeviceDelegateMagneticCardEncryptedDataTracksDataEventArgs() { Encryption = encryption, Tracks = tracks, Data = data };

			if (MagneticCardEncryptedDataTracksData != null) {
				MagneticCardEncryptedDataTracksData (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3EventArgs> MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3;
		/// <summary>
		/// Carries the encrypted block together with masked track 1, masked track 2 and plain track
		/// 3, all copied as given.
		/// </summary>
		public override void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data, string track1masked, string track2masked, string track3)
		{
			var args = new DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3EventArgs() { Encryption = encryption, Tracks = tracks, Data = data, Track1masked = track1masked, Track2masked = track2masked, Track3 = track3 };

			if (MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3 != null) {
				MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3 (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3SourceEventArgs> MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3Source;
		public override void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data, string track1masked, string track2masked, string track3, int source)
		{
			// This is the largest args object in the class: seven fields, set in one initializer.
			var args = new DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3SourceEventArgs() { Encryption = encryption, Tracks = tracks, Data = data, Track1masked = track1masked, Track2masked = track2masked, Track3 = track3, Source = source };

			if (MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3Source != null) {
				MagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3Source (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardRawDataEventArgs> MagneticCardRawData;
		/// <summary>
		/// Raw track bytes arrive as a single NSData under the name Tracks and are not split up
		/// here.
		/// </summary>
		public override void OnMagneticCardRawData (NSData tracks)
		{
			var args = new DTDeviceDelegateMagneticCardRawDataEventArgs() { Tracks = tracks };

			if (MagneticCardRawData != null) {
				MagneticCardRawData (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardEncryptedRawDataEventArgs> MagneticCardEncryptedRawData;
		public override void OnMagneticCardEncryptedRawData (int encryption, NSData data)
		{
			var args = new DTDeviceDelegateMagneticCardEncryptedRawDataEventArgs() { Encryption = encryption, Data = data };

			if (MagneticCardEncryptedRawData != null) {
				MagneticCardEncryptedRawData (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardReadFailedEventArgs> MagneticCardReadFailed;
		/// <summary>
		/// Of the two failure overloads, this one carries only the source. The reason-bearing
		/// overload below raises MagneticCardReadFailedReason instead.
		/// </summary>
		public override void OnMagneticCardReadFailed (int source)
		{
			var args = new DTDeviceDelegateMagneticCardReadFailedEventArgs() { Source = source };

			if (MagneticCardReadFailed != null) {
				MagneticCardReadFailed (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateMagneticCardReadFailedReasonEventArgs> MagneticCardReadFailedReason;
		/// <summary>
		/// Source and reason are forwarded as plain integers for handlers to interpret.
		/// </summary>
		public override void OnMagneticCardReadFailed (int source, int reason)
		{
			var args = new DTDeviceDelegateMagneticCardReadFailedReasonEventArgs() { Source = source, Reason = reason };

			if (MagneticCardReadFailedReason != null) {
				MagneticCardReadFailedReason (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateFirmwareUpdateProgressEventArgs> FirmwareUpdateProgress;
		/// <summary>
		/// Phase and percent are forwarded without range checks, so handlers receive whatever
		/// values the callback supplies.
		/// </summary>
		public override void OnFirmwareUpdateProgress (int phase, int percent)
		{
			var args = new DTDeviceDelegateFirmwareUpdateProgressEventArgs() { Phase = phase, Percent = percent };

			if (FirmwareUpdateProgress != null) {
				FirmwareUpdateProgress (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothDiscoverCompleteEventArgs> BluetoothDiscoverComplete;
		/// <summary>
		/// Reports only the success flag. Devices found during discovery arrive separately through
		/// BluetoothDeviceDiscovered.
		/// </summary>
		public override void OnBluetoothDiscoverComplete (bool success)
		{
			var args = new DTDeviceDelegateBluetoothDiscoverCompleteEventArgs() { Success = success };

			if (BluetoothDiscoverComplete != null) {
				BluetoothDiscoverComplete (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothDeviceDiscoveredEventArgs> BluetoothDeviceDiscovered;
		public override void OnBluetoothDeviceDiscovered (string address, string name)
		{
			var args = new DTDeviceDelegateBluetoothDeviceDiscoveredEventArgs() { Address = address, Name = name };

			if (BluetoothDeviceDiscovered != null) {
				BluetoothDeviceDiscovered (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothDeviceConnectedEventArgs> BluetoothDeviceConnected;
		public override void OnBluetoothDeviceConnected (string address)
		{
			var args = new DTDeviceDelegateBluetoothDeviceConnectedEventArgs() { Address = address };

			if (BluetoothDeviceConnected != null) {
				BluetoothDeviceConnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothDeviceDisconnectedEventArgs> BluetoothDeviceDisconnected;
		public override void OnBluetoothDeviceDisconnected (string address)
		{
			var args = new DTDeviceDelegateBluetoothDeviceDisconnectedEventArgs() { Address = address };

			if (BluetoothDeviceDisconnected != null) {
				BluetoothDeviceDisconnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothDeviceRequestedConnectionEventArgs> BluetoothDeviceRequestedConnection;
		/// <summary>
		/// Lets handlers decide whether to accept the connection. The answer travels back through
		/// args.Return, not through the event's return type, because EventHandler returns void.
		/// </summary>
		public override bool OnBluetoothDeviceRequestedConnection (string address, string name)
		{
			var args = new DTDeviceDelegateBluetoothDeviceRequestedConnectionEventArgs() { Address = address, Name = name };

			// All attached handlers receive the same args instance, in the order they were
			// attached. Each one can read and overwrite Return.
			if (BluetoothDeviceRequestedConnection != null) {
				BluetoothDeviceRequestedConnection (this, args);
			}

			// The last writer wins. For example, if handler A sets Return to true and handler B
			// then sets it to false, the caller gets false. With no handler, the value is whatever
			// Return held when the args object was built.
			return args.Return;
		}


		public event EventHandler<DTDeviceDelegateBluetoothDevicePINCodeRequiredEventArgs> BluetoothDevicePINCodeRequired;
		/// <summary>
		/// The PIN string is supplied by a handler through args.Return and passed straight back to
		/// the caller.
		/// </summary>
		public override string OnBluetoothDevicePINCodeRequired (string address, string name)
		{
			var args = new DTDeviceDelegateBluetoothDevicePINCodeRequiredEventArgs() { Address = address, Name = name };

			if (BluetoothDevicePINCodeRequired != null) {
				BluetoothDevicePINCodeRequired (this, args);
			}

			// Every handler sees and may replace the PIN set by earlier handlers. With no handler
			// attached, the string returned is the args' initial Return value.
			return args.Return;
		}


		public event EventHandler<DTDeviceDelegateMagneticJISCardDataEventArgs> MagneticJISCardData;
		/// <summary>
		/// JIS card data is forwarded as a single string, with no track split.
		/// </summary>
		public override void OnMagneticJISCardData (string data)
		{
			var args = new DTDeviceDelegateMagneticJISCardDataEventArgs() { Data = data };

			if (MagneticJISCardData != null) {
				MagneticJISCardData (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateRfCardDetectedEventArgs> RfCardDetected;
		/// <summary>
		/// Passes the card index along with the DTRFCardInfo object, so handlers can pair this
		/// event with RfCardRemoved by index.
		/// </summary>
		public override void OnRfCardDetected (int cardIndex, DTRFCardInfo info)
		{
			var args = new DTDeviceDelegateRfCardDetectedEventArgs() { CardIndex = cardIndex, Info = info };

			if (RfCardDetected != null) {
				RfCardDetected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateRfCardRemovedEventArgs> RfCardRemoved;
		/// <summary>
		/// Only the index is supplied on removal. Any details from detection must be kept by the
		/// handler itself.
		/// </summary>
		public override void OnRfCardRemoved (int cardIndex)
		{
			var args = new DTDeviceDelegateRfCardRemovedEventArgs() { CardIndex = cardIndex };

			if (RfCardRemoved != null) {
				RfCardRemoved (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateDeviceFeatureSupportedEventArgs> DeviceFeatureSupported;
		/// <summary>
		/// Each call reports one feature and value pair. Several features mean several separate
		/// event raises.
		/// </summary>
		public override void OnDeviceFeatureSupported (int feature, int value)
		{
			var args = new DTDeviceDelegateDeviceFeatureSupportedEventArgs() { Feature = feature, Value = value };

			if (DeviceFeatureSupported != null) {
				DeviceFeatureSupported (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateSmartCardInsertedEventArgs> SmartCardInserted;
		/// <summary>
		/// The slot enum value is passed through as is. Insertion and removal are separate events
		/// keyed by the same slot.
		/// </summary>
		public override void OnSmartCardInserted (ScSlots slot)
		{
			var args = new DTDeviceDelegateSmartCardInsertedEventArgs() { Slot = slot };

			if (SmartCardInserted != null) {
				SmartCardInserted (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateSmartCardRemovedEventArgs> SmartCardRemoved;
		public override void OnSmartCardRemoved (ScSlots slot)
		{
			var args = new DTDeviceDelegateSmartCardRemovedEventArgs() { Slot = slot };

			if (SmartCardRemoved != null) {
				SmartCardRemoved (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegatePINEntryCompleteWithErrorEventArgs> PINEntryCompleteWithError;
		/// <summary>
		/// The NSError from PIN entry is handed to handlers unchanged. This class does no
		/// interpretation or logging.
		/// </summary>
		public override void OnPINEntryCompleteWithError (NSError error)
		{
			var args = new DTDeviceDelegatePINEntryCompleteWithErrorEventArgs() { Error = error };

			if (PINEntryCompleteWithError != null) {
				PINEntryCompleteWithError (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegatePaperStatusEventArgs> PaperStatus;
		/// <summary>
		/// Raised on each status callback, with present forwarded as received.
		/// </summary>
		public override void OnPaperStatus (bool present)
		{
			var args = new DTDeviceDelegatePaperStatusEventArgs() { Present = present };

			if (PaperStatus != null) {
				PaperStatus (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateSdkDebugEventArgs> SdkDebug;
		/// <summary>
		/// Debug text and its source integer are relayed. Attaching a handler is the only way to
		/// observe them through this class.
		/// </summary>
		public override void OnSdkDebug (string logText, int source)
		{
			var args = new DTDeviceDelegateSdkDebugEventArgs() { LogText = logText, Source = source };

			if (SdkDebug != null) {
				SdkDebug (this, args);
			}
		}


		public event EventHandler<EventArgs> Emv2OnTransactionStarted;
		/// <summary>
		/// This callback has no parameters, so the event uses plain EventArgs instead of a
		/// dedicated args type.
		/// </summary>
		public override void OnEmv2OnTransactionStarted ()
		{
			// EventArgs.Empty is a single shared instance, so no allocation is made, and handlers
			// receive no payload to inspect.
			var args = EventArgs.Empty;

			if (Emv2OnTransactionStarted != null) {
				Emv2OnTransactionStarted (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateEmv2OnUserInterfaceCodeEventArgs> Emv2OnUserInterfaceCode;
		/// <summary>
		/// HoldTime is a double passed through alongside the integer code and status, without unit
		/// conversion.
		/// </summary>
		public override void OnEmv2OnUserInterfaceCode (int code, int status, double holdTime)
		{
			var args = new DTDeviceDelegateEmv2OnUserInterfaceCodeEventArgs() { Code = code, Status = status, HoldTime = holdTime };

			if (Emv2OnUserInterfaceCode != null) {
				Emv2OnUserInterfaceCode (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateEmv2OnApplicationSelectionEventArgs> Emv2OnApplicationSelection;
		/// <summary>
		/// The application tags arrive as one NSData block, and handlers must parse it themselves.
		/// </summary>
		public override void OnEmv2OnApplicationSelection (NSData applicationTags)
		{
			var args = new DTDeviceDelegateEmv2OnApplicationSelectionEventArgs() { ApplicationTags = applicationTags };

			if (Emv2OnApplicationSelection != null) {
				Emv2OnApplicationSelection (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateEmv2OnOnlineProcessingEventArgs> Emv2OnOnlineProcessing;
		/// <summary>
		/// Online-processing data is forwarded as raw NSData. Handlers get no return channel here,
		/// unlike the Bluetooth request callbacks.
		/// </summary>
		public override void OnEmv2OnOnlineProcessing (NSData data)
		{
			var args = new DTDeviceDelegateEmv2OnOnlineProcessingEventArgs() { Data = data };

			if (Emv2OnOnlineProcessing != null) {
				Emv2OnOnlineProcessing (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateEmv2OnAppleVASProcessedWithResultEventArgs> Emv2OnAppleVASProcessedWithResult;
		/// <summary>
		/// Result and data are copied together, so handlers can check the result before reading the
		/// data.
		/// </summary>
		public override void OnEmv2OnAppleVASProcessedWithResult (int result, NSData data)
		{
			var args = new DTDeviceDelegateEmv2OnAppleVASProcessedWithResultEventArgs() { Result = result, Data = data };

			if (Emv2OnAppleVASProcessedWithResult != null) {
				Emv2OnAppleVASProcessedWithResult (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateEmv2OnTransactionFinishedEventArgs> Emv2OnTransactionFinished;
		/// <summary>
		/// The final transaction data is forwarded unparsed, as one NSData.
		/// </summary>
		public override void OnEmv2OnTransactionFinished (NSData data)
		{
			var args = new DTDeviceDelegateEmv2OnTransactionFinishedEventArgs() { Data = data };

			if (Emv2OnTransactionFinished != null) {
				Emv2OnTransactionFinished (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothLEDeviceConnectedEventArgs> BluetoothLEDeviceConnected;
		/// <summary>
		/// Uses the CoreBluetooth peripheral object directly, so handlers can work with
		/// CBPeripheral members.
		/// </summary>
		public override void OnBluetoothLEDeviceConnected (CoreBluetooth.CBPeripheral device)
		{
			var args = new DTDeviceDelegateBluetoothLEDeviceConnectedEventArgs() { Device = device };

			if (BluetoothLEDeviceConnected != null) {
				BluetoothLEDeviceConnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothLEDeviceDisconnectedEventArgs> BluetoothLEDeviceDisconnected;
		/// <summary>
		/// Disconnection passes the same peripheral type, which lets handlers match it against
		/// connected devices.
		/// </summary>
		public override void OnBluetoothLEDeviceDisconnected (CoreBluetooth.CBPeripheral device)
		{
			var args = new DTDeviceDelegateBluetoothLEDeviceDisconnectedEventArgs() { Device = device };

			if (BluetoothLEDeviceDisconnected != null) {
				BluetoothLEDeviceDisconnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateBluetoothLEDeviceDiscoveredEventArgs> BluetoothLEDeviceDiscovered;
		/// <summary>
		/// For each discovered peripheral, handlers answer through args.Return, and that answer
		/// goes back to the caller.
		/// </summary>
		public override bool OnBluetoothLEDeviceDiscovered (CoreBluetooth.CBPeripheral device)
		{
			var args = new DTDeviceDelegateBluetoothLEDeviceDiscoveredEventArgs() { Device = device };

			if (BluetoothLEDeviceDiscovered != null) {
				BluetoothLEDeviceDiscovered (this, args);
			}

			// As with the other returning callbacks, the value set by the last handler to run is
			// returned. With no handler, the args' initial Return is returned.
			return args.Return;
		}


		public event EventHandler<DTDeviceDelegateBluetoothLEDiscoverCompletedWithErrorEventArgs> BluetoothLEDiscoverCompletedWithError;
		/// <summary>
		/// Carries only the NSError. Individual devices come through BluetoothLEDeviceDiscovered
		/// before this.
		/// </summary>
		public override void OnBluetoothLEDiscoverCompletedWithError (NSError error)
		{
			var args = new DTDeviceDelegateBluetoothLEDiscoverCompletedWithErrorEventArgs() { Error = error };

			if (BluetoothLEDiscoverCompletedWithError != null) {
				BluetoothLEDiscoverCompletedWithError (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateIHUBDeviceConnectedEventArgs> IHUBDeviceConnected;
		/// <summary>
		/// The IHUBDevice is passed by reference to handlers. The disconnect, data and port-status
		/// events carry the same type.
		/// </summary>
		public override void OnIHUBDeviceConnected (IHUBDevice device)
		{
			var args = new DTDeviceDelegateIHUBDeviceConnectedEventArgs() { Device = device };

			if (IHUBDeviceConnected != null) {
				IHUBDeviceConnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateIHUBDeviceDisconnectedEventArgs> IHUBDeviceDisconnected;
		public override void OnIHUBDeviceDisconnected (IHUBDevice device)
		{
			var args = new DTDeviceDelegateIHUBDeviceDisconnectedEventArgs() { Device = device };

			if (IHUBDeviceDisconnected != null) {
				IHUBDeviceDisconnected (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateIHUBDataReceivedForDeviceEventArgs> IHUBDataReceivedForDevice;
		/// <summary>
		/// Bundles the device with its received data, so a handler can tell which hub device the
		/// bytes came from.
		/// </summary>
		public override void OnIHUBDataReceivedForDevice (IHUBDevice device, NSData data)
		{
			var args = new DTDeviceDelegateIHUBDataReceivedForDeviceEventArgs() { Device = device, Data = data };

			if (IHUBDataReceivedForDevice != null) {
				IHUBDataReceivedForDevice (this, args);
			}
		}


		public event EventHandler<DTDeviceDelegateIHUBPortStatusChangedForDeviceEventArgs> IHUBPortStatusChangedForDevice;
		/// <summary>
		/// Passes the new port status enum along with the device. The previous status is not
		/// supplied, so handlers must track it themselves to detect transitions.
		/// </summary>
		public override void OnIHUBPortStatusChangedForDevice (IHUBDevice device, IhubPortStatus newStatus)
		{
			var args = new DTDeviceDelegateIHUBPortStatusChangedForDeviceEventArgs() { Device = device, NewStatus = newStatus };

			if (IHUBPortStatusChangedForDevice != null) {
				IHUBPortStatusChangedForDevice (this, args);
			}
		}
	}
}
