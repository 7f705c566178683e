/*
 * Wraps the native DTEMVApplication object. It exposes its Aid bytes, label string and integer
 * match criteria as properties that message the native instance on every access, with nothing kept
 * on the managed side.
 */
using System;
using System.Runtime.Versioning;
using DTDevices_ApiDefinition;
using Foundation;
using ObjCRuntime;
namespace ObveTra.Sdk.iOS
{
	[Register("DTEMVApplication", true)]
	public class DTEMVApplication : NSObject
	{
		static readonly IntPtr class_ptr = Class.GetHandle ("DTEMVApplication");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		protected DTEMVApplication(NSObjectFlag t) : base(t)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		protected internal DTEMVApplication(IntPtr handle) : base(handle)
		{
			IsDirectBinding = GetType ().Assembly == Messaging.this_assembly;
		}
		[Export("aid", ArgumentSemantic.Copy)]
		public virtual NSData Aid { 
			// The NSData wrapper comes from Runtime.GetNSObject, which gives null when the native
			// aid is nil.
			get { return Runtime.GetNSObject<NSData>(Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("aid"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The NSData handle is sent directly; unlike the string setter below, no temporary
				// native object is created or released.
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setAid:"), value.Handle);
			}
		}
		[Export("label", ArgumentSemantic.Copy)]
		public virtual string Label { 
			get { return NSString.FromHandle (Messaging.IntPtr_objc_msgSend (Handle, Selector.GetHandle ("label"))); }
			set { 
				if (value == null)
					throw new ArgumentNullException ("value");
				// The temporary native string lives only for the duration of the setLabel: call.
				var nsstring = NSString.CreateNative (value);
				Messaging.void_objc_msgSend_IntPtr (Handle, Selector.GetHandle ("setLabel:"), nsstring);
				NSString.ReleaseNative (nsstring);
			}
		}
		[Export("matchCriteria")]
		public virtual int MatchCriteria { 
			get { return Messaging.int_objc_msgSend (Handle, Selector.GetHandle ("matchCriteria")); }
			// The int is passed through unchanged; no range is enforced on the managed side.
			set { Messaging.void_objc_msgSend_int (Handle, Selector.GetHandle ("setMatchCriteria:"), value); }
		}
	}
}
