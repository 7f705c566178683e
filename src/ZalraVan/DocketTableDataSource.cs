/*
 * Presents a list of dockets as a single-section table whose behaviour depends on the TABLE_TYPE
 * given at construction. GetCell binds each docket to a cell and, in CHECKLIST mode only, shows a
 * checkmark for dockets held in SelectedDockets. Tapping a row opens an action sheet whose buttons
 * depend on the mode. READ_ONLY offers details only, CHECKLIST offers select or deselect plus
 * details, and LOAD and UNLOAD offer details plus unallocate or transfer. SelectedDockets is the
 * selection state shared by ChangeSelection, SelectAllDockets and DeselectAllDockets, which keep
 * the visible cell accessories in step with it.
 */
using System;
using UIKit;
using Mivoza.Runtime.Logging;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using Foundation;
using System.Linq;
using ZalraVan.Views;

namespace ZalraVan
{
	public class DocketTableDataSource : UITableViewSource
	{		
		/// <summary>
		/// GetCell checks the factory's result for null and passes a null cell straight back to the
		/// table.
		/// </summary>
		private TableCellFactory<DocketCellView> factory = new TableCellFactory<DocketCellView>("DocketCellID", "DocketCellView");

		private List<Docket> selectedDockets;
		private TABLE_TYPE type;

		public enum TABLE_TYPE
		{
			LOAD,
			UNLOAD,
			CHECKLIST,
			READ_ONLY
		}

		public List<Docket> Dockets { get; set;}
		/// <summary>
		/// The list is created lazily, so Contains, Add and Remove never see null. Setting null
		/// makes the next read start a fresh empty list.
		/// </summary>
		public List<Docket> SelectedDockets
		{
			get
			{
				if(this.selectedDockets == null)
				{
					this.selectedDockets = new List<Docket>();
				}		
				return this.selectedDockets;
			}
			set
			{ 
				this.selectedDockets = value; 
			}
		}
		public string TableDisplayName {get; set;}

		/// <summary>
		/// Invoked with the transfer screen's chosen dockets before they are removed from Dockets,
		/// so a listener still finds them in the list.
		/// </summary>
		public Action<List<Docket>> BeforeDocketsRemoved {get; set;}

		public DocketTableDataSource (List<Docket> dockets, string tableDisplayName, TABLE_TYPE type)
		{
			Dockets = dockets;
			TableDisplayName = tableDisplayName;
			this.type = type;
		}	

		/// <summary>
		/// Lets a checklist open with dockets already ticked. Passing null gives the same state as
		/// the other constructor.
		/// </summary>
		public DocketTableDataSource (List<Docket> dockets, string tableDisplayName, TABLE_TYPE type, List<Docket> selectedDockets)
		{
			Dockets = dockets;
			TableDisplayName = tableDisplayName;
			this.type = type;
			SelectedDockets = selectedDockets;
		}

		public override UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath)
		{			
			DocketCellView cell = factory.GetCell(tableView);
			if(cell != null)
			{
				// The row indexes Dockets directly, which holds because NumberOfSections always
				// reports one section.
				Docket docket = Dockets[indexPath.Row];
				cell.BindDataToCell(docket);

				// Other modes never set the accessory here.
				if(this.type == DocketTableDataSource.TABLE_TYPE.CHECKLIST)
				{
					if(SelectedDockets.Contains(docket))
					{
						cell.Accessory = UITableViewCellAccessory.Checkmark;										
					}
					else
					{
						cell.Accessory = UITableViewCellAccessory.None;						
					}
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
			return TableDisplayName;
		}

		public override bool CanEditRow (UITableView tableView, NSIndexPath indexPath)
		{
			return false;
		}

		public override bool CanMoveRow (UITableView tableView, NSIndexPath indexPath)
		{
			return true;
		}

		public override void MoveRow (UITableView tableView, NSIndexPath sourceIndexPath, NSIndexPath destinationIndexPath)
		{
		}

		public override void RowSelected (UITableView tableView, NSIndexPath indexPath)
		{	
			// The sheet handlers use this captured docket, not a fresh lookup by row.
			Docket docket = Dockets[indexPath.Row];	
			UIActionSheet sheet = null;

			if (this.type == TABLE_TYPE.READ_ONLY)
			{
				sheet = new UIActionSheet("Actions");
				sheet.Add ("Docket Details");
				sheet.Add ("Cancel");
				// Button indexes follow the order of Add calls, so index 1 is Cancel and matches
				// case 1 below.
				sheet.CancelButtonIndex = 1;
				
				sheet.Clicked += (sender, e) =>
				{
					switch (e.ButtonIndex)
					{
						case 0:
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket),true);
							break;
						case 1:
							tableView.DeselectRow(indexPath, true);
							Log.LogInfo("Cancelled pressed");
							break;
						default:									
							Log.LogWarn("Error in handling switch from action sheet");
							break;
					}
				};
			}
			else if (this.type == TABLE_TYPE.CHECKLIST)
			{
				bool isSelected = this.SelectedDockets.Contains(docket);
				
				sheet = new UIActionSheet("Actions");
				// The label is fixed when the sheet is built. ChangeSelection toggles either way,
				// so choosing it flips the docket's membership.
				sheet.Add (isSelected ? "DESELECT" : "SELECT");
				sheet.Add ("Docket Details");
				sheet.Add ("Cancel");
				sheet.CancelButtonIndex = 2;
				
				sheet.Clicked += (sender, e) =>
				{
					switch (e.ButtonIndex)
					{
						case 0:
							ChangeSelection(tableView, indexPath);														
							break;
						case 1:
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket),true);
							break;
						case 2:
							tableView.DeselectRow(indexPath, true);
							Log.LogInfo("Cancelled pressed");
							break;
						default:									
							Log.LogWarn("Error in handling switch from action sheet");
							break;
					}
				};
			}
			else
			{				
				sheet = new UIActionSheet("Actions");
				sheet.Add ("Docket Details");
				sheet.Add ("UnAllocate / Transfer");
				sheet.Add ("Cancel");
				sheet.CancelButtonIndex = 2;
				sheet.DestructiveButtonIndex = 1;
				
				sheet.Clicked += (sender, e) =>
				{
					switch (e.ButtonIndex)
					{
						case 0:
							AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket),true);
							break;
						case 1:
							List<Docket> docketsToTransfer = new List<Docket>();
							docketsToTransfer.Add(docket);
							// The transfer screen starts with just this docket and also receives
							// the whole list. Its own SelectedDockets decide what is removed on
							// completion.
							var vc = new TransferDocketsViewController(docketsToTransfer, this.Dockets, null);
							Action completeAction = () =>
							{
								if(BeforeDocketsRemoved != null) 
								{
									BeforeDocketsRemoved(vc.SelectedDockets);
								}

								// For example, Dockets [A, B, C] with B transferred becomes [A,
								// C]. ReloadData then makes the row count match the shorter list.
								this.Dockets.RemoveAll(d => vc.SelectedDockets.Contains(d));
						 		tableView.ReloadData();
							};
							vc.CompleteAction = completeAction;

							AppDelegate.RunSheetNavigationController.PushViewController(vc, true);
						break;
						case 2:
							tableView.DeselectRow(indexPath, true);
							Log.LogInfo("Cancelled pressed");
							break;
						default:									
							Log.LogWarn("Error in handling switch from action sheet");
							break;
					}
				};
			}	
			sheet.ShowInView(tableView);
		}

		/// <summary>
		/// In a checklist the accessory toggles selection directly, with no action sheet.
		/// </summary>
		public override void AccessoryButtonTapped (UITableView tableView, NSIndexPath indexPath)
		{
			if(this.type == DocketTableDataSource.TABLE_TYPE.CHECKLIST)
			{
				ChangeSelection(tableView, indexPath);
			}
			else
			{
				Docket docket = Dockets[indexPath.Row];	
				AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetDocketDetailsController(docket),true);
			}
		}
	
		private void ChangeSelection (UITableView tableView, NSIndexPath indexPath)
		{
			// CellAt gives null for rows that are not on screen. Then only the list changes, and
			// GetCell shows the right accessory once the row scrolls into view.
			UITableViewCell cell = tableView.CellAt (indexPath);
			{	
				Docket currDocket = Dockets[indexPath.Row];				
				if(SelectedDockets.Contains(currDocket))
				{
					if (cell != null) cell.Accessory = UITableViewCellAccessory.None;
					SelectedDockets.Remove(currDocket);
				}
				else
				{
					if (cell != null) cell.Accessory = UITableViewCellAccessory.Checkmark;					
					SelectedDockets.Add(currDocket);
				}
			}		
		}

		/// <summary>
		/// ChangeSelection flips state, so only unselected dockets are passed to it. With three
		/// rows and row 1 already selected, rows 0 and 2 are toggled and row 1 stays selected.
		/// </summary>
		public void SelectAllDockets(UITableView tableView)
		{
			if(this.type == DocketTableDataSource.TABLE_TYPE.CHECKLIST)
			{
				for(int i = 0 ; i < Dockets.Count ; i++)
				{
					Docket currDocket = Dockets[i];
					if(!SelectedDockets.Contains(currDocket))
					{
						ChangeSelection (tableView, NSIndexPath.FromRowSection (i, 0));
					}
				}
			}
		}

		/// <summary>
		/// Mirrors SelectAllDockets and toggles only dockets that are currently selected, so an
		/// already empty selection is left unchanged.
		/// </summary>
		public void DeselectAllDockets(UITableView tableView)
		{
			if (this.type == DocketTableDataSource.TABLE_TYPE.CHECKLIST)
			{
				for(int i = 0 ; i < Dockets.Count ; i++)
				{
					Docket currDocket = Dockets[i];
					if(SelectedDockets.Contains(currDocket))
					{
						ChangeSelection (tableView, NSIndexPath.FromRowSection (i, 0));
					}
				}
			}
		}
	}
}
