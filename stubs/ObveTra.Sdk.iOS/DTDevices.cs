// Stand-in for the Linea Pro native SDK's DTDevices (the scanner sled) as its binding shows it: a sled that is
// attached and connects on Connect(). Callbacks go to every added delegate on the main loop. A barcode
// comes only from Scan, which a test or a run calls; nothing is ever read by itself.
using System;
using System.Collections.Generic;
using Foundation;

namespace ObveTra.Sdk.iOS
{
	// The connection state, which the app reads both as ConnStates and as int.
	public readonly struct DTConnState
	{
		readonly ConnStates state;
		DTConnState(ConnStates state) { this.state = state; }
		public static implicit operator DTConnState(ConnStates state) => new DTConnState(state);
		public static implicit operator ConnStates(DTConnState s) => s.state;
		public static implicit operator int(DTConnState s) => (int)s.state;
	}

	[Register("DTDevices", true)]
	public class DTDevices : NSObject
	{
		public static DTDevices SharedDevice { get; } = new DTDevices();

		readonly List<NSObject> delegates = new List<NSObject>();
		ConnStates state = ConnStates.Disconnected;
		int scanButtonMode = (int)ButtonStates.Enabled;
		readonly int capacity = 80;
		readonly float voltage = 3.9f;
		bool charging;

		DTDevices() { }

		public DTConnState Connstate => state;
		public string DeviceModel => "LINEAPro5";

		public void AddDelegate(NSObject newDelegate)
		{
			if (!delegates.Contains(newDelegate))
				delegates.Add(newDelegate);
		}

		public void RemoveDelegate(NSObject newDelegate) => delegates.Remove(newDelegate);

		public void Connect()
		{
			Change(ConnStates.Connecting);
			Change(ConnStates.Connected);
		}

		public void Disconnect() => Change(ConnStates.Disconnected);

		public bool BarcodeSetScanButtonMode(int mode, out NSError error)
		{
			if (!Answer(out error))
				return false;
			scanButtonMode = mode;
			return true;
		}

		public bool BarcodeSetScanMode(ScanModes mode, out NSError error) => Answer(out error);
		public bool SetPassThroughSync(bool enabled, out NSError error) => Answer(out error);
		public bool SetAutoOffWhenIdle(int timeIdle, int timeDisconnected, out NSError error) => Answer(out error);
		public bool SetUSBChargeCurrent(int current, out NSError error) => Answer(out error);
		public bool RfInit(int supportedCards, out NSError error) => Answer(out error);
		public bool RfClose() => Answer(out _);

		public bool GetBatteryCapacity(out int capacity, out float voltage, out NSError error)
		{
			var ok = Answer(out error);
			capacity = ok ? this.capacity : 0;
			voltage = ok ? this.voltage : 0;
			return ok;
		}

		public bool GetCharging(out bool charging, out NSError error)
		{
			var ok = Answer(out error);
			charging = ok && this.charging;
			return ok;
		}

		public bool SetCharging(bool enabled, out NSError error)
		{
			if (!Answer(out error))
				return false;
			charging = enabled;
			return true;
		}

		public DTBatteryInfo GetBatteryInfo(out NSError error) => Answer(out error) ? new BatteryInfo(capacity, voltage, charging) : null;

		public bool PlaySound(int volume, int[] tones)
		{
			if (!Answer(out var error))
				throw new NSErrorException(error);
			return true;
		}

		// Stand-in only: the trigger pressed over a barcode, by a test or a run. Nothing comes while the button is disabled.
		public void Scan(string barcode, int type) => BeginInvokeOnMainThread(() =>
		{
			if (state == ConnStates.Connected && scanButtonMode != (int)ButtonStates.Disabled)
			{
				var data = NSData.FromString(barcode);
				Each(d => d.OnBarcodeNSData(data, type));
			}
		});

		void Change(ConnStates to) => BeginInvokeOnMainThread(() =>
		{
			state = to;
			Each(d => d.OnConnectionState(to));
		});

		void Each(Action<DTDeviceDelegate> call)
		{
			foreach (var d in delegates.ToArray())
				if (d is DTDeviceDelegate dd)
					call(dd);
		}

		bool Answer(out NSError error)
		{
			error = state == ConnStates.Connected ? null : new NSError((NSString)"DTDevices", 1);
			return error == null;
		}

		class BatteryInfo : DTBatteryInfo
		{
			readonly int capacity;
			readonly float voltage;
			readonly bool charging;

			public BatteryInfo(int capacity, float voltage, bool charging) : base(NSObjectFlag.Empty)
			{
				this.capacity = capacity;
				this.voltage = voltage;
				this.charging = charging;
			}

			public override int Capacity => capacity;
			public override float Voltage => voltage;
			public override bool Charging => charging;
		}
	}
}
