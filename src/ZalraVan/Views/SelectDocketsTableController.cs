/*
 * Shows all dockets as a checklist by passing both lists to DocketTableDataSource in CHECKLIST
 * mode. A left button toggles between selecting and deselecting every docket through that source.
 * Done pops from the navigation controller when there is one and otherwise dismisses the modal
 * presentation. Both button handlers are attached on appear and detached on disappear.
 */
using System;

using Foundation;
using UIKit;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views
{
	public class SelectDocketsTableController : UITableViewController
	{
		#region Computed Properties

		public List<Docket> SelectedDockets { get; set; }
		public List<Docket> AllDockets { get; set; }

		UIBarButtonItem done;
		UIBarButtonItem selectAll;
		private EventHandler doneClicked;
		private EventHandler selectAllClicked;
		/// <summary>
		/// True when the next press selects all. It starts true to match the "Select All" title and
		/// flips after each press, so the title names the next action.
		/// </summary>
		private bool isSelectAll = true;
		#endregion

		#region Constructors

		public SelectDocketsTableController (List<Docket> selectedDockets, List<Docket> allDockets) : base (UITableViewStyle.Plain)
		{
			SelectedDockets = selectedDockets;
			AllDockets = allDockets;
		}

		#endregion

		#region Override methods

		public override void ViewDidLoad ()
		{
			Title = "Select Dockets";

			var docketTableDataSource = new DocketTableDataSource(AllDockets, string.Empty, DocketTableDataSource.TABLE_TYPE.CHECKLIST, SelectedDockets);

			TableView.Source = docketTableDataSource;
			TableView.RowHeight = 90;

			base.ViewDidLoad ();

			this.done = new UIBarButtonItem {Title = "Done", Style = UIBarButtonItemStyle.Done};

			this.doneClicked = async (sender, e) =>
			{
				if(this.NavigationController != null)
				{
					this.NavigationController.PopViewController(true);
				}else{
					await this.DismissViewControllerAsync(true);
				}
			};

			this.NavigationItem.RightBarButtonItem = this.done;

			this.selectAll = new UIBarButtonItem {Title = "Select All", Style = UIBarButtonItemStyle.Done};

			this.selectAllClicked = (sender,e) =>
			{
				if(this.isSelectAll)
				{
					docketTableDataSource.SelectAllDockets(this.TableView);
					this.selectAll.Title = "Deselect All";
				}else{
					docketTableDataSource.DeselectAllDockets(this.TableView);
					this.selectAll.Title = "Select All";
				}

				this.isSelectAll = !this.isSelectAll;
			};

			this.NavigationItem.RightBarButtonItem = this.done;
			this.NavigationItem.LeftBarButtonItem = this.selectAll;
			// The back button is hidden, so Done is the way to leave the list.
			this.NavigationItem.HidesBackButton = true;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			this.done.Clicked += this.doneClicked;
			this.selectAll.Clicked += this.selectAllClicked;
		}

		public override void ViewWillDisappear(bool animated)
		{
			base.ViewWillDisappear(animated);

			this.done.Clicked -= this.doneClicked;
			this.selectAll.Clicked -= this.selectAllClicked;
		}

		#endregion
	}
}
