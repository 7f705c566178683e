// Stand-in for Xamarin.iOS Foundation collections (NSArray, NSDictionary, NSMutableDictionary, NSSet) and Apple XML property lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Foundation
{
	public class NSArray : NSObject
	{
		internal readonly List<NSObject> Items;

		public NSArray() { Items = new List<NSObject>(); }
		internal NSArray(IEnumerable<NSObject> items) { Items = items.ToList(); }

		public nuint Count => (nuint)Items.Count;
		public IntPtr ValueAt(nuint index) => Items[(int)index]?.Handle ?? IntPtr.Zero;

		public static NSArray FromNSObjects(params NSObject[] items) => new NSArray(items);
		public static T[] FromArray<T>(NSArray weakArray) where T : NSObject => weakArray?.Items.Cast<T>().ToArray();
		public static T[] ArrayFromHandle<T>(IntPtr handle) where T : NSObject => FromArray<T>(Lookup(handle) as NSArray);
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<NSObject, NSObject> Map = new Dictionary<NSObject, NSObject>();
		internal readonly List<NSObject> Order = new List<NSObject>();

		public NSDictionary() { }
		public NSDictionary(string path) : this(PropertyList.Read(path) as NSDictionary, true) { }
		public NSDictionary(NSUrl url) : this(url.Path) { }
		internal NSDictionary(NSDictionary from, bool copy)
		{
			if (from == null) throw new ArgumentException("not a property list dictionary");
			foreach (var k in from.Order) Set(k, from.Map[k]);
		}

		/// <summary>
		/// Only XML property lists are read and a malformed file throws, whereas Foundation also
		/// reads binary ones and gives null on failure.
		/// </summary>
		public static NSDictionary FromFile(string path) => File.Exists(path) ? PropertyList.Read(path) as NSDictionary : null;

		internal void Set(NSObject key, NSObject value)
		{
			if (!Map.ContainsKey(key)) Order.Add(key);
			Map[key] = value;
		}

		internal void Unset(NSObject key)
		{
			if (Map.Remove(key)) Order.Remove(key);
		}

		public nuint Count => (nuint)Map.Count;
		public bool ContainsKey(NSObject key) => Map.ContainsKey(key);
		public NSObject ObjectForKey(NSObject key) => key != null && Map.TryGetValue(key, out var v) ? v : null;
		public override NSObject ValueForKey(NSString key) => ObjectForKey(key);

		public NSObject this[NSObject key] => ObjectForKey(key);
		public NSObject this[NSString key] => ObjectForKey(key);
		public NSObject this[string key] => ObjectForKey(new NSString(key));
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary() { }

		public override void SetValueForKey(NSObject value, NSString key)
		{
			if (value == null) Unset(key); else Set(key, value);
		}
	}

	public class NSSet : NSObject
	{
		readonly List<NSObject> items;

		public NSSet(params NSObject[] objs) { items = objs.Distinct().ToList(); }

		public nuint Count => (nuint)items.Count;
		public NSObject AnyObject => items.FirstOrDefault();
	}

	// Apple XML property lists <-> NSDictionary/NSArray/NSString/NSNumber/NSDate/NSData.
	internal static class PropertyList
	{
		internal static NSObject Read(string path)
		{
			var root = XDocument.Load(path).Root;
			var first = root.Name == "plist" ? root.Elements().FirstOrDefault() : root;
			return first == null ? null : Parse(first);
		}

		static NSObject Parse(XElement e)
		{
			switch (e.Name.LocalName)
			{
				case "dict":
					var d = new NSMutableDictionary();
					NSObject key = null;
					foreach (var c in e.Elements())
					{
						if (c.Name == "key") key = new NSString(c.Value);
						else d.Set(key, Parse(c));
					}
					return d;
				case "array": return new NSArray(e.Elements().Select(Parse));
				case "string": return new NSString(e.Value);
				case "integer": return new NSNumber(long.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
				case "real": return new NSNumber(double.Parse(e.Value.Trim(), CultureInfo.InvariantCulture));
				case "true": return new NSNumber(true);
				case "false": return new NSNumber(false);
				case "date": return (NSDate)DateTime.Parse(e.Value.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				case "data": return new NSData(Convert.FromBase64String(string.Concat(e.Value.Where(ch => !char.IsWhiteSpace(ch)))));
				default: throw new FormatException("unknown plist element " + e.Name);
			}
		}

		internal static void Write(string path, NSDictionary dict)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var doc = new XDocument(new XDocumentType("plist", "-//Apple//DTD PLIST 1.0//EN", "http://www.apple.com/DTDs/PropertyList-1.0.dtd", null),
				new XElement("plist", new XAttribute("version", "1.0"), ToXml(dict)));
			doc.Save(path);
		}

		static XElement ToXml(NSObject o)
		{
			switch (o)
			{
				case NSDictionary d: return new XElement("dict", d.Order.SelectMany(k => new[] { new XElement("key", k.ToString()), ToXml(d.Map[k]) }));
				case NSArray a: return new XElement("array", a.Items.Select(ToXml));
				case NSNumber n when n.Value is bool b: return new XElement(b ? "true" : "false");
				case NSNumber n when n.Value is double || n.Value is float: return new XElement("real", n.Description);
				case NSNumber n: return new XElement("integer", n.Description);
				case NSDate t: return new XElement("date", ((DateTime)t).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
				case NSData b: return new XElement("data", Convert.ToBase64String(b.Data));
				// Any other object is written as a string of its text, whereas Foundation refuses
				// to write a dictionary holding non-property-list objects.
				default: return new XElement("string", o?.ToString() ?? "");
			}
		}
	}
}
