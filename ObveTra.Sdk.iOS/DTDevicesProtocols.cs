// Protocol interfaces and types of the binding that the generator makes from the API definition.
using Foundation;
using ObjCRuntime;

namespace ObveTra.Sdk.iOS {

	// @protocol DTDeviceDelegate <NSObject>
	public interface IDTDeviceDelegate {
	}

	// @protocol iHUBDeviceDelegate <NSObject>
	public interface IIHUBDeviceDelegate {
	}

	// @interface iHUBDevice : NSObject
	[Register ("iHUBDevice", true)]
	public class IHUBDevice : NSObject {
	}

	// @interface DTRFCardInfo : NSObject (public replacement of Structs.cs's API definition)
	[Register ("DTRFCardInfo", true)]
	public class DTRFCardInfo : NSObject {
		/// <summary>
		/// Copy semantics: the native setter stores its own copy, so changing a mutable NSData
		/// after assignment does not alter Uid.
		/// </summary>
		[Export ("UID", ArgumentSemantic.Copy)]
		public virtual NSData Uid { get; set; }
	}
}
