/*
 * Shows every docket through a DocketsToPayTableDataSource that is also given the selected list,
 * with Done and a Select All toggle in the navigation bar. The two handlers are built once in
 * ViewDidLoad. They are attached on each appearance and detached on each disappearance, so each
 * fires once per tap while the view is shown. The back button is hidden, which leaves Done as the
 * way out.
 */
using System;
using System.Collections.Generic;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
	/// <summary>
	/// Ticks the dockets a payment is for; Done goes back and runs the done action.
	/// </summary>
	public class SelectDocketsToPayTableController : UITableViewController
	{
		#region Fields
		List<Docket> selectedDockets;
		List<Docket> allDockets;
		UIBarButtonItem done;
		UIBarButtonItem selectAll;
		private EventHandler doneClicked;
		private EventHandler selectAllClicked;
		/// <summary>
		/// True while the left button offers Select All; each tap flips it.
		/// </summary>
		private bool isSelectAll = true;
		private Action doneAction;
		#endregion

		#region Constructors

		public SelectDocketsToPayTableController (List<Docket> selectedDockets, List<Docket> allDockets, Action doneAction) : base (UITableViewStyle.Plain)
		{
			this.selectedDockets = selectedDockets;
			this.allDockets = allDockets;
			this.doneAction = doneAction;
		}

		#endregion

		#region Override methods

		public override void ViewDidLoad ()
		{
			Title = "Select Dockets to Pay";

			var docketsToPayTableDataSource = new DocketsToPayTableDataSource(allDockets, true, selectedDockets, UITableViewCellStyle.Value1, false);

			TableView.Source = docketsToPayTableDataSource;
			TableView.RowHeight = 44;

			base.ViewDidLoad ();

			this.done = new UIBarButtonItem {Title = "Done", Style = UIBarButtonItemStyle.Done};

			this.doneClicked = (sender, e) =>
			{
				// Pops this screen first, then runs doneAction when one was given.
				this.NavigationController.PopViewController(true);
				if (this.doneAction != null)
					this.doneAction();
			};

			this.selectAll = new UIBarButtonItem {Title = "Select All", Style = UIBarButtonItemStyle.Done};

			this.selectAllClicked = (sender,e) =>
			{
				// The first tap selects every docket and relabels the button Deselect All; the
				// next tap deselects all and restores Select All.
				if(this.isSelectAll)
				{
					docketsToPayTableDataSource.SelectAllDockets(this.TableView);
					this.selectAll.Title = "Deselect All";
				}else{
					docketsToPayTableDataSource.DeselectAllDockets(this.TableView);
					this.selectAll.Title = "Select All";
				}

				this.isSelectAll = !this.isSelectAll;
			};

			this.NavigationItem.RightBarButtonItem = this.done;
			this.NavigationItem.LeftBarButtonItem = this.selectAll;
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
