/*
 * Wraps an existing native object that conforms to iHUBDeviceDelegate as a managed
 * IIHUBDeviceDelegate, passing ownership of the handle to BaseWrapper.
 */
using System;
using ObjCRuntime;
using Foundation;
using CoreBluetooth;
using UIKit;
using System.Runtime.CompilerServices;

namespace ObveTra.Sdk.iOS {

	// @protocol iHUBDeviceDelegate <NSObject>
	internal sealed class IHUBDeviceDelegateWrapper : BaseWrapper, IIHUBDeviceDelegate {
		public IHUBDeviceDelegateWrapper (IntPtr handle, bool owns) : base (handle, owns)
		{
		}
	}
}
