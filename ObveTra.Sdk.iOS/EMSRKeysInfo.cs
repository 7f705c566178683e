/*
 * Wraps the native EMSRKeysInfo object, which holds an array of EMSRKey items and a tamper flag.
 * It also offers lookups by key id: GetKeyVersion is sent to the instance, while KeyNameByID is
 * sent to the native class and needs no instance.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("EMSRKeysInfo", true)]
	public class EMSRKeysInfo : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("EMSRKeysInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected EMSRKeysInfo(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal EMSRKeysInfo(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("getKeyVersion:")]
		public virtual int GetKeyVersion (int keyID)
		{
			// The keyID is sent as an int argument, and the native int result is returned
			// unchanged.
			return Messaging.int_objc_msgSend_int (Handle, Selector.GetHandle ("getKeyVersion:"), keyID);
		}
		[Export("keyNameByID:")]
		public static string KeyNameByID (int keyID)
		{
			// The message goes to class_ptr, the native class itself, so it is a class-level
			// lookup; a nil result becomes null.
			return NSString.FromHandle (Messaging.IntPtr_objc_msgSend_int (class_ptr, Selector.GetHandle ("keyNameByID:"), keyID));
		}
		[Export("keys", ArgumentSemantic.Copy)]
		public virtual EMSRKey[] Keys { 
			// Each element of the returned native array is wrapped as an EMSRKey.
			get { return NSArray.ArrayFromHandle<EMSRKey>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("keys"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The managed array is copied into a temporary NSArray whose handle is sent, then
				// disposed once the call returns.
				var nsa0 = NSArray.FromNSObjects (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setKeys:"), nsa0.Handle);
				nsa0.Dispose ();
			}
		}
		[Export("tampered")]
		public virtual bool Tampered { 
			get { return Messaging.bool_objc_msgSend (Handle, Selector.GetHandle ("tampered")); }
			set { Messaging.void_objc_msgSend_bool (Handle, Selector.GetHandle ("setTampered:"), value); }
		}
	}
}
