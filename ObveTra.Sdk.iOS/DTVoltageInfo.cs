/*
 * Wraps the native DTVoltageInfo object. Its properties are two boolean flags about key
 * generation, the generation date and an integer settings version. Every getter and setter sends
 * an Objective-C message to the wrapped Handle, so values always reflect the native object and are
 * never cached here.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("DTVoltageInfo", true)]
	public class DTVoltageInfo : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("DTVoltageInfo");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected DTVoltageInfo(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal DTVoltageInfo(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("keyGenerated")]
		public virtual bool KeyGenerated { 
			// The native BOOL result is returned as a managed bool.
			get { return Messaging.bool_objc_msgSend (Handle, Selector.GetHandle ("keyGenerated")); }
			set { Messaging.void_objc_msgSend_bool (Handle, Selector.GetHandle ("setKeyGenerated:"), value); }
		}
		[Export("keyGenerationDate", ArgumentSemantic.Copy)]
		public virtual NSDate KeyGenerationDate { 
			// A nil native date becomes null through Runtime.GetNSObject.
			get { return Runtime.GetNSObject<NSDate>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("keyGenerationDate"))); }
			set { 
				// Null is rejected before the message is sent, so the date cannot be cleared
				// through this setter.
				if (value == null)
					throw new ArgumentNullException ("value");
				// The NSDate handle is passed as is, with no temporary wrapper to release.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setKeyGenerationDate:"), value.Handle);
			}
		}
		[Export("keyGenerationInProgress")]
		public virtual bool KeyGenerationInProgress { 
			get { return Messaging.bool_objc_msgSend (Handle, Selector.GetHandle ("keyGenerationInProgress")); }
			set { Messaging.void_objc_msgSend_bool (Handle, Selector.GetHandle ("setKeyGenerationInProgress:"), value); }
		}
		[Export("settingsVersion")]
		public virtual int SettingsVersion { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("settingsVersion")); }
			// The version is an int copied straight through in both directions.
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setSettingsVersion:"), value); }
		}
	}
}
