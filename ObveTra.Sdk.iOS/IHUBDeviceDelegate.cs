/*
 * Managed base class for the iHUBDeviceDelegate Objective-C protocol: a subclass overrides
 * OnDataReceived or OnPortStatusChanged to receive data or port status changes. Both base methods
 * throw You_Should_Not_Call_base_In_This_Method, so overrides must not call base, and the
 * constructors mirror those of DTDeviceDelegate.
 */
using System;
using ObjCRuntime;
using Foundation;
using CoreBluetooth;
using UIKit;
using System.Runtime.CompilerServices;
using DTDevices_ApiDefinition;

namespace ObveTra.Sdk.iOS {

	// @protocol iHUBDeviceDelegate <NSObject>
	[Model]
	[Register ("iHUBDeviceDelegate", false)]
	public class IHUBDeviceDelegate : NSObject, IIHUBDeviceDelegate {

		[Export ("dataReceived:")]
		virtual public void OnDataReceived (NSData data)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		/// <summary>
		/// newStatus is an IhubPortStatus value from 0 (disconnected) to 3 (error).
		/// </summary>
		[Export ("portStatusChanged:")]
		virtual public void OnPortStatusChanged (IhubPortStatus newStatus)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("init")]
		public IHUBDeviceDelegate () : base (NSObjectFlag.Empty)
		{
			IsDirectBinding = false;
			InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
		}

		protected IHUBDeviceDelegate (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = false;
		}

		protected internal IHUBDeviceDelegate (IntPtr handle) : base (handle)
		{
			IsDirectBinding = false;
		}
	}
}
