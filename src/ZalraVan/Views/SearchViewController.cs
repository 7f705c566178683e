/*
 * Filters a fixed list of items by the text in a search field and shows the matches through an
 * ItemTableDataSource of the given table type. The table is built in ViewDidLoad. It is filtered
 * again on each appearance and on each edit of the search field, through an observer that lives
 * only between ViewWillAppear and ViewWillDisappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	/// <summary>
	/// Find Item: the items whose barcode or description holds the text typed, with the item actions of the table type.
	/// </summary>
	public class SearchViewController : BaseViewController
	{
		readonly List<Item> items;
		readonly ItemTableDataSource.TABLE_TYPE tableType;
		ItemTableDataSource itemTableDataSource;
		NSObject searchObserver;

		UITextField SearchTF { get; set; }
		UITableView ItemsTable { get; set; }

		public SearchViewController (List<Item> items, ItemTableDataSource.TABLE_TYPE tableType)
		{
			this.items = items;
			this.tableType = tableType;
			Title = "Find Item";
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				EdgesForExtendedLayout = UIRectEdge.None;

			View.BackgroundColor = UIColor.White;

			SearchTF = new UITextField (new CGRect (10, 10, View.Frame.Width - 20, 30));
			SearchTF.Placeholder = "Barcode or description";
			SearchTF.AutocorrectionType = UITextAutocorrectionType.No;
			SearchTF.AutocapitalizationType = UITextAutocapitalizationType.None;
			SearchTF.ReturnKeyType = UIReturnKeyType.Search;
			SearchTF.ShouldReturn = textField => textField.ResignFirstResponder ();
			View.Add (SearchTF);

			ItemsTable = new UITableView (new CGRect (0, 50, View.Frame.Width, View.Frame.Height - 50));
			ItemsTable.RowHeight = 70;
			// SearchTF was just made and is still empty, so the first list holds every item.
			// Matching reads SearchTF, so the field has to be created before this line.
			itemTableDataSource = new ItemTableDataSource (Matching (), tableType, Title);
			ItemsTable.Source = itemTableDataSource;
			View.Add (ItemsTable);
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			searchObserver = NSNotificationCenter.DefaultCenter.AddObserver (UITextField.TextFieldTextDidChangeNotification, notification => {
				// Text changes in other fields are ignored.
				if (notification.Object == SearchTF) {
					itemTableDataSource.Items = Matching ();
					ItemsTable.ReloadData ();
				}
			});
			itemTableDataSource.Items = Matching ();
			ItemsTable.ReloadData ();
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (searchObserver != null)
				NSNotificationCenter.DefaultCenter.RemoveObserver (searchObserver);
		}

		List<Item> Matching ()
		{
			// An empty or all-blank search matches every item. Otherwise an item matches when its
			// barcode or description contains the trimmed text, ignoring case, so "abc" finds
			// barcode "XABC1". A null barcode or description counts as empty.
			var text = (SearchTF.Text ?? string.Empty).Trim ();
			return items.Where (i => text.Length == 0
				|| (i.Barcode ?? string.Empty).IndexOf (text, StringComparison.OrdinalIgnoreCase) >= 0
				|| (i.Description ?? string.Empty).IndexOf (text, StringComparison.OrdinalIgnoreCase) >= 0).ToList ();
		}
	}
}
