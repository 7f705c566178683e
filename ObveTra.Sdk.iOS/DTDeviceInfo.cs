/*
 * Wraps the native DTDeviceInfo object and exposes its connection type, device type and
 * descriptive strings. Every access sends an Objective-C message to Handle, and nothing is stored
 * on the managed side. Enum properties travel as ints. Each string read converts the native string
 * into a new managed string, and each string write builds a temporary native string, sends it,
 * then releases it.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("DTDeviceInfo", true)]
	public class DTDeviceInfo : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("DTDeviceInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		/// <summary>
		/// For subclasses that set up their own native instance; the NSObjectFlag base constructor
		/// does not allocate one here.
		/// </summary>
		protected DTDeviceInfo(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		/// <summary>
		/// Adopts an existing native instance from its handle instead of creating a new one.
		/// </summary>
		protected internal DTDeviceInfo(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("connectionType", ArgumentSemantic.Assign)]
		public virtual DeviceConnectionType ConnectionType { 
			// Cast from the raw int without validation, so an unknown native value still produces
			// a DeviceConnectionType.
			get { return (DeviceConnectionType) Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("connectionType")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setConnectionType:"), (int)value); }
		}
		[Export("deviceType", ArgumentSemantic.Assign)]
		public virtual SupportedDeviceTypes DeviceType { 
			// Same unchecked int-to-enum cast as ConnectionType.
			get { return (SupportedDeviceTypes) Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("deviceType")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setDeviceType:"), (int)value); }
		}
		[Export("firmwareRevision", ArgumentSemantic.Copy)]
		public virtual string FirmwareRevision { 
			// NSString.FromHandle turns a nil handle into null, so callers must handle a null
			// revision.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("firmwareRevision"))); }
			set { 
				// Null throws before any native string is created, so nothing needs releasing on
				// this path.
				if (value == null)
					throw new ArgumentNullException ("value");
				// CreateNative makes a native copy of the string. The Export attribute declares
				// Copy semantics, and the temporary is released right after the message returns.
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setFirmwareRevision:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("hardwareRevision", ArgumentSemantic.Copy)]
		public virtual string HardwareRevision { 
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("hardwareRevision"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				// Same create, send, release order as FirmwareRevision; releasing before the send
				// would pass a freed pointer.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setHardwareRevision:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("model", ArgumentSemantic.Copy)]
		public virtual string Model { 
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("model"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setModel:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("name", ArgumentSemantic.Copy)]
		public virtual string Name { 
			// As with the other strings, a nil native name comes back as null.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("name"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setName:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("serialNumber", ArgumentSemantic.Copy)]
		public virtual string SerialNumber { 
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("serialNumber"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setSerialNumber:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
	}
}
