// Event arguments of DTDeviceDelegateEvents (DTDevice.cs), as the binding generator makes them for the DTDeviceDelegate callbacks.
using System;
using Foundation;
using CoreBluetooth;
namespace ObveTra.Sdk.iOS
{
	/// <summary>
	/// State uses the ConnStates enum rather than a raw int, unlike most of the numeric fields in
	/// these classes.
	/// </summary>
	public class DTDeviceDelegateConnectionStateEventArgs : EventArgs { public ConnStates State { get; set; } }
	/// <summary>
	/// Which is the button number as an int, and the released args below have the same shape, so
	/// one handler can take either.
	/// </summary>
	public class DTDeviceDelegateDeviceButtonPressedEventArgs : EventArgs { public int Which { get; set; } }
	public class DTDeviceDelegateDeviceButtonReleasedEventArgs : EventArgs { public int Which { get; set; } }
	/// <summary>
	/// Barcode text is paired with an integer Type code, while the two NSData variants further down
	/// carry the barcode as raw bytes instead of a string.
	/// </summary>
	public class DTDeviceDelegateBarcodeDataTypeEventArgs : EventArgs { public string Barcode { get; set; } public int Type { get; set; } }
	/// <summary>
	/// The barcode is again text, but its type comes as an Isotype string instead of the integer
	/// code.
	/// </summary>
	public class DTDeviceDelegateBarcodeDataIsotypeEventArgs : EventArgs { public string Barcode { get; set; } public string Isotype { get; set; } }
	public class DTDeviceDelegateBarcodeNSDataTypeEventArgs : EventArgs { public NSData Barcode { get; set; } public int Type { get; set; } }
	public class DTDeviceDelegateBarcodeNSDataIsotypeEventArgs : EventArgs { public NSData Barcode { get; set; } public string Isotype { get; set; } }
	/// <summary>
	/// All three tracks are held here; each is a plain string property and stays null when nothing
	/// is assigned to it.
	/// </summary>
	public class DTDeviceDelegateMagneticCardDataTrack2Track3EventArgs : EventArgs { public string Track1 { get; set; } public string Track2 { get; set; } public string Track3 { get; set; } }
	/// <summary>
	/// Adds an integer Source to the three track strings.
	/// </summary>
	public class DTDeviceDelegateMagneticCardDataTrack2Track3SourceEventArgs : EventArgs { public string Track1 { get; set; } public string Track2 { get; set; } public string Track3 { get; set; } public int Source { get; set; } }
	/// <summary>
	/// Encryption and Tracks are integer codes, and Data holds the encrypted bytes as NSData.
	/// </summary>
	public class DTDeviceDelegateMagneticCardEncryptedDataTracksDataEventArgs : EventArgs { public int Encryption { get; set; } public int Tracks { get; set; } public NSData Data { get; set; } }
	/// <summary>
	/// Combines the encrypted Data with masked Track1 and Track2 strings; Track3 is named without
	/// the masked suffix.
	/// </summary>
	public class DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3EventArgs : EventArgs { public int Encryption { get; set; } public int Tracks { get; set; } public NSData Data { get; set; } public string Track1masked { get; set; } public string Track2masked { get; set; } public string Track3 { get; set; } }
	public class DTDeviceDelegateMagneticCardEncryptedDataTracksDataTrack1maskedTrack2maskedTrack3SourceEventArgs : EventArgs { public int Encryption { get; set; } public int Tracks { get; set; } public NSData Data { get; set; } public string Track1masked { get; set; } public string Track2masked { get; set; } public string Track3 { get; set; } public int Source { get; set; } }
	/// <summary>
	/// Raw track bytes come in one NSData named Tracks, not as separate strings.
	/// </summary>
	public class DTDeviceDelegateMagneticCardRawDataEventArgs : EventArgs { public NSData Tracks { get; set; } }
	public class DTDeviceDelegateMagneticCardEncryptedRawDataEventArgs : EventArgs { public int Encryption { get; set; } public NSData Data { get; set; } }
	public class DTDeviceDelegateMagneticCardReadFailedEventArgs : EventArgs { public int Source { get; set; } }
	/// <summary>
	/// Adds an integer Reason to the Source of the plain read-failed args.
	/// </summary>
	public class DTDeviceDelegateMagneticCardReadFailedReasonEventArgs : EventArgs { public int Source { get; set; } public int Reason { get; set; } }
	/// <summary>
	/// Phase and Percent are both ints, and nothing here limits Percent to a range.
	/// </summary>
	public class DTDeviceDelegateFirmwareUpdateProgressEventArgs : EventArgs { public int Phase { get; set; } public int Percent { get; set; } }
	public class DTDeviceDelegateBluetoothDiscoverCompleteEventArgs : EventArgs { public bool Success { get; set; } }
	public class DTDeviceDelegateBluetoothDeviceDiscoveredEventArgs : EventArgs { public string Address { get; set; } public string Name { get; set; } }
	public class DTDeviceDelegateBluetoothDeviceConnectedEventArgs : EventArgs { public string Address { get; set; } }
	public class DTDeviceDelegateBluetoothDeviceDisconnectedEventArgs : EventArgs { public string Address { get; set; } }
	/// <summary>
	/// Return is settable like the other properties, so a handler has a place to store a bool
	/// answer to the connection request.
	/// </summary>
	public class DTDeviceDelegateBluetoothDeviceRequestedConnectionEventArgs : EventArgs { public string Address { get; set; } public string Name { get; set; } public bool Return { get; set; } }
	/// <summary>
	/// Return has the same role here, but it is a string, so the stored answer is text.
	/// </summary>
	public class DTDeviceDelegateBluetoothDevicePINCodeRequiredEventArgs : EventArgs { public string Address { get; set; } public string Name { get; set; } public string Return { get; set; } }
	public class DTDeviceDelegateMagneticJISCardDataEventArgs : EventArgs { public string Data { get; set; } }
	/// <summary>
	/// Info is a DTRFCardInfo, whose only declared member in this binding is Uid as NSData;
	/// CardIndex also appears in the removed args, which gives a way to pair the two events.
	/// </summary>
	public class DTDeviceDelegateRfCardDetectedEventArgs : EventArgs { public int CardIndex { get; set; } public DTRFCardInfo Info { get; set; } }
	public class DTDeviceDelegateRfCardRemovedEventArgs : EventArgs { public int CardIndex { get; set; } }
	public class DTDeviceDelegateDeviceFeatureSupportedEventArgs : EventArgs { public int Feature { get; set; } public int Value { get; set; } }
	/// <summary>
	/// Slot uses the ScSlots enum, and the removed args share this single property.
	/// </summary>
	public class DTDeviceDelegateSmartCardInsertedEventArgs : EventArgs { public ScSlots Slot { get; set; } }
	public class DTDeviceDelegateSmartCardRemovedEventArgs : EventArgs { public ScSlots Slot { get; set; } }
	/// <summary>
	/// The error comes as a Foundation NSError, not as a .NET exception.
	/// </summary>
	public class DTDeviceDelegatePINEntryCompleteWithErrorEventArgs : EventArgs { public NSError Error { get; set; } }
	public class DTDeviceDelegatePaperStatusEventArgs : EventArgs { public bool Present { get; set; } }
	public class DTDeviceDelegateSdkDebugEventArgs : EventArgs { public string LogText { get; set; } public int Source { get; set; } }
	/// <summary>
	/// HoldTime is the only double among these args; Code and Status are ints.
	/// </summary>
	public class DTDeviceDelegateEmv2OnUserInterfaceCodeEventArgs : EventArgs { public int Code { get; set; } public int Status { get; set; } public double HoldTime { get; set; } }
	public class DTDeviceDelegateEmv2OnApplicationSelectionEventArgs : EventArgs { public NSData ApplicationTags { get; set; } }
	public class DTDeviceDelegateEmv2OnOnlineProcessingEventArgs : EventArgs { public NSData Data { get; set; } }
	public class DTDeviceDelegateEmv2OnAppleVASProcessedWithResultEventArgs : EventArgs { public int Result { get; set; } public NSData Data { get; set; } }
	public class DTDeviceDelegateEmv2OnTransactionFinishedEventArgs : EventArgs { public NSData Data { get; set; } }
	/// <summary>
	/// Bluetooth LE events pass the CoreBluetooth CBPeripheral itself, while the classic Bluetooth
	/// events above identify devices by Address strings.
	/// </summary>
	public class DTDeviceDelegateBluetoothLEDeviceConnectedEventArgs : EventArgs { public CBPeripheral Device { get; set; } }
	public class DTDeviceDelegateBluetoothLEDeviceDisconnectedEventArgs : EventArgs { public CBPeripheral Device { get; set; } }
	/// <summary>
	/// Return gives a handler a place to leave a bool answer for each discovered peripheral.
	/// </summary>
	public class DTDeviceDelegateBluetoothLEDeviceDiscoveredEventArgs : EventArgs { public CBPeripheral Device { get; set; } public bool Return { get; set; } }
	public class DTDeviceDelegateBluetoothLEDiscoverCompletedWithErrorEventArgs : EventArgs { public NSError Error { get; set; } }
	/// <summary>
	/// IHUBDevice is an NSObject subclass registered as iHUBDevice, with no members declared in
	/// this binding.
	/// </summary>
	public class DTDeviceDelegateIHUBDeviceConnectedEventArgs : EventArgs { public IHUBDevice Device { get; set; } }
	public class DTDeviceDelegateIHUBDeviceDisconnectedEventArgs : EventArgs { public IHUBDevice Device { get; set; } }
	public class DTDeviceDelegateIHUBDataReceivedForDeviceEventArgs : EventArgs { public IHUBDevice Device { get; set; } public NSData Data { get; set; } }
	/// <summary>
	/// NewStatus uses the IhubPortStatus type.
	/// </summary>
	public class DTDeviceDelegateIHUBPortStatusChangedForDeviceEventArgs : EventArgs { public IHUBDevice Device { get; set; } public IhubPortStatus NewStatus { get; set; } }
}
