using ObjCRuntime;
using Foundation;
using CoreBluetooth;
using UIKit;
using System.Runtime.CompilerServices;

namespace ObveTra.Sdk.iOS {
	// typedef NS_ENUM (int, Animations)
	public enum Animations : int {
		/// <summary>
		/// These enums mirror native int-sized NS_ENUM types, so each value must stay equal to its
		/// native counterpart; AnimAll's -1 sits outside the zero-based animation values.
		/// </summary>
		AnimAll = -1,
		AnimInsertCard = 0,
		AnimRemoveCard = 1,
		AnimBusy = 2,
		AnimDrop = 3,
		AnimInsertSmartcard = 4,
		AnimInsertMagneticCard = 5
	}

	// typedef NS_ENUM (int, AppSelectionMethods)
	public enum AppSelectionMethods : int {
		SelectionPse = 0,
		SelectionAidlist = 1
	}

	// typedef NS_ENUM (int, AuthResults)
	public enum AuthResults : int {
		/// <summary>
		/// Numbering starts at 1, so a zero-initialised AuthResults field holds no named value.
		/// </summary>
		AuthResultSuccess = 1,
		AuthResultFailure = 2,
		AuthFailPinEntryNotDone = 3,
		AuthFailUserCancellation = 4
	}

	// typedef NS_ENUM (int, BarPrn)
	public enum BarPrn : int {
		BarPrnUpca = 0,
		BarPrnUpce = 1,
		BarPrnEan13 = 2,
		BarPrnEan8 = 3,
		BarPrnCode39 = 4,
		BarPrnItf = 5,
		BarPrnCodabar = 6,
		BarPrnCode93 = 7,
		BarPrnCode128 = 8,
		BarPrnPdf417 = 9,
		BarPrnCode128auto = 10,
		BarPrnEan128auto = 11
	}

	// typedef NS_ENUM (int, BatteryChips)
	public enum BatteryChips : int {
		BatteryChipNone = 0,
		BatteryChipBq27421 = 1
	}

	// typedef NS_ENUM (int, BluetoothFilter)
	public enum BluetoothFilter : int {
		/// <summary>
		/// Printers, Pinpads and BarcodeScanners are single bits and -1 has every bit set; a
		/// combination such as Printers | Pinpads = 3 is a valid int but, without [Flags], prints
		/// as "3".
		/// </summary>
		BluetoothFilterAll = -1,
		BluetoothFilterPrinters = 1,
		BluetoothFilterPinpads = 2,
		BluetoothFilterBarcodeScanners = 4
	}

	// typedef NS_ENUM (int, ButtonStates)
	public enum ButtonStates : int {
		/// <summary>
		/// Disabled and Enabled alias members declared after them, which C# allows; with two names
		/// on one value, ToString may return either.
		/// </summary>
		Disabled = ButtonDisabled, Enabled = ButtonEnabled,
		ButtonDisabled = 0,
		ButtonEnabled = 1
	}

	// typedef NS_ENUM (int, BypassModes)
	public enum BypassModes : int {
		BypassCurrentMethodMode = 0,
		BypassAllMethodsMode = 1
	}

	// typedef NS_ENUM (int, CardRiskTypes)
	public enum CardRiskTypes : int {
		Cdol1 = 1,
		Cdol2 = 2
	}

	// typedef NS_ENUM (int, CertificateAcTypes)
	public enum CertificateAcTypes : int {
		CertificateAac = 0,
		CertificateTc = 1,
		CertificateArqc = 2
	}

	// typedef NS_ENUM (int, ConnStates)
	public enum ConnStates : int {
		/// <summary>
		/// Same aliasing as ButtonStates: Connected and ConnConnected are both 2.
		/// </summary>
		Disconnected = ConnDisconnected, Connecting = ConnConnecting, Connected = ConnConnected,
		ConnDisconnected = 0,
		ConnConnecting = 1,
		ConnConnected = 2
	}

	// typedef NS_ENUM (int, DeviceConnectionType)
	public enum DeviceConnectionType : int {
		ConnectionAccessory = 0,
		ConnectionTcpip = 1,
		ConnectionBluetooth = 2,
		ConnectionBluetoothle = 3
	}

	// typedef NS_ENUM (int, EmvPinEntry)
	public enum EmvPinEntry : int {
		PinEntryAutomatic = 0,
		PinEntryEnabled = 1,
		PinEntryDisabled = 2
	}

	// typedef NS_ENUM (int, Features)
	public enum Features : int {
		FeatMsr = 0,
		FeatBarcode = 1,
		FeatBluetooth = 2,
		FeatBatteryCharging = 3,
		FeatExternalSerialPort = 4,
		FeatRfReader = 5,
		FeatPrinting = 6,
		FeatSmartcard = 7,
		FeatPinEntry = 8,
		FeatEmvl2Kernel = 9,
		FeatVibration = 10,
		FeatLeds = 11,
		FeatSpeaker = 12,
		FeatHid = 13,
		FeatSam = 14,
		FeatUsbHub = 15,
		FeatDisplay = 16,
		/// <summary>
		/// FeatMax is one past FeatDisplay, so it serves as the feature count (17) and has to stay
		/// last when a feature is added.
		/// </summary>
		FeatMax = 17
	}

	// typedef NS_ENUM (int, Fonts)
	public enum Fonts : int {
		Font6x8 = 0,
		Font8x16 = 1,
		Font4x6 = 2,
		Font10x10Jpn = 3,
		Font6x10Jpn = 4,
		FontUnknownJpn = 5,
		Font24x24Jpn = 6
	}

	// typedef NS_ENUM (int, IccTypes)
	public enum IccTypes : int {
		TypeIcc = 0,
		TypePin = 1
	}

	// typedef NS_ENUM (int, IhubPortStatus)
	public enum IhubPortStatus : int {
		IhubPortStatusDisconnected = 0,
		IhubPortStatusConnected = 1,
		IhubPortStatusUnknown = 2,
		IhubPortStatusError = 3
	}

	// typedef NS_ENUM (int, IhubPortType)
	public enum IhubPortType : int {
		IhubPortTypeUsb = 1,
		IhubPortTypeRs232 = 2
	}

	// typedef NS_ENUM (int, IhubRs232Flow)
	public enum IhubRs232Flow : int {
		IhubRs232FlowNone = 0,
		IhubRs232FlowRtscts = 1,
		IhubRs232FlowDtrdsr = 2
	}

	// typedef NS_ENUM (int, IhubRs232Parity)
	public enum IhubRs232Parity : int {
		IhubRs232ParityNone = 0,
		IhubRs232ParityOdd = 1,
		IhubRs232ParityEven = 2
	}

	// typedef NS_ENUM (int, IhubRs232Stopbits)
	public enum IhubRs232Stopbits : int {
		IhubRs232Stopbits1 = 1,
		IhubRs232Stopbits2 = 2,
		/// <summary>
		/// The values are codes, not stop-bit counts: Stopbits15 is 3 and Stopbits3 is 4.
		/// </summary>
		IhubRs232Stopbits15 = 3,
		IhubRs232Stopbits3 = 4
	}

	// typedef NS_ENUM (int, Languages)
	public enum Languages : int {
		LangEnglish = 0,
		LangBulgarian = 1,
		LangEspaniol = 2,
		LangRussian = 3,
		LangRomanian = 4,
		LangFrench = 5,
		LangFinish = 6,
		LangSwedish = 7
	}

	// typedef NS_ENUM (int, Pdf417Eccl)
	public enum Pdf417Eccl : int {
		Pdf417Eccl0 = 0,
		Pdf417Eccl1 = 1,
		Pdf417Eccl2 = 2,
		Pdf417Eccl3 = 3,
		Pdf417Eccl4 = 4,
		Pdf417Eccl5 = 5,
		Pdf417Eccl6 = 6,
		Pdf417Eccl7 = 7,
		Pdf417Eccl8 = 8,
		Pdf417EcclAuto = 9
	}

	// typedef NS_ENUM (int, Pdf417Size)
	public enum Pdf417Size : int {
		/// <summary>
		/// Value = width step × 4 + height step, both counted from zero in the orders 2, 7, 12, 20
		/// and 4, 9, 15, 20; W7H15 is 1 × 4 + 2 = 6.
		/// </summary>
		Pdf417SizeW2H4 = 0,
		Pdf417SizeW2H9 = 1,
		Pdf417SizeW2H15 = 2,
		Pdf417SizeW2H20 = 3,
		Pdf417SizeW7H4 = 4,
		Pdf417SizeW7H9 = 5,
		Pdf417SizeW7H15 = 6,
		Pdf417SizeW7H20 = 7,
		Pdf417SizeW12H4 = 8,
		Pdf417SizeW12H9 = 9,
		Pdf417SizeW12H15 = 10,
		Pdf417SizeW12H20 = 11,
		Pdf417SizeW20H4 = 12,
		Pdf417SizeW20H9 = 13,
		Pdf417SizeW20H15 = 14,
		Pdf417SizeW20H20 = 15
	}

	// typedef NS_ENUM (int, QrcodeEccl)
	public enum QrcodeEccl : int {
		/// <summary>
		/// The suffix is not the value here: QrcodeEccl7 is 1, and 0 names no level.
		/// </summary>
		QrcodeEccl7 = 1,
		QrcodeEccl15 = 2,
		QrcodeEccl25 = 3,
		QrcodeEccl30 = 4
	}

	// typedef NS_ENUM (int, QrcodeSize)
	public enum QrcodeSize : int {
		QrcodeSize1 = 1,
		QrcodeSize4 = 4,
		QrcodeSize6 = 6,
		QrcodeSize8 = 8,
		QrcodeSize10 = 10,
		QrcodeSize12 = 12,
		QrcodeSize14 = 14
	}

	// typedef NS_ENUM (int, RfCardTypes)
	public enum RfCardTypes : int {
		CardUnknown = 0,
		CardMifareMini = 1,
		CardMifareClassic1k = 2,
		CardMifareClassic4k = 3,
		CardMifareUltralight = 4,
		CardMifareUltralightC = 5,
		CardIso14443a = 6,
		CardMifarePlus = 7,
		CardIso15693 = 8,
		CardMifareDesfire = 9,
		CardIso14443b = 10,
		CardFelica = 11,
		CardStSri = 12,
		CardPayment = 13,
		CardPicopass15693 = 14,
		CardPicopass14443b = 15,
		CardEpassport = 16
	}

	// typedef NS_ENUM (int, RsaVerifyKey)
	public enum RsaVerifyKey : int {
		KeyIssuer = 0,
		KeyIcc = 1
	}

	// typedef NS_ENUM (int, ScSlots)
	public enum ScSlots : int {
		SlotMain = 0,
		SlotSam = 1
	}

	// typedef NS_ENUM (int, ScanModes)
	public enum ScanModes : int {
		/// <summary>
		/// MultiScan is an alias of ModeMultiScan (1), not a separate mode.
		/// </summary>
		MultiScan = ModeMultiScan,
		ModeSingleScan = 0,
		ModeMultiScan = 1,
		ModeMotionDetect = 2,
		ModeSingleScanRelease = 3,
		ModeMultiScanNoDuplicates = 4
	}

	// typedef NS_ENUM (int, ScreenColorModes)
	public enum ScreenColorModes : int {
		ColorModeBw = 0
	}

	// typedef NS_ENUM (int, SupportedDeviceTypes)
	public enum SupportedDeviceTypes : int {
		DeviceTypeLinea = 0,
		DeviceTypePrinter = 1,
		DeviceTypePinpad = 2,
		DeviceTypeIserial = 3,
		DeviceTypePrinterZpl = 4,
		DeviceTypeIhub = 5,
		DeviceTypeHidBarcode = 6
	}

	// typedef NS_ENUM (int, TaModes)
	public enum TaModes : int {
		TaModeT1t2Combined = 0,
		TaModeT1Only = 1,
		TaModeT2Only = 2,
		TaModeT1t2Separate = 3,
		TaModePanOnly = 4
	}
}
