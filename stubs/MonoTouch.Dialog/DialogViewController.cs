// Stand-in for MonoTouch.Dialog.DialogViewController: a grouped table controller whose Source lists the root's sections and elements
// and hands a selected row to its element.
using Foundation;
using UIKit;

namespace MonoTouch.Dialog
{
	public class DialogViewController : UITableViewController
	{
		readonly bool pushing;

		public DialogViewController(RootElement root, bool pushing) : base(UITableViewStyle.Grouped)
		{
			Root = root;
			this.pushing = pushing;
		}

		/// <summary>
		/// Get-only in this stub, unlike MonoTouch.Dialog, where setting Root swaps in another root
		/// and reloads the table.
		/// </summary>
		public RootElement Root { get; }

		public override void LoadView()
		{
			base.LoadView();
			TableView.Source = new Source(this);
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);
			NavigationItem.HidesBackButton = !pushing;
			if (Root.Caption != null) NavigationItem.Title = Root.Caption;
		}

		class Source : UITableViewSource
		{
			readonly DialogViewController dvc;

			public Source(DialogViewController dvc) { this.dvc = dvc; }

			Element At(NSIndexPath p) => dvc.Root.Sections[p.Section].Elements[p.Row];

			public override nint NumberOfSections(UITableView tableView) => dvc.Root.Sections.Count;
			public override nint RowsInSection(UITableView tableview, nint section) => dvc.Root.Sections[section].Elements.Count;
			public override string TitleForHeader(UITableView tableView, nint section) => dvc.Root.Sections[section].Caption;
			public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath) => At(indexPath).GetCell(tableView);
			public override void RowSelected(UITableView tableView, NSIndexPath indexPath) => At(indexPath).Selected(dvc, tableView, indexPath);
		}
	}
}
