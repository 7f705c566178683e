// Stand-in for Xamarin.iOS ObjCRuntime: handle lookups over NSObject's handle table, class/selector handles as interned numbers.
using System;
using System.Collections.Generic;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public enum ArgumentSemantic { None = -1, Assign = 0, Copy = 1, Retain = 2, Weak = Assign, Strong = Retain }

	public static class Runtime
	{
		// Nothing to bring up: the network is there, so the callback gets no error.
		public static void StartWWAN(Uri uri, Action<Exception> callback) => callback(null);

		public static NSObject GetNSObject(IntPtr ptr) => NSObject.Lookup(ptr);

		// A handle not in the table gets a managed wrapper made through the type's (IntPtr) constructor, as Xamarin does.
		public static T GetNSObject<T>(IntPtr ptr) where T : NSObject
		{
			if (ptr == IntPtr.Zero) return null;
			if (NSObject.Lookup(ptr) is T found) return found;
			var ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
			return (T)ctor?.Invoke(new object[] { ptr });
		}
	}

	public class Class
	{
		static readonly Dictionary<string, IntPtr> handles = new Dictionary<string, IntPtr>();

		public static IntPtr GetHandle(string name)
		{
			lock (handles)
			{
				if (!handles.TryGetValue(name, out var h))
					handles[name] = h = NSObject.NewHandle();
				return h;
			}
		}
	}

	public class Selector
	{
		public static IntPtr GetHandle(string name) => Class.GetHandle("@selector:" + name);
	}

	public abstract class BaseWrapper : NSObject
	{
		public BaseWrapper(IntPtr handle, bool owns) : base(handle) { }
	}
}
