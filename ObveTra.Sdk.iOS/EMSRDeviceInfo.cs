/*
 * Wraps the native EMSRDeviceInfo object. Firmware and security versions each come both as an int
 * and as a string, and the serial number both as NSData and as a string. Each form is a separate
 * native property, and every managed setter sends only its own selector, so this code does not
 * keep the paired forms in step. Reads always message Handle, so no value is cached here.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("EMSRDeviceInfo", true)]
	public class EMSRDeviceInfo : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("EMSRDeviceInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected EMSRDeviceInfo(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal EMSRDeviceInfo(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("firmwareVersion")]
		public virtual int FirmwareVersion { 
			// Numeric form of the firmware version, read and written as a raw int with no
			// formatting.
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("firmwareVersion")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setFirmwareVersion:"), value); }
		}
		[Export("firmwareVersionString", ArgumentSemantic.Copy)]
		public virtual string FirmwareVersionString { 
			// String form of the firmware version; a nil native string comes back as null.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("firmwareVersionString"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The native copy is released after setFirmwareVersionString: returns, as in every
				// string setter here.
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setFirmwareVersionString:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("ident", ArgumentSemantic.Copy)]
		public virtual string Ident { 
			// The identifier is read fresh from the native object on each access.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("ident"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setIdent:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("securityVersion")]
		public virtual int SecurityVersion { 
			// Numeric counterpart of SecurityVersionString; each has its own selector.
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("securityVersion")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setSecurityVersion:"), value); }
		}
		[Export("securityVersionString", ArgumentSemantic.Copy)]
		public virtual string SecurityVersionString { 
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("securityVersionString"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setSecurityVersionString:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("serialNumber", ArgumentSemantic.Copy)]
		public virtual NSData SerialNumber { 
			// Returns the serial number as raw bytes in an NSData, or null if the native value is
			// nil.
			get { return Runtime.GetNSObject<NSData>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("serialNumber"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The NSData handle is sent directly, so no temporary native object is created.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setSerialNumber:"), value.Handle);
			}
		}
		[Export("serialNumberString", ArgumentSemantic.Copy)]
		public virtual string SerialNumberString { 
			// String counterpart of the NSData SerialNumber, kept under a separate selector.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("serialNumberString"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// Same create, send, release order as the other string setters.
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setSerialNumberString:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
	}
}
