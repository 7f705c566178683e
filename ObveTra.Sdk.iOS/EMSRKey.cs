/*
 * Wraps the native EMSRKey object, which describes one key by its numeric id, name, version and an
 * NSData value. Each property sends an Objective-C message to the wrapped Handle on every access.
 * EMSRKeysInfo.Keys returns arrays of this type.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("EMSRKey", true)]
	public class EMSRKey : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("EMSRKey");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected EMSRKey(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal EMSRKey(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("dukptKSN", ArgumentSemantic.Copy)]
		public virtual NSData DukptKSN { 
			// The bytes come back as NSData, or null when the native value is nil.
			get { return Runtime.GetNSObject<NSData>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("dukptKSN"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The NSData handle is passed as is, after the null check.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setDukptKSN:"), value.Handle);
			}
		}
		[Export("keyID")]
		public virtual int KeyID { 
			// This id is the same kind of int that EMSRKeysInfo.GetKeyVersion and KeyNameByID take
			// as keyID.
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("keyID")); }
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setKeyID:"), value); }
		}
		[Export("keyName", ArgumentSemantic.Copy)]
		public virtual string KeyName { 
			// A nil native name becomes null.
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("keyName"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// A temporary native string is created, sent and released within this setter.
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setKeyName:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("keyVersion")]
		public virtual int KeyVersion { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("keyVersion")); }
			// The version is an int passed through unchanged.
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setKeyVersion:"), value); }
		}
	}
}
