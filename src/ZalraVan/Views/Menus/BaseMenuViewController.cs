using UIKit;

namespace ZalraVan.Views.Menus
{
	/// <summary>
	/// A slide menu: a table whose rows are given by a BaseMenuTableViewSource set by the subclass.
	/// </summary>
	public class BaseMenuViewController : UITableViewController
	{
		/// <summary>
		/// A subclass must assign TableView.Source in ViewDidLoad before calling this base, or the
		/// table has no rows.
		/// </summary>
		public BaseMenuViewController (UITableViewStyle tableViewStyle) : base (tableViewStyle)
		{
		}
	}
}
