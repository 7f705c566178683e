/*
 * Lets the user pick a store that is not yet in the run and adds it as a new stop. Each
 * ViewWillAppear reloads the picker from LocationManager and clears the selection. The Select
 * segment wraps the chosen store in a LocationWithDockets and hands it to the run sheet
 * controller. It then replaces the navigation stack with that location's detail screen, while
 * Cancel just pops back. The handler is built once in ViewDidLoad and subscribed only while the
 * view is visible.
 */
using ZalraVan.BusinessLayer.Managers;
using ZalraVan.Core.MT.BusinessLayer;
using ZalraVan.Views.DataPickers;
using Foundation;
using System;
using UIKit;

using System.Collections.Generic;
using ZalraVan.Core.MT;
using au.com.pelreza.mobile.codetablemanagement;
using System.Linq;

namespace ZalraVan.Views 
{
	[Register ("NewLocationViewController")]
	public partial class NewLocationViewController : BaseViewController 
	{
		// outlet - class variables
		private StoreLocationData locationData; // the data model used for our location data list (corresponds to Locations)

		private List<StoreLocation> locations;

		public StoreLocation SelectedLocation { get { return locationData.SelectedLocation; } }

		/// <summary>
		/// Run sheet screen that receives the new stop and supplies the RunSheet and Locations used
		/// to build and show it.
		/// </summary>
		private RunSheetViewController controller;

        private EventHandler SelectCancelBtnsValueChanged;
		/// <summary>
		/// Values match the segment order in SelectCancelBtns, so SelectedSegment can be cast
		/// straight to this enum.
		/// </summary>
		private enum SEGMENT_INDEX {
			SELECT = 0,
			CANCEL = 1
		}

		public NewLocationViewController (RunSheetViewController controller) : base ("NewLocationViewController", null) {
			this.locationData = new StoreLocationData (locations);
			this.controller = controller;
		}

		public override void DidReceiveMemoryWarning() {
			base.DidReceiveMemoryWarning();
			// Release any cached data, images, etc that aren't in use.
		}

		public override void ViewDidLoad() {
			base.ViewDidLoad();

			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				this.EdgesForExtendedLayout = UIRectEdge.None;

            LocationSelector.Model = this.locationData; // data model for picker

			LocationSelector.Select (0,0, true);

			// toolbar button actions
			SelectCancelBtnsValueChanged = (sender, e) => {
                switch ((SEGMENT_INDEX)(int)((UISegmentedControl)sender).SelectedSegment) {
				case SEGMENT_INDEX.SELECT:
					// Null until a store is chosen; pressing Select then shows an error bar
					// instead of adding anything.
					if (this.SelectedLocation != null) {
						var locationWithDockets = new LocationWithDockets (this.SelectedLocation.toLocation (), controller.RunSheet);
						controller.AddNewStoreLocation (locationWithDockets);
						// Popping to root without animation and then pushing the details leaves
						// root followed by the details screen, so Back does not return to this
						// picker.
						AppDelegate.RunSheetNavigationController.PopToRootViewController (false);
						AppDelegate.RunSheetNavigationController.PushViewController (ViewsFactory.GetLocationDetailsController (locationWithDockets, controller.Locations), true);
					}
					else
						MessageBar.MessageBarManager.SharedInstance.ShowMessage("No Store Selected", "Please select a store from the list and try again.", MessageBar.MessageType.Error);
					break;
				case SEGMENT_INDEX.CANCEL:
					AppDelegate.RunSheetNavigationController.PopViewController (true);
					break;
				default:
					break;
				}
			};

            NavigationItem.HidesBackButton = false;
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			this.Title = "Arrive New Store";

			locations = LocationManager.GetAllStoreLocationsNotInRun (); // sets up the data model - provides the name of the list
			locationData.Locations = this.locations;
			// Cleared on every appearance so a store picked on an earlier visit is not reused
			// against the freshly loaded list.
			locationData.SelectedLocation = null;

			LocationSelector.ReloadAllComponents();
			LocationSelector.Select (0, 0, false);

			SelectCancelBtns.ValueChanged += SelectCancelBtnsValueChanged;
		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (SelectCancelBtns != null) {
				SelectCancelBtns.ValueChanged -= SelectCancelBtnsValueChanged;
			}
		}
	}
}
