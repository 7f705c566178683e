// Stand-in for the Linea Pro native SDK's objc_msgSend entry points that the DTDevices binding calls:
// no native objects exist here, so "init" returns its receiver and every other message is inert.
using System;
using System.Reflection;

namespace DTDevices_ApiDefinition
{
	static class Messaging
	{
		internal static readonly Assembly this_assembly = typeof(Messaging).Assembly;

		public static IntPtr IntPtr_objc_msgSendSuper(IntPtr receiver, IntPtr selector) => receiver;
		/// <summary>
		/// Object-returning messages give IntPtr.Zero here, where the native call would send the
		/// message and return its result.
		/// </summary>
		public static IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector) => IntPtr.Zero;
		public static IntPtr IntPtr_objc_msgSend_int(IntPtr receiver, IntPtr selector, int arg1) => IntPtr.Zero;
		public static int int_objc_msgSend(IntPtr receiver, IntPtr selector) => 0;
		public static int int_objc_msgSend_int(IntPtr receiver, IntPtr selector, int arg1) => 0;
		public static bool bool_objc_msgSend(IntPtr receiver, IntPtr selector) => false;
		public static float float_objc_msgSend(IntPtr receiver, IntPtr selector) => 0;
		public static char Char_objc_msgSend(IntPtr receiver, IntPtr selector) => '\0';
		public static void void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) { }
		public static void void_objc_msgSend_int(IntPtr receiver, IntPtr selector, int arg1) { }
		public static void void_objc_msgSend_bool(IntPtr receiver, IntPtr selector, bool arg1) { }
		public static void void_objc_msgSend_float(IntPtr receiver, IntPtr selector, float arg1) { }
		public static void void_objc_msgSend_Char(IntPtr receiver, IntPtr selector, char arg1) { }
	}
}
