// Stand-in for Xamarin.iOS Foundation NSObject, its attributes, NSThread and the main loop: every object gets a unique Handle kept in a handle table.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Foundation
{
	public class NSObjectFlag
	{
		public static readonly NSObjectFlag Empty = null;
	}

	public class NSObject : IDisposable, IEquatable<NSObject>
	{
		static long lastHandle = 0x1000;
		static readonly Dictionary<IntPtr, WeakReference<NSObject>> handles = new Dictionary<IntPtr, WeakReference<NSObject>>();

		public IntPtr Handle { get; private set; }
		protected bool IsDirectBinding { get; set; } = true;

		public NSObject() { Register(IntPtr.Zero); }
		public NSObject(IntPtr handle) { Register(handle); }
		protected NSObject(NSObjectFlag x) { Register(IntPtr.Zero); }

		/// <summary>
		/// Handles are counted up by 8 from 0x1000 and point to nothing, unlike the native pointers
		/// of Xamarin.iOS.
		/// </summary>
		internal static IntPtr NewHandle() => (IntPtr)Interlocked.Add(ref lastHandle, 8);

		void Register(IntPtr handle)
		{
			lock (handles)
			{
				if (Handle != IntPtr.Zero)
					handles.Remove(Handle);
				Handle = handle == IntPtr.Zero ? NewHandle() : handle;
				handles[Handle] = new WeakReference<NSObject>(this);
				if (handles.Count % 4096 == 0)
					foreach (var dead in handles.Where(h => !h.Value.TryGetTarget(out _)).Select(h => h.Key).ToList())
						handles.Remove(dead);
			}
		}

		internal static NSObject Lookup(IntPtr handle)
		{
			lock (handles)
				return handles.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;
		}

		protected void InitializeHandle(IntPtr handle, string initSelector)
		{
			if (handle != IntPtr.Zero)
				Register(handle);
		}

		public virtual IntPtr ClassHandle => ObjCRuntime.Class.GetHandle(GetType().Name);
		public IntPtr SuperHandle => Handle;

		public virtual string Description => "<" + GetType().Name + ": 0x" + Handle.ToString("x") + ">";
		public override string ToString() => Description;

		/// <summary>
		/// Reflects on a C# property of that exact name and gives null when there is none or it is
		/// not an NSObject, whereas Key-Value Coding on iOS throws for an unknown key.
		/// </summary>
		public virtual NSObject ValueForKey(NSString key)
		{
			var p = GetType().GetProperty((string)key);
			return p == null ? null : p.GetValue(this) as NSObject;
		}

		public virtual void SetValueForKey(NSObject value, NSString key)
		{
			var p = GetType().GetProperty((string)key) ?? throw new InvalidOperationException("this class is not key value coding-compliant for the key " + key);
			p.SetValue(this, value);
		}

		public void InvokeOnMainThread(Action action) => MainLoop.Send(action);
		public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);

		public virtual bool Equals(NSObject other) => ReferenceEquals(this, other);
		public override bool Equals(object obj) => obj is NSObject o && Equals(o);
		public override int GetHashCode() => Handle.GetHashCode();

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases nothing and keeps Handle, whereas Xamarin.iOS releases the native object and
		/// sets Handle to zero.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class RegisterAttribute : Attribute
	{
		public string Name { get; }
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, bool isWrapper) { Name = name; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class OutletAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public string MessageName { get; }
		public ActionAttribute(string selector) { MessageName = selector; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public string Selector { get; }
		public ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; }
		public ExportAttribute(string selector) { Selector = selector; }
		public ExportAttribute(string selector, ObjCRuntime.ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public class ModelAttribute : Attribute { }

	public class You_Should_Not_Call_base_In_This_Method : Exception { }

	public class NSThread : NSObject
	{
		[ThreadStatic] static NSThread current;
		public static NSThread Current => current ??= new NSThread();
		public bool IsMainThread => MainLoop.IsMainThread;
	}

	// The main loop that UIApplication.Main runs on its calling thread: posted actions run in order there,
	// and a SynchronizationContext posting to it brings awaits on the main thread back to it.
	// Before the loop runs (a test without UIApplication.Main) every thread counts as the main thread and actions run inline.
	internal static class MainLoop
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static Thread thread;

		internal static bool IsMainThread => thread == null || Thread.CurrentThread == thread;

		internal static void Post(Action action)
		{
			if (thread == null)
				action();
			else
				queue.Add(action);
		}

		internal static void Send(Action action)
		{
			if (IsMainThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				queue.Add(() =>
				{
					try { action(); }
					catch (Exception e) { error = e; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		}

		internal static void Run(Action first)
		{
			thread = Thread.CurrentThread;
			SynchronizationContext.SetSynchronizationContext(new MainContext());
			queue.Add(first);
			// An exception escaping an action ends the program, as an unhandled exception on iOS's main thread does.
			foreach (var action in queue.GetConsumingEnumerable())
				action();
		}

		class MainContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => MainLoop.Send(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
