// Stand-in for Xamarin.iOS UIKit table views: ReloadData asks the source for sections, rows, cells and header titles and keeps them,
// so CellAt and VisibleCells answer as after a real layout (a table with a new Source loads when it appears or is first asked);
// rows are laid out RowHeight apart for IndexPathForRowAtPoint.
// Selecting a row is the caller invoking Source.RowSelected(tableView, indexPath), as UIKit does.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	public class UITableViewSource : NSObject
	{
		public UITableViewSource() { }
		public UITableViewSource(IntPtr handle) : base(handle) { }

		public virtual nint NumberOfSections(UITableView tableView) => 1;
		public virtual nint RowsInSection(UITableView tableview, nint section) => 0;
		public virtual UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) => null;
		public virtual string TitleForHeader(UITableView tableView, nint section) => null;
		public virtual string TitleForFooter(UITableView tableView, nint section) => null;
		public virtual void RowSelected(UITableView tableView, NSIndexPath indexPath) { }
		public virtual void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath) { }
		public virtual bool CanEditRow(UITableView tableView, NSIndexPath indexPath) => true;
		public virtual bool CanMoveRow(UITableView tableView, NSIndexPath indexPath) => false;
		public virtual bool ShouldIndentWhileEditing(UITableView tableView, NSIndexPath indexPath) => true;
		public virtual UITableViewCellEditingStyle EditingStyleForRow(UITableView tableView, NSIndexPath indexPath) => UITableViewCellEditingStyle.Delete;
		public virtual string TitleForDeleteConfirmation(UITableView tableView, NSIndexPath indexPath) => "Delete";
		public virtual void CommitEditingStyle(UITableView tableView, UITableViewCellEditingStyle editingStyle, NSIndexPath indexPath) { }
		public virtual void MoveRow(UITableView tableView, NSIndexPath sourceIndexPath, NSIndexPath destinationIndexPath) { }
	}

	public class UITableView : UIScrollView
	{
		readonly List<List<UITableViewCell>> cells = new List<List<UITableViewCell>>();
		readonly List<string> headers = new List<string>();
		bool loaded;
		int updates;

		public UITableView() { }
		public UITableView(CGRect frame) : base(frame) { }
		public UITableView(CGRect frame, UITableViewStyle style) : base(frame) { Style = style; }
		public UITableView(IntPtr handle) : base(handle) { }

		public UITableViewStyle Style { get; }
		UITableViewSource source;

		public virtual UITableViewSource Source
		{
			get => source;
			set
			{
				source = value;
				loaded = false;
			}
		}
		public virtual nfloat RowHeight { get; set; } = 44;
		public virtual nfloat SectionHeaderHeight { get; set; } = 28;
		public virtual UIView TableHeaderView { get; set; }
		public virtual UIView TableFooterView { get; set; }
		public virtual bool Editing { get; set; }
		public virtual void SetEditing(bool editing, bool animated) => Editing = editing;

		internal void LoadIfNeeded()
		{
			if (!loaded && Source != null) ReloadData();
		}

		public virtual void ReloadData()
		{
			loaded = true;
			cells.Clear();
			headers.Clear();
			if (Source == null) return;
			nint sections = Source.NumberOfSections(this);
			for (nint s = 0; s < sections; s++)
			{
				headers.Add(Source.TitleForHeader(this, s));
				var row = new List<UITableViewCell>();
				cells.Add(row);
				nint rows = Source.RowsInSection(this, s);
				for (nint r = 0; r < rows; r++)
					row.Add(Source.GetCell(this, NSIndexPath.FromRowSection(r, s)));
			}
		}

		// Changed rows are asked for again (all of them, once the outermost updates block ends).
		public virtual void ReloadRows(NSIndexPath[] atIndexPaths, UITableViewRowAnimation withRowAnimation) => Changed();
		public virtual void MoveRow(NSIndexPath fromIndexPath, NSIndexPath toIndexPath) => Changed();
		public virtual void BeginUpdates() => updates++;

		public virtual void EndUpdates()
		{
			if (updates > 0 && --updates == 0) ReloadData();
		}

		void Changed()
		{
			if (updates == 0) ReloadData();
		}

		// Reuse is not kept: every GetCell makes a fresh cell.
		public virtual UITableViewCell DequeueReusableCell(string identifier) => null;

		/// <summary>
		/// Unlike UIKit, which gives null for a row whose cell is off screen, this stub gives the
		/// stored cell for any row in range, however far down it lies; VisibleCells likewise
		/// returns every non-null loaded cell.
		/// </summary>
		public virtual UITableViewCell CellAt(NSIndexPath ns)
		{
			LoadIfNeeded();
			return ns != null && ns.Section < cells.Count && ns.Row < cells[ns.Section].Count ? cells[ns.Section][ns.Row] : null;
		}

		public virtual UITableViewCell[] VisibleCells
		{
			get
			{
				LoadIfNeeded();
				return cells.SelectMany(r => r).Where(c => c != null).ToArray();
			}
		}

		/// <summary>
		/// Unlike UIKit, rows here are packed from y 0 with no room for section headers, the table
		/// header or insets: with RowHeight 44, a point at y 100 gives row 2 counted across
		/// sections, so sections of 2 and 3 rows yield section 1, row 0.
		/// </summary>
		public virtual NSIndexPath IndexPathForRowAtPoint(CGPoint point)
		{
			LoadIfNeeded();
			if (RowHeight <= 0 || point.Y < 0) return null;
			var n = (int)(point.Y / RowHeight);
			for (int s = 0; s < cells.Count; s++)
			{
				if (n < cells[s].Count) return NSIndexPath.FromRowSection(n, s);
				n -= cells[s].Count;
			}
			return null;
		}

		public virtual NSIndexPath IndexPathForCell(UITableViewCell cell)
		{
			LoadIfNeeded();
			for (int s = 0; s < cells.Count; s++)
				if (cells[s].Contains(cell)) return NSIndexPath.FromRowSection(cells[s].IndexOf(cell), s);
			return null;
		}

		public virtual UITableViewHeaderFooterView GetHeaderView(nint section)
		{
			LoadIfNeeded();
			var view = new UITableViewHeaderFooterView();
			view.TextLabel.Text = section < headers.Count ? headers[section] : null;
			return view;
		}

		public virtual void DeselectRow(NSIndexPath indexPath, bool animated) { }

		/// <summary>
		/// Unlike UIKit, ContentOffset is left unchanged.
		/// </summary>
		public virtual void ScrollToRow(NSIndexPath indexPath, UITableViewScrollPosition atScrollPosition, bool animated) { }
	}

	public class UITableViewCell : UIView
	{
		UILabel detail;

		public UITableViewCell() { Init(UITableViewCellStyle.Default); }
		public UITableViewCell(IntPtr handle) : base(handle) { Init(UITableViewCellStyle.Default); }
		/// <summary>
		/// The reuseIdentifier is ignored and the cell keeps no identifier.
		/// </summary>
		public UITableViewCell(UITableViewCellStyle style, string reuseIdentifier) { Init(style); }

		void Init(UITableViewCellStyle style)
		{
			ContentView = new UIView();
			AddSubview(ContentView);
			TextLabel = new UILabel();
			ImageView = new UIImageView();
			if (style != UITableViewCellStyle.Default) detail = new UILabel();
		}

		public virtual UIView ContentView { get; private set; }
		public virtual UILabel TextLabel { get; private set; }
		public virtual UILabel DetailTextLabel => detail;
		public virtual UIImageView ImageView { get; private set; }
		public virtual UITableViewCellAccessory Accessory { get; set; }
	}

	public class UITableViewHeaderFooterView : UIView
	{
		public UITableViewHeaderFooterView() { }
		public UITableViewHeaderFooterView(IntPtr handle) : base(handle) { }
		public UILabel TextLabel { get; } = new UILabel();
	}
}
