/*
 * Feeds a single-section table of dockets whose behaviour is set by the TABLE_TYPE given at
 * construction. CHECKLIST rows toggle membership in SelectedDockets and show a checkmark.
 * READ_ONLY rows offer only docket details. LOAD and UNLOAD rows offer load, details and
 * unallocate/transfer actions. Cells are bound to Dockets by row index, so Dockets and the table
 * must be reloaded together whenever the list changes. Loading and removal are handed to the owner
 * through the DocketSelectedToLoad and BeforeDocketsRemoved callbacks, and the header title is
 * recomputed from the current counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;
using UIKit;

using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Views;
using Mivoza.Runtime.Logging;

namespace ZalraVan
{
	/// <summary>
	/// Defines the UI Table Source methods for loading items in Docket Loading. ZalraVan M3.
	/// </summary>
	public class DocketLoadingTableDataSource : UITableViewSource
	{
		public enum TABLE_TYPE { LOAD, UNLOAD, CHECKLIST, READ_ONLY };

		private const string cellIdentifier = "DocketLoadingCellID";

		public List<Docket> Dockets { get; set; }

		List<Docket> selectedDockets;
		/// <summary>
		/// Created on first read, so the first constructor and a null assignment both leave callers
		/// with an empty list rather than null.
		/// </summary>
		public List<Docket> SelectedDockets {
			get {
				if (selectedDockets == null) {
					selectedDockets = new List<Docket> ();
				}
				return selectedDockets;
			}
			set {
				selectedDockets = value;
			}
		}


		public string TableDisplayName { get; set; }
		/// <summary>
		/// Called with the dockets chosen on the transfer screen just before they are removed from
		/// Dockets, so the owner still sees them listed.
		/// </summary>
		public  Action<List<Docket>> BeforeDocketsRemoved { get; set; }

		/// <summary>
		/// Called with the tapped docket when LOAD is chosen from the row action sheet; if unset,
		/// choosing LOAD does nothing.
		/// </summary>
		public Action<Docket> DocketSelectedToLoad { get; set; }

		private TABLE_TYPE type;
		public TABLE_TYPE Type {
			get {
				return type;
			}
			set {
				type = value;
			}
		}
		TableCellFactory<DocketLoadingTableViewCell> factory = new TableCellFactory<DocketLoadingTableViewCell>(cellIdentifier, "DocketLoadingTableViewCell");

		public DocketLoadingTableDataSource(List<Docket> dockets, string tableDisplayName, TABLE_TYPE type)
		{
			this.Dockets = dockets;
			TableDisplayName = tableDisplayName;
			this.type = type;
		}

		/// <summary>
		/// The passed list is stored by reference, so checklist toggles add to and remove from the
		/// caller's own list.
		/// </summary>
		public DocketLoadingTableDataSource(List<Docket> dockets, string tableDisplayName, TABLE_TYPE type, 
			List<Docket> selectedDockets)
		{
			this.Dockets = dockets;
			TableDisplayName = tableDisplayName;
			this.type = type;
			this.SelectedDockets = selectedDockets;
		}

		#region implemented abstract members of UITableViewSource

		public override UITableViewCell GetCell (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			DocketLoadingTableViewCell cell = factory.GetCell(tableView);

			if (cell != null) {
				Docket docket = Dockets[indexPath.Row];
				cell.BindDataToCell(docket);
				// Checklist cells always set the accessory in both branches, so a reused cell
				// never keeps a checkmark from the docket it showed before.
				if (type == TABLE_TYPE.CHECKLIST) {
					if (SelectedDockets.Contains(docket))
					{
						cell.Accessory = UITableViewCellAccessory.Checkmark;
					}
					else
					{
						cell.Accessory = UITableViewCellAccessory.None;
					}
				} else {
					cell.Accessory = UITableViewCellAccessory.DetailButton;
				}

				// Cells are reused, so the long-press recognizer is attached only once per cell.
				// The handler looks up the row at press time with IndexPathForCell instead of
				// capturing indexPath, so a reused cell opens the docket it currently shows.
				if (cell.GestureRecognizers == null || !cell.GestureRecognizers.Any(g => g is UILongPressGestureRecognizer)) {
					var gesture = new UILongPressGestureRecognizer(gestureRecognizer => {
						NSIndexPath currentPath = tableView.IndexPathForCell(cell);
						// Acting only on Began shows one sheet per press, and a null path means
						// the cell is no longer in the table.
						if (gestureRecognizer.State == UIGestureRecognizerState.Began && currentPath != null) {
							Docket currentDocket = Dockets[currentPath.Row];
							//This shows as an Action Sheet with options of Docket Details or Cancel
							UIActionSheet a = new UIActionSheet("Actions");			
							a.Add("Docket Details");
							a.Add("Cancel");
							a.CancelButtonIndex = 1;
							a.Clicked += delegate(object sender, UIButtonEventArgs e) {
								switch(e.ButtonIndex){
									case 0:
										//Go straight to Docket details
										AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(currentDocket), true);
									break;
									case 1:
										tableView.DeselectRow(currentPath, true);
									break;
								}
							};
							a.ShowInView(cell);
						}
					});
					cell.AddGestureRecognizer(gesture);
				}
			}
			return cell;
		}

		public override nint RowsInSection (UITableView tableview, nint section)
		{
			return Dockets.Count;
		}

		public override nint NumberOfSections (UITableView tableView)
		{
			return 1;
		}

		public override string TitleForHeader (UITableView tableView, nint section)
		{
			return GetTitleForTable ();
		}

		/// <summary>
		/// For example, CHECKLIST with 3 of 10 selected gives "3 Docket(s) Selected", LOAD or
		/// UNLOAD with 10 gives "10 Docket(s) Remaining", and READ_ONLY gives "10 Docket(s)".
		/// </summary>
		private string GetTitleForTable()
		{
			if (type == TABLE_TYPE.CHECKLIST)
			{
				return string.Format ("{0} Docket(s) Selected", SelectedDockets.Count);
			} 
			else if (type == TABLE_TYPE.LOAD || type == TABLE_TYPE.UNLOAD)
			{
				return string.Format("{0} Docket(s) Remaining", Dockets.Count);
			}
			else
			{
				return string.Format("{0} Docket(s)", Dockets.Count);
			}
		}

		public override bool CanEditRow (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			return false;
		}

		public override bool CanMoveRow (UITableView tableView, NSIndexPath indexPath)
		{
			return false;
		}

		public override void RowSelected (UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			//This shows an Action Sheet with the actions available for the Docket
			Docket docket = Dockets [indexPath.Row];
			// Stays null for CHECKLIST, which toggles directly with no sheet.
			UIActionSheet a = null; 
			if (type == TABLE_TYPE.READ_ONLY) {
				a = new UIActionSheet("Actions");
				a.Add("Docket Details");
				a.Add("Cancel");
				a.CancelButtonIndex = 1;
				a.Clicked += delegate(object sender, UIButtonEventArgs e) {
					switch(e.ButtonIndex){
						case 0:
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
						break;
						case 1:
							tableView.DeselectRow(indexPath, true);
							Log.LogInfo ("Cancelled pressed");
						break;
						default:
							Log.LogWarn ("Error in handling switch from action sheet");
						break;
					}
				};
			} else if (type == TABLE_TYPE.CHECKLIST) {
				//Let's just toggle the checklist
				ChangeSelection (tableView, indexPath);
			}else {				
				a = new UIActionSheet ("Actions");
				a.Add ("LOAD");
				a.Add ("Docket Details");
				a.Add ("UnAllocate / Transfer");
				a.Add ("Cancel");
				// Button indices follow the Add order: LOAD 0, Docket Details 1, UnAllocate 2,
				// Cancel 3. The switch cases must match that order.
				a.CancelButtonIndex = 3;
				a.DestructiveButtonIndex = 2;
				a.Clicked += delegate(object sender, UIButtonEventArgs e) {
					switch(e.ButtonIndex){
						case 0:     
							if (DocketSelectedToLoad != null) {
								DocketSelectedToLoad(docket);
							}
						break;
						case 1:
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket), true);
						break;
						case 2: //UnAllocate
							List<Docket> toTransfer = new List<Docket> ();
							toTransfer.Add (docket);
							// The transfer screen gets the tapped docket plus the full Dockets
							// list, and its SelectedDockets decides what is removed here.
							TransferDocketsViewController vc = new TransferDocketsViewController(toTransfer, Dockets, null);
							
							// Order matters: the owner is told first, then the chosen dockets
							// leave Dockets, then ReloadData brings the row count in line.
							Action actionCompletion = delegate() {
								if(BeforeDocketsRemoved != null){
									BeforeDocketsRemoved(vc.SelectedDockets);
								}
								Dockets.RemoveAll(d => vc.SelectedDockets.Contains(d));
								tableView.ReloadData();
							};
							vc.CompleteAction = actionCompletion;
							AppDelegate.RunSheetNavigationController.PushViewController(vc, true);
						break;
						case 3: //Cancel
							tableView.DeselectRow(indexPath, true);
						break;
					}
				};
			}
			if (a != null)
				a.ShowInView (tableView);
		}

		/// <summary>
		/// Checklist tables toggle selection exactly as a row tap does; the other types skip the
		/// action sheet and open docket details directly.
		/// </summary>
		public override void AccessoryButtonTapped(UITableView tableView, Foundation.NSIndexPath indexPath)
		{
			if (type == TABLE_TYPE.CHECKLIST) {
				ChangeSelection (tableView, indexPath);		
			} else {
				Docket docket = Dockets [indexPath.Row];
				AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetDocketDetailsController (docket), true);		
			}
		}
		#endregion

		/// <summary>
		/// A visible cell's accessory decides the direction and is updated in place. For an
		/// off-screen row, membership in SelectedDockets decides, and GetCell draws the checkmark
		/// when the row scrolls in. The header label is then rewritten directly, so the count
		/// changes without a reload.
		/// </summary>
		private void ChangeSelection(UITableView tableView, NSIndexPath indexPath)
		{
			UITableViewCell cell = tableView.CellAt (indexPath);
			if (cell != null) {
				Docket d = Dockets [indexPath.Row];
				// An accessory that is neither Checkmark nor None leaves the selection unchanged.
				if (cell.Accessory == UITableViewCellAccessory.Checkmark) {
					cell.Accessory = UITableViewCellAccessory.None;
					SelectedDockets.Remove (d);
				} else if (cell.Accessory == UITableViewCellAccessory.None) {
					cell.Accessory = UITableViewCellAccessory.Checkmark;
					SelectedDockets.Add (d);
				}
			} else {
				Docket d = Dockets [indexPath.Row];
				if (SelectedDockets.Contains (d)) {
					SelectedDockets.Remove (d);
				} else {
					SelectedDockets.Add (d);
				}
			}

			tableView.BeginUpdates ();
			var headerView = tableView.GetHeaderView (0);
			headerView.TextLabel.Text = GetTitleForTable ();
			tableView.EndUpdates ();
		}

		/// <summary>
		/// Only unselected dockets are toggled, so already selected ones are not flipped off. For
		/// example, 5 dockets with 2 selected gives 3 ChangeSelection calls and ends with 5
		/// selected. Does nothing outside CHECKLIST.
		/// </summary>
		public void SelectAllDockets(UITableView tableView)
		{
			if (type == TABLE_TYPE.CHECKLIST) {
				for (int i = 0; i < Dockets.Count; i++) {
					Docket d = Dockets [i];
					if (!SelectedDockets.Contains (d)) {
						ChangeSelection (tableView, NSIndexPath.FromRowSection (i, 0));
					}
				}
			}
		}

		/// <summary>
		/// Mirror of SelectAllDockets: only selected dockets are toggled, so the loop ends with
		/// none selected.
		/// </summary>
		public void DeselectAllDockets(UITableView tableView)
		{
			if (type == TABLE_TYPE.CHECKLIST) {
				for (int i = 0; i < Dockets.Count; i++) {
					Docket d = Dockets [i];
					if (SelectedDockets.Contains (d)) {
						ChangeSelection (tableView, NSIndexPath.FromRowSection (i, 0));
					}
				}
			}
		}
	}
}
