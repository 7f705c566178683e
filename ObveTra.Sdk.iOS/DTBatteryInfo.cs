/*
 * Wraps the native DTBatteryInfo object, so managed code reads and writes its battery values by
 * sending Objective-C messages to the wrapped Handle. No value is cached on the managed side, so
 * each read returns what the native object holds at that moment. The class handle is looked up
 * once for the type, and the constructors only wrap or adopt a native instance. The accessors
 * convert native ints, floats, booleans and object handles to and from their managed types.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("DTBatteryInfo", true)]
	public class DTBatteryInfo : NSObject
	{
		/// <summary>
		/// Resolved by class name when the type is first initialized; ClassHandle hands it to the
		/// runtime to tie this managed type to that native class.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("DTBatteryInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected DTBatteryInfo(NSObjectFlag t) : base(t)
		{
			// True only when the runtime type is declared in the same assembly as
			// Messaging.this_assembly, so a subclass from another assembly gets false.
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal DTBatteryInfo(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("batteryChipType", ArgumentSemantic.Assign)]
		public virtual BatteryChips BatteryChipType { 
			// The native value arrives as a plain int and is cast without a range check, so a
			// number with no named BatteryChips member still comes back as an enum value.
			get { return (BatteryChips) Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("batteryChipType")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setBatteryChipType:"), (int)value); }
		}
		[Export("capacity")]
		public virtual int Capacity { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("capacity")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setCapacity:"), value); }
		}
		[Export("charging")]
		public virtual bool Charging { 
			get { return Messaging.bool_objc_msgSend (Handle, Selector.GetHandle ("charging")); }
			set { Messaging.void_objc_msgSend_bool (Handle, Selector.GetHandle ("setCharging:"), value); }
		}
		[Export("extendedInfo", ArgumentSemantic.Copy)]
		public virtual NSDictionary ExtendedInfo { 
			// Runtime.GetNSObject yields null for a nil handle, so the getter can return null even
			// though the setter refuses it.
			get { return Runtime.GetNSObject<NSDictionary>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("extendedInfo"))); }
			set { 
				// Null is rejected before any message is sent, so nil can never be stored through
				// this setter.
				if (value == null)
					throw new ArgumentNullException ("value");
				// The dictionary's own handle is passed, so no temporary native object is made or
				// released.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setExtendedInfo:"), value.Handle);
			}
		}
		[Export("health")]
		public virtual int Health { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("health")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setHealth:"), value); }
		}
		[Export("maximumCapacity")]
		public virtual int MaximumCapacity { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("maximumCapacity")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setMaximumCapacity:"), value); }
		}
		[Export("voltage")]
		public virtual float Voltage { 
			// The value is read and written as a 32-bit float.
			get { return Messaging.float_objc_msgSend (Handle, Selector.GetHandle ("voltage")); }
			set { Messaging.void_objc_msgSend_float (Handle, Selector.GetHandle ("setVoltage:"), value); }
		}
	}
}
