/*
 * Gives a native object that already implements the DTDeviceDelegate protocol a managed
 * IDTDeviceDelegate view, passing ownership of the handle to BaseWrapper.
 */
using System;
using ObjCRuntime;
using Foundation;
using CoreBluetooth;
using UIKit;
using System.Runtime.CompilerServices;

namespace ObveTra.Sdk.iOS {

	// @protocol DTDeviceDelegate <NSObject>
	internal sealed class DTDeviceDelegateWrapper : BaseWrapper, IDTDeviceDelegate {
		public DTDeviceDelegateWrapper (IntPtr handle, bool owns) : base (handle, owns)
		{
		}
	}
}
