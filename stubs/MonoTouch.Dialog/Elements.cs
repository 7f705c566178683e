// Stand-in for MonoTouch.Dialog: elements in sections under a root, shown by DialogViewController as table rows;
// selecting a row (Source.RowSelected, as UIKit does) runs the element's Selected: a StringElement's action, an HtmlElement's web page.
using System;
using System.Collections;
using System.Collections.Generic;
using Foundation;
using UIKit;

namespace MonoTouch.Dialog
{
	public class Element
	{
		public Element(string caption) { Caption = caption; }

		public string Caption { get; set; }

		public virtual UITableViewCell GetCell(UITableView tv)
		{
			var cell = new UITableViewCell(UITableViewCellStyle.Default, GetType().Name);
			cell.TextLabel.Text = Caption;
			return cell;
		}

		public virtual void Selected(DialogViewController dvc, UITableView tableView, NSIndexPath path) { }
	}

	public class StringElement : Element
	{
		readonly Action tapped;

		public StringElement(string caption, string value) : base(caption) { Value = value; }
		public StringElement(string caption, Action tapped) : base(caption) { this.tapped = tapped; }

		public string Value { get; set; }

		public override UITableViewCell GetCell(UITableView tv)
		{
			// Always makes a new cell; MonoTouch.Dialog's StringElement first asks
			// tv.DequeueReusableCell for one of its key and makes one only when none is free.
			var cell = new UITableViewCell(Value == null ? UITableViewCellStyle.Default : UITableViewCellStyle.Value1, "StringElement");
			cell.TextLabel.Text = Caption;
			if (cell.DetailTextLabel != null) cell.DetailTextLabel.Text = Value;
			return cell;
		}

		public override void Selected(DialogViewController dvc, UITableView tableView, NSIndexPath path)
		{
			tapped?.Invoke();
			tableView.DeselectRow(path, true);
		}
	}

	public class HtmlElement : Element
	{
		readonly NSUrl url;

		public HtmlElement(string caption, string url) : base(caption) { this.url = new NSUrl(url); }

		public override UITableViewCell GetCell(UITableView tv)
		{
			var cell = base.GetCell(tv);
			cell.Accessory = UITableViewCellAccessory.DisclosureIndicator;
			return cell;
		}

		public override void Selected(DialogViewController dvc, UITableView tableView, NSIndexPath path)
		{
			var vc = new UIViewController();
			var web = new UIWebView(UIScreen.MainScreen.Bounds);
			web.LoadRequest(new NSUrlRequest(url));
			vc.View.AddSubview(web);
			dvc.NavigationController?.PushViewController(vc, true);
		}
	}

	public class Section : Element, IEnumerable<Element>
	{
		internal readonly List<Element> Elements = new List<Element>();

		public Section() : base(null) { }

		public void Add(Element element) => Elements.Add(element);
		public IEnumerator<Element> GetEnumerator() => Elements.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public class RootElement : Element, IEnumerable<Section>
	{
		internal readonly List<Section> Sections = new List<Section>();

		public RootElement(string caption) : base(caption) { }

		/// <summary>
		/// Only adds to the list here; MonoTouch.Dialog also inserts the section into the table
		/// when the root is already shown.
		/// </summary>
		public void Add(Section section) => Sections.Add(section);
		public IEnumerator<Section> GetEnumerator() => Sections.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
