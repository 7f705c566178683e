// Stand-in for Xamarin.iOS Foundation services: NSUserDefaults (a plist in $HOME/Library/Preferences), NSBundle (the program's folder),
// NSTimer (fired on the main loop), NSNotificationCenter, NSDateFormatter and NSTimeZone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Foundation
{
	/// <summary>
	/// Keeps Foundation state in process memory. User defaults load a property list once, on the
	/// first read of StandardUserDefaults, and answer each key from values set in this run or
	/// loaded from the file, falling back to registered defaults; Synchronize writes back only the
	/// set values, never the registered ones. Timers use a thread-pool timer that posts their
	/// action to the main loop once. Notifications go straight to every observer whose name
	/// matches, or whose name is null, on the posting thread.
	/// </summary>
	public class NSUserDefaults : NSObject
	{
		static NSUserDefaults standard;
		readonly string file;
		readonly NSMutableDictionary values = new NSMutableDictionary();
		readonly NSMutableDictionary registered = new NSMutableDictionary();

		NSUserDefaults(string file)
		{
			this.file = file;
			if (File.Exists(file) && PropertyList.Read(file) is NSDictionary d)
				foreach (var k in d.Order) values.Set(k, d.Map[k]);
		}

		public static NSUserDefaults StandardUserDefaults
		{
			get
			{
				lock (typeof(NSUserDefaults))
					return standard ??= new NSUserDefaults(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Preferences", "NSUserDefaults.plist"));
			}
		}

		// Saves and forgets the standard defaults: the next use reads them again from the file (under the current HOME).
		public static void ResetStandardUserDefaults()
		{
			lock (typeof(NSUserDefaults))
			{
				standard?.Synchronize();
				standard = null;
			}
		}

		NSObject Get(string key)
		{
			lock (values)
				return values.ObjectForKey(new NSString(key)) ?? registered.ObjectForKey(new NSString(key));
		}

		void Put(string key, NSObject value)
		{
			lock (values)
				values.SetValueForKey(value, new NSString(key));
		}

		public override NSObject ValueForKey(NSString key) => Get(key);
		public void RemoveObject(string key) => Put(key, null);

		public string StringForKey(string key) => Get(key) is NSObject v && (v is NSString || v is NSNumber) ? v.ToString() : null;

		public bool BoolForKey(string key)
		{
			switch (Get(key))
			{
				case NSNumber n: return n.BoolValue;
				case NSString s: var t = s.ToString().Trim().ToLowerInvariant(); return t == "yes" || t == "true" || (int.TryParse(t, out var i) && i != 0);
				default: return false;
			}
		}

		public nint IntForKey(string key) => (nint)DoubleForKey(key);

		public double DoubleForKey(string key)
		{
			switch (Get(key))
			{
				case NSNumber n: return n.DoubleValue;
				case NSString s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
				default: return 0;
			}
		}

		public void SetString(string value, string defaultName) => Put(defaultName, value == null ? null : new NSString(value));
		public void SetBool(bool value, string defaultName) => Put(defaultName, new NSNumber(value));
		public void SetInt(nint value, string defaultName) => Put(defaultName, new NSNumber(value));
		public void SetDouble(double value, string defaultName) => Put(defaultName, new NSNumber(value));

		public void RegisterDefaults(NSDictionary registrationDictionary)
		{
			lock (values)
				foreach (var k in registrationDictionary.Order) registered.Set(k, registrationDictionary.Map[k]);
		}

		public bool Synchronize()
		{
			lock (values)
				PropertyList.Write(file, values);
			return true;
		}
	}

	public class NSBundle : NSObject
	{
		static NSBundle main;
		NSDictionary info;

		NSBundle(string path) { BundlePath = path; }

		public static NSBundle MainBundle => main ??= new NSBundle(AppContext.BaseDirectory.TrimEnd('/', '\\'));

		public string BundlePath { get; }

		public string PathForResource(string name, string ofType)
		{
			var path = Path.Combine(BundlePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
			return File.Exists(path) || Directory.Exists(path) ? path : null;
		}

		public NSDictionary InfoDictionary => info ??= NSDictionary.FromFile(Path.Combine(BundlePath, "Info.plist")) ?? new NSDictionary();

		// No Localizable.strings is bundled: iOS answers the key itself.
		public string LocalizedString(string key, string comment) => key;

		public NSArray LoadNib(string nibName, NSObject owner, NSDictionary options) => new NSArray(UIKit.NibLoader.Load(nibName, this, owner));
	}

	public class NSNotification : NSObject
	{
		internal NSNotification(string name, NSObject obj, NSDictionary userInfo) { Name = name; Object = obj; UserInfo = userInfo; }
		public string Name { get; }
		public NSObject Object { get; }
		public NSDictionary UserInfo { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		class Observer : NSObject
		{
			internal string Name;
			internal Action<NSNotification> Handler;
		}

		readonly List<Observer> observers = new List<Observer>();

		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();

		public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
		{
			var o = new Observer { Name = aName, Handler = notify };
			lock (observers) observers.Add(o);
			return o;
		}

		public void RemoveObserver(NSObject observer)
		{
			lock (observers) observers.Remove(observer as Observer);
		}

		// Observers run at once on the posting thread, as on iOS.
		public void PostNotificationName(string aName, NSObject anObject, NSDictionary aUserInfo)
		{
			var n = new NSNotification(aName, anObject, aUserInfo);
			Observer[] matching;
			lock (observers) matching = observers.Where(o => o.Name == null || o.Name == aName).ToArray();
			foreach (var o in matching) o.Handler(n);
		}

		public void PostNotificationName(string aName, NSObject anObject) => PostNotificationName(aName, anObject, null);
	}

	public class NSTimer : NSObject
	{
		readonly Action<NSTimer> action;
		Timer timer;
		bool valid = true;

		NSTimer(TimeSpan interval, Action<NSTimer> action)
		{
			if (interval < TimeSpan.Zero) interval = TimeSpan.Zero;
			this.action = action;
			FireDate = NSDate.Now.AddSeconds(interval.TotalSeconds);
			timer = new Timer(_ => MainLoop.Post(Fire), null, interval, Timeout.InfiniteTimeSpan);
		}

		void Fire()
		{
			if (!valid) return;
			Invalidate();
			action(this);
		}

		// Fires once, on the main loop.
		public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => new NSTimer(when, action);

		public NSDate FireDate { get; }

		public void Invalidate()
		{
			valid = false;
			timer?.Dispose();
			timer = null;
		}
	}

	public class NSTimeZone : NSObject
	{
		public static NSTimeZone LocalTimeZone => new NSTimeZone();
	}

	[Flags]
	public enum NSCalendarUnit : ulong { Era = 2, Year = 4, Month = 8, Day = 16, Hour = 32, Minute = 64, Second = 128, Week = 256, Weekday = 512 }

	// Formats in the local time zone.
	public class NSDateFormatter : NSObject
	{
		public string DateFormat { get; set; }

		// The app's only pattern ("HH:mm") reads the same in .NET.
		public string StringFor(NSObject value) =>
			value is NSDate d ? ((DateTime)d).ToLocalTime().ToString(DateFormat, CultureInfo.InvariantCulture) : null;
	}
}
