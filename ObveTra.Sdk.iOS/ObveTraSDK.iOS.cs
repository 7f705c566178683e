/*
 * Exposes the Objective-C classes DTCAKeyInfo and DTKeyInfo to C# as NSObject subclasses whose
 * properties forward straight to the native object. Each getter and setter looks up a selector by
 * name and sends it to the wrapped Handle through the shared Messaging helpers. Nothing is cached
 * on the managed side, so every read reflects the current native state. Each type resolves its
 * native class handle once and returns it through ClassHandle. Instances wrap an existing native
 * handle or come through the NSObjectFlag constructor path.
 */
namespace ObveTra.Sdk.iOS {
	[Foundation.RegisterAttribute("DTCAKeyInfo", true)]
	public class DTCAKeyInfo : Foundation.NSObject {
		public override System.IntPtr ClassHandle { get { return class_ptr; } }

		protected DTCAKeyInfo (Foundation.NSObjectFlag t) : base (t)
		{
			// IsDirectBinding is true only when the concrete runtime type sits in the same
			// assembly as Messaging. A subclass declared in another assembly gets false, which
			// lets NSObject tell a plain wrapper from a managed subclass.
			base.IsDirectBinding = base.GetType ().Assembly == DTDevices_ApiDefinition.Messaging.this_assembly;
		}

		protected internal DTCAKeyInfo (System.IntPtr handle) : base (handle)
		{
			base.IsDirectBinding = base.GetType ().Assembly == DTDevices_ApiDefinition.Messaging.this_assembly;
		}

		public virtual int KeyIndex {
			[Foundation.ExportAttribute ("keyIndex")]
			get { return DTDevices_ApiDefinition.Messaging.int_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("keyIndex")); }
			[Foundation.ExportAttribute ("setKeyIndex:")]
			set { DTDevices_ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, ObjCRuntime.Selector.GetHandle ("setKeyIndex:"), value); }
		} 

		public virtual int ModuleLength {
			[Foundation.ExportAttribute ("moduleLength")]
			get { return DTDevices_ApiDefinition.Messaging.int_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("moduleLength")); }
			[Foundation.ExportAttribute ("setModuleLength:")]
			set { DTDevices_ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, ObjCRuntime.Selector.GetHandle ("setModuleLength:"), value); }
		} 

		public virtual Foundation.NSData Ridi {
			[Foundation.ExportAttribute ("RIDI", ObjCRuntime.ArgumentSemantic.Copy)]
			get {
				// GetNSObject wraps the returned pointer in a managed NSData, and a zero pointer
				// comes back as null. Ridi can therefore read as null even though its setter
				// refuses null.
				Foundation.NSData ret = ObjCRuntime.Runtime.GetNSObject<Foundation.NSData> (DTDevices_ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("RIDI")));
				return ret;
			}
            [Foundation.ExportAttribute ("setRIDI:", ObjCRuntime.ArgumentSemantic.Copy)]
			set { 
				// Null is rejected before messaging because value.Handle would otherwise fault. As
				// a result, this setter cannot clear the native property.
				if (value == null)
					throw new System.ArgumentNullException ("value");
				DTDevices_ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, ObjCRuntime.Selector.GetHandle ("setRIDI:"), value.Handle);
			}
		} 

		/// <summary>
		/// Resolved once, when the type's static fields initialize, and shared by every instance.
		/// </summary>
		private static readonly System.IntPtr class_ptr = ObjCRuntime.Class.GetHandle ("DTCAKeyInfo");
	}

	[Foundation.RegisterAttribute("DTKeyInfo", true)]
	public class DTKeyInfo : Foundation.NSObject {
		public override System.IntPtr ClassHandle { get { return class_ptr; } }

		protected DTKeyInfo (Foundation.NSObjectFlag t) : base (t)
		{
			base.IsDirectBinding = base.GetType ().Assembly == DTDevices_ApiDefinition.Messaging.this_assembly;
		}

		protected internal DTKeyInfo (System.IntPtr handle) : base (handle)
		{
			base.IsDirectBinding = base.GetType ().Assembly == DTDevices_ApiDefinition.Messaging.this_assembly;
		}

		public virtual Foundation.NSData CheckValue {
			[Foundation.ExportAttribute ("checkValue", ObjCRuntime.ArgumentSemantic.Copy)]
			get {
				Foundation.NSData ret = ObjCRuntime.Runtime.GetNSObject<Foundation.NSData> (DTDevices_ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("checkValue")));
				return ret;
			}
            [Foundation.ExportAttribute ("setCheckValue:", ObjCRuntime.ArgumentSemantic.Copy)]
			set { 
				if (value == null)
					throw new System.ArgumentNullException ("value");
				DTDevices_ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, ObjCRuntime.Selector.GetHandle ("setCheckValue:"), value.Handle);
			}
		} 

		public virtual char Mode {
			[Foundation.ExportAttribute ("mode")]
			get { return DTDevices_ApiDefinition.Messaging.Char_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("mode")); }
			[Foundation.ExportAttribute ("setMode:")]
			set { DTDevices_ApiDefinition.Messaging.void_objc_msgSend_Char (this.Handle, ObjCRuntime.Selector.GetHandle ("setMode:"), value); }
		} 

		public virtual int Type {
			[Foundation.ExportAttribute ("type")]
			get { return DTDevices_ApiDefinition.Messaging.int_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("type")); }
			[Foundation.ExportAttribute ("setType:")]
			set { DTDevices_ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, ObjCRuntime.Selector.GetHandle ("setType:"), value); }
		} 

		public virtual string Usage {
			[Foundation.ExportAttribute ("usage", ObjCRuntime.ArgumentSemantic.Copy)]
			get {
				// FromHandle turns the returned native string pointer into a managed string, or
				// null for a zero pointer.
				return Foundation.NSString.FromHandle (DTDevices_ApiDefinition.Messaging.IntPtr_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("usage")));
			}
            [Foundation.ExportAttribute ("setUsage:", ObjCRuntime.ArgumentSemantic.Copy)]
			set { 
				if (value == null)
					throw new System.ArgumentNullException ("value");
				// The managed string becomes a temporary native NSString that is released right
				// after the call. The export declares copy semantics, so the native side is
				// expected to keep its own copy once ns1 is released.
				System.IntPtr ns1 = Foundation.NSString.CreateNative (value);
				DTDevices_ApiDefinition.Messaging.void_objc_msgSend_IntPtr (this.Handle, ObjCRuntime.Selector.GetHandle ("setUsage:"), ns1);
				Foundation.NSString.ReleaseNative (ns1);
			}
		} 

		public virtual int Version {
			[Foundation.ExportAttribute ("version")]
			get { return DTDevices_ApiDefinition.Messaging.int_objc_msgSend (this.Handle, ObjCRuntime.Selector.GetHandle ("version")); }
			[Foundation.ExportAttribute ("setVersion:")]
			set { DTDevices_ApiDefinition.Messaging.void_objc_msgSend_int (this.Handle, ObjCRuntime.Selector.GetHandle ("setVersion:"), value); }
		} 

		/// <summary>
		/// Like the class handle above, this is resolved once per type and backs ClassHandle for
		/// all DTKeyInfo instances.
		/// </summary>
		private static readonly System.IntPtr class_ptr = ObjCRuntime.Class.GetHandle ("DTKeyInfo");
	}
}
