// Stand-in for Xamarin.iOS UIKit nib loading: reads <Name>.xib (Interface Builder XML) from the bundle folder, creates the views,
// sets [Outlet] properties and wires [Action] methods as the connections say. No geometry or constraints are read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;

namespace UIKit
{
	public class UINib : NSObject
	{
		/// <summary>
		/// Both the name and the bundle are dropped in this stub, whereas UIKit's UINib keeps them
		/// to instantiate that nib's contents later.
		/// </summary>
		public static UINib FromName(string name, NSBundle bundleOrNil) => new UINib();
	}

	internal static class NibLoader
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<string, Type> elements = new Dictionary<string, Type>
		{
			["view"] = typeof(UIView), ["label"] = typeof(UILabel), ["textField"] = typeof(UITextField), ["textView"] = typeof(UITextView),
			["button"] = typeof(UIButton), ["tableView"] = typeof(UITableView), ["scrollView"] = typeof(UIScrollView),
			["imageView"] = typeof(UIImageView), ["segmentedControl"] = typeof(UISegmentedControl), ["pickerView"] = typeof(UIPickerView),
			["switch"] = typeof(UISwitch), ["toolbar"] = typeof(UIToolbar),
			["mapView"] = typeof(MapKit.MKMapView), ["tableViewCell"] = typeof(UITableViewCell), ["barButtonItem"] = typeof(UIBarButtonItem),
			["webView"] = typeof(UIWebView),
		};

		static Dictionary<string, Type> registered;
		static int scanned;

		// The [Register("name")] class in the loaded assemblies (entry assembly first).
		internal static Type FindType(string name)
		{
			var loaded = AppDomain.CurrentDomain.GetAssemblies();
			if (registered == null || scanned != loaded.Length)
			{
				var map = new Dictionary<string, Type>();
				scanned = loaded.Length;
				foreach (var t in loaded.OrderBy(a => a == Assembly.GetEntryAssembly() ? 0 : 1).SelectMany(Types))
				{
					var reg = t.GetCustomAttribute<RegisterAttribute>(false)?.Name;
					if (reg != null && !map.ContainsKey(reg)) map[reg] = t;
				}
				registered = map;
			}
			return registered.TryGetValue(name, out var found) ? found : null;
		}

		static IEnumerable<Type> Types(Assembly a)
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		}

		internal static List<NSObject> Load(string name, NSBundle bundle, NSObject owner)
		{
			var path = Path.Combine(bundle.BundlePath, name + ".xib");
			if (!File.Exists(path))
				path = Directory.EnumerateFiles(bundle.BundlePath, name + ".xib", SearchOption.AllDirectories).FirstOrDefault()
					?? throw new InvalidOperationException("Could not load NIB in bundle: '" + bundle.BundlePath + "' with name '" + name + "'");
			var root = XDocument.Load(path).Root;
			var objects = root.Element("objects") ?? root;
			var ids = new Dictionary<string, NSObject>();
			var wiring = new List<(NSObject Source, XElement Connections)>();
			var top = new List<NSObject>();
			foreach (var e in objects.Elements())
			{
				if (e.Name.LocalName == "placeholder")
				{
					if ((string)e.Attribute("placeholderIdentifier") == "IBFilesOwner" && owner != null)
					{
						ids[(string)e.Attribute("id") ?? "-1"] = owner;
						if (e.Element("connections") != null) wiring.Add((owner, e.Element("connections")));
					}
					continue;
				}
				var o = Create(e, ids, wiring);
				if (o != null) top.Add(o);
			}
			foreach (var (source, connections) in wiring)
				Connect(source, connections, ids);
			return top;
		}

		static NSObject Create(XElement e, Dictionary<string, NSObject> ids, List<(NSObject, XElement)> wiring)
		{
			// Elements not in this table yield no object in this stub, and neither do their
			// subviews or connections, whereas a real nib instantiates every archived object.
			if (!elements.TryGetValue(e.Name.LocalName, out var type)) return null;
			var custom = (string)e.Attribute("customClass");
			if (custom != null)
				type = FindType(custom) ?? throw new InvalidOperationException("Unknown class " + custom + " in Interface Builder file");
			var o = (NSObject)UIApplication.Create(type, true);
			var id = (string)e.Attribute("id");
			if (id != null) ids[id] = o;
			Apply(o, e);

			var holder = o as UIView;
			if (o is UITableViewCell cell)
			{
				holder = cell.ContentView;
				var content = e.Elements().FirstOrDefault(c => (string)c.Attribute("key") == "contentView");
				if (content != null)
				{
					if ((string)content.Attribute("id") != null) ids[(string)content.Attribute("id")] = cell.ContentView;
					AddSubviews(cell.ContentView, content, ids, wiring);
				}
			}
			if (holder != null) AddSubviews(holder, e, ids, wiring);
			if (o is UIToolbar toolbar && e.Element("items") != null)
				toolbar.Items = e.Element("items").Elements().Select(i => Create(i, ids, wiring)).OfType<UIBarButtonItem>().ToArray();
			if (e.Element("connections") != null) wiring.Add((o, e.Element("connections")));
			return o;
		}

		static void AddSubviews(UIView parent, XElement e, Dictionary<string, NSObject> ids, List<(NSObject, XElement)> wiring)
		{
			foreach (var child in e.Element("subviews")?.Elements() ?? Enumerable.Empty<XElement>())
				if (Create(child, ids, wiring) is UIView v) parent.AddSubview(v);
		}

		static void Apply(NSObject o, XElement e)
		{
			var text = (string)e.Attribute("text") ?? (string)e.Elements("string").FirstOrDefault(s => (string)s.Attribute("key") == "text");
			var title = (string)e.Attribute("title") ?? (string)e.Elements("state").FirstOrDefault(s => (string)s.Attribute("key") == "normal")?.Attribute("title");
			var placeholder = (string)e.Attribute("placeholder");
			switch (o)
			{
				case UILabel l: l.Text = text; break;
				case UITextField f: f.Text = text ?? ""; f.Placeholder = placeholder; break;
				case UITextView v: v.Text = text ?? ""; break;
				case UIButton b:
					if (title != null) b.SetTitle(title, UIControlState.Normal);
					var image = (string)e.Elements("state").FirstOrDefault(s => (string)s.Attribute("key") == "normal")?.Attribute("image");
					if (image != null) b.SetImage(UIImage.FromBundle(image), UIControlState.Normal);
					break;
				case UIBarButtonItem i: i.Title = title; break;
				case UISegmentedControl s:
					if (int.TryParse((string)e.Attribute("selectedSegmentIndex"), out var sel)) s.SelectedSegment = sel;
					break;
			}
		}

		static void Connect(NSObject source, XElement connections, Dictionary<string, NSObject> ids)
		{
			foreach (var outlet in connections.Elements("outlet"))
			{
				var property = (string)outlet.Attribute("property");
				if (!ids.TryGetValue((string)outlet.Attribute("destination"), out var target)) continue;
				SetOutlet(source, property, target);
			}
			foreach (var action in connections.Elements("action"))
			{
				var selector = (string)action.Attribute("selector");
				if (!ids.TryGetValue((string)action.Attribute("destination") ?? "-1", out var target)) continue;
				var method = FindAction(target.GetType(), selector)
					?? throw new InvalidOperationException(target.GetType().Name + " has no [Action(\"" + selector + "\")] method");
				Action<NSObject> invoke = sender => method.Invoke(target, method.GetParameters().Length == 0 ? null : new object[] { sender });
				if (source is UIControl control)
				{
					var kind = (string)action.Attribute("eventType") ?? "touchUpInside";
					control.AddTarget(invoke, (UIControlEvent)Enum.Parse(typeof(UIControlEvent), kind, true));
				}
				else if (source is UIBarButtonItem item)
					item.Actions.Add(invoke);
			}
		}

		static void SetOutlet(NSObject source, string name, NSObject value)
		{
			for (var t = source.GetType(); t != null; t = t.BaseType)
			{
				var p = t.GetProperty(name, All) ?? t.GetProperties(All).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && x.CanWrite);
				if (p != null && p.CanWrite)
				{
					p.SetValue(source, value);
					return;
				}
				var f = t.GetField(name, All);
				if (f != null)
				{
					f.SetValue(source, value);
					return;
				}
			}
			// This stub throws InvalidOperationException with UIKit's message, whereas iOS raises
			// an Objective-C NSUnknownKeyException.
			throw new InvalidOperationException("[" + source.GetType().Name + " setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key " + name + ".");
		}

		static MethodInfo FindAction(Type type, string selector)
		{
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(All))
					if (m.GetCustomAttribute<ActionAttribute>()?.MessageName == selector || m.GetCustomAttribute<ExportAttribute>()?.Selector == selector)
						return m;
			return null;
		}
	}
}
