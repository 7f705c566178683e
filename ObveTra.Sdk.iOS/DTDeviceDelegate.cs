/*
 * Lets managed code receive callbacks from a native device library by subclassing this Objective-C
 * protocol model and overriding only the selectors it needs. Each Export attribute ties a virtual
 * method to one selector name. Under the Model attribute, Xamarin exposes to Objective-C only the
 * methods a subclass overrides, so the callbacks that are not implemented stay optional. Every
 * base method throws You_Should_Not_Call_base_In_This_Method, so an override must not call base.
 * The three constructors differ only in how the native handle is obtained, and each clears
 * IsDirectBinding.
 */
using System;
using ObjCRuntime;
using Foundation;
using CoreBluetooth;
using UIKit;
using System.Runtime.CompilerServices;
using DTDevices_ApiDefinition;

namespace ObveTra.Sdk.iOS {

	// @protocol DTDeviceDelegate <NSObject>
	[Model]
	[Register ("DTDeviceDelegate", false)]
	public class DTDeviceDelegate : NSObject, IDTDeviceDelegate {

		[Export ("init")]
		public DTDeviceDelegate () : base (NSObjectFlag.Empty)
		{
			// The flag is cleared because this managed type is a protocol model meant to be
			// subclassed, not a binding of an existing native class.
			IsDirectBinding = false;
			// Sends init to the superclass through SuperHandle, then attaches the returned native
			// object to this managed instance.
			InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
		}

		/// <summary>
		/// Lets a subclass skip the default init so that it can run its own native initializer
		/// afterwards.
		/// </summary>
		protected DTDeviceDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = false;
		}

		/// <summary>
		/// Used when a native object already exists and the runtime needs a managed peer for that
		/// handle, so no init message is sent here.
		/// </summary>
		protected internal DTDeviceDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = false;
		}

		/// <summary>
		/// The int-typed and string-typed overloads map to different selectors (type: versus
		/// isotype:), so a subclass overrides whichever form it wants delivered; they are separate
		/// callbacks, and neither calls the other.
		/// </summary>
		[Export ("barcodeData:type:")]
		virtual public void OnBarcodeData (string barcode, int type)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("barcodeData:isotype:")]
		virtual public void OnBarcodeData (string barcode, string isotype)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// Same pair as above, but the barcode arrives as NSData, for receivers that need the bytes
		/// rather than a string.
		/// </summary>
		[Export ("barcodeNSData:type:")]
		virtual public void OnBarcodeNSData (NSData barcode, int type)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("barcodeNSData:isotype:")]
		virtual public void OnBarcodeNSData (NSData barcode, string isotype)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothDeviceConnected:")]
		virtual public void OnBluetoothDeviceConnected (string address)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothDeviceDisconnected:")]
		virtual public void OnBluetoothDeviceDisconnected (string address)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothDeviceDiscovered:name:")]
		virtual public void OnBluetoothDeviceDiscovered (string address, string name)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// The returned string is handed back to the native caller as its reply, so an override
		/// must return a value rather than only observe the event.
		/// </summary>
		[Export ("bluetoothDevicePINCodeRequired:name:")]
		virtual public string OnBluetoothDevicePINCodeRequired (string address, string name)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// The bool result is the reply the native side receives for this connection request.
		/// </summary>
		[Export ("bluetoothDeviceRequestedConnection:name:")]
		virtual public bool OnBluetoothDeviceRequestedConnection (string address, string name)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothDiscoverComplete:")]
		virtual public void OnBluetoothDiscoverComplete (bool success)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothLEDeviceConnected:")]
		virtual public void OnBluetoothLEDeviceConnected (CBPeripheral device)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothLEDeviceDisconnected:")]
		virtual public void OnBluetoothLEDeviceDisconnected (CBPeripheral device)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// Unlike the classic Bluetooth discovery callback, this one returns a bool to the native
		/// caller for each discovered peripheral.
		/// </summary>
		[Export ("bluetoothLEDeviceDiscovered:")]
		virtual public bool OnBluetoothLEDeviceDiscovered (CBPeripheral device)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("bluetoothLEDiscoverCompletedWithError:")]
		virtual public void OnBluetoothLEDiscoverCompletedWithError (NSError error)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// Receives a ConnStates value: 0 for disconnected, 1 for connecting and 2 for connected;
		/// the shorter names in that enum are aliases of the same numbers.
		/// </summary>
		[Export ("connectionState:")]
		virtual public void OnConnectionState (ConnStates state)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deviceButtonPressed:")]
		virtual public void OnDeviceButtonPressed (int which)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deviceButtonReleased:")]
		virtual public void OnDeviceButtonReleased (int which)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deviceFeatureSupported:value:")]
		virtual public void OnDeviceFeatureSupported (int feature, int value)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnAppleVASProcessedWithResult:data:")]
		virtual public void OnEmv2OnAppleVASProcessedWithResult (int result, NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnApplicationSelection:")]
		virtual public void OnEmv2OnApplicationSelection (NSData applicationTags)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnOnlineProcessing:")]
		virtual public void OnEmv2OnOnlineProcessing (NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnTransactionFinished:")]
		virtual public void OnEmv2OnTransactionFinished (NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnTransactionStarted")]
		virtual public void OnEmv2OnTransactionStarted ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("emv2OnUserInterfaceCode:status:holdTime:")]
		virtual public void OnEmv2OnUserInterfaceCode (int code, int status, double holdTime)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("firmwareUpdateProgress:percent:")]
		virtual public void OnFirmwareUpdateProgress (int phase, int percent)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iHUBDataReceivedForDevice:data:")]
		virtual public void OnIHUBDataReceivedForDevice (IHUBDevice device, NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iHUBDeviceConnected:")]
		virtual public void OnIHUBDeviceConnected (IHUBDevice device)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iHUBDeviceDisconnected:")]
		virtual public void OnIHUBDeviceDisconnected (IHUBDevice device)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iHUBPortStatusChangedForDevice:newStatus:")]
		virtual public void OnIHUBPortStatusChangedForDevice (IHUBDevice device, IhubPortStatus newStatus)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// The magnetic card overloads are told apart by selector, so the variant with a trailing
		/// source argument is a separate callback, and overriding the three-track form does not
		/// also receive calls made to the four-argument form.
		/// </summary>
		[Export ("magneticCardData:track2:track3:")]
		virtual public void OnMagneticCardData (string track1, string track2, string track3)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardData:track2:track3:source:")]
		virtual public void OnMagneticCardData (string track1, string track2, string track3, int source)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// The three encrypted-data selectors add masked track text and then a source argument in
		/// turn, and each one is a separate callback.
		/// </summary>
		[Export ("magneticCardEncryptedData:tracks:data:")]
		virtual public void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardEncryptedData:tracks:data:track1masked:track2masked:track3:")]
		virtual public void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data, string track1masked, string track2masked, string track3)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardEncryptedData:tracks:data:track1masked:track2masked:track3:source:")]
		virtual public void OnMagneticCardEncryptedData (int encryption, int tracks, NSData data, string track1masked, string track2masked, string track3, int source)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardEncryptedRawData:data:")]
		virtual public void OnMagneticCardEncryptedRawData (int encryption, NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardRawData:")]
		virtual public void OnMagneticCardRawData (NSData tracks)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticCardReadFailed:")]
		virtual public void OnMagneticCardReadFailed (int source)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// This overload of the read-failure callback adds a reason argument and is exported under
		/// its own selector.
		/// </summary>
		[Export ("magneticCardReadFailed:reason:")]
		virtual public void OnMagneticCardReadFailed (int source, int reason)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("magneticJISCardData:")]
		virtual public void OnMagneticJISCardData (string data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("PINEntryCompleteWithError:")]
		virtual public void OnPINEntryCompleteWithError (NSError error)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("paperStatus:")]
		virtual public void OnPaperStatus (bool present)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("rfCardDetected:info:")]
		virtual public void OnRfCardDetected (int cardIndex, DTRFCardInfo info)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("rfCardRemoved:")]
		virtual public void OnRfCardRemoved (int cardIndex)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("sdkDebug:source:")]
		virtual public void OnSdkDebug (string logText, int source)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// ScSlots gives the slot: 0 for SlotMain and 1 for SlotSam. The removal callback below
		/// uses the same enum.
		/// </summary>
		[Export ("smartCardInserted:")]
		virtual public void OnSmartCardInserted (ScSlots slot)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("smartCardRemoved:")]
		virtual public void OnSmartCardRemoved (ScSlots slot)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}
}
