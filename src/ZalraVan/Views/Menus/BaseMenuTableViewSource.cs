using Foundation;
using UIKit;

namespace ZalraVan.Views.Menus
{
	/// <summary>
	/// One section of a fixed number of rows; the subclass fills in each cell and handles its selection.
	/// </summary>
	public class BaseMenuTableViewSource : UITableViewSource
	{
		/// <summary>
		/// Every row in a menu table shares this identifier, so a dequeued cell can arrive still
		/// holding another row's image and text.
		/// </summary>
		const string CELL_IDENTIFIER = "MenuCell";

		readonly int rowCount;

		public BaseMenuTableViewSource (int rowCount)
		{
			this.rowCount = rowCount;
		}

		public override nint RowsInSection (UITableView tableview, nint section)
		{
			return rowCount;
		}

		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{
			// A new cell is made only when the table has none to reuse. Because a reused cell
			// keeps its old content, subclasses set both image and text for every row they draw.
			return tableView.DequeueReusableCell (CELL_IDENTIFIER) ?? new UITableViewCell (UITableViewCellStyle.Default, CELL_IDENTIFIER);
		}
	}
}
