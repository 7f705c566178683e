// Stand-in for Xam.Plugins.Settings (Refractored.Xam.Settings): typed values kept in NSUserDefaults.StandardUserDefaults, synchronized on each write.
using System;
using Foundation;
using Refractored.Xam.Settings.Abstractions;

namespace Refractored.Xam.Settings
{
	public static class CrossSettings
	{
		public static ISettings Current { get; } = new SettingsImplementation();
	}

	class SettingsImplementation : ISettings
	{
		readonly object locker = new object();

		static Type TypeOf<T>()
		{
			return Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		}

		public T GetValueOrDefault<T>(string key, T defaultValue)
		{
			lock (locker)
			{
				var defaults = NSUserDefaults.StandardUserDefaults;
				if (defaults.ValueForKey(new NSString(key)) == null)
					return defaultValue;
				// Only String, Boolean, Int32 and Double work here, nullable ones by their base
				// type; the plugin also stores Int64, Single, Decimal, DateTime and Guid.
				switch (Type.GetTypeCode(TypeOf<T>()))
				{
					case TypeCode.String: return (T)(object)defaults.StringForKey(key);
					case TypeCode.Boolean: return (T)(object)defaults.BoolForKey(key);
					case TypeCode.Int32: return (T)(object)(int)defaults.IntForKey(key);
					case TypeCode.Double: return (T)(object)defaults.DoubleForKey(key);
					default: throw new ArgumentException("Value of type " + typeof(T).Name + " is not supported.");
				}
			}
		}

		public bool AddOrUpdateValue<T>(string key, T value)
		{
			lock (locker)
			{
				var defaults = NSUserDefaults.StandardUserDefaults;
				if (value == null)
					defaults.RemoveObject(key);
				else
					switch (Type.GetTypeCode(TypeOf<T>()))
					{
						case TypeCode.String: defaults.SetString((string)(object)value, key); break;
						case TypeCode.Boolean: defaults.SetBool((bool)(object)value, key); break;
						case TypeCode.Int32: defaults.SetInt((int)(object)value, key); break;
						case TypeCode.Double: defaults.SetDouble((double)(object)value, key); break;
						default: throw new ArgumentException("Value of type " + typeof(T).Name + " is not supported.");
					}
				defaults.Synchronize();
			}
			return true;
		}
	}
}
