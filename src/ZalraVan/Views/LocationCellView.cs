/*
 * Fills a reusable table cell for one run-sheet location. It shows the name, address, docket count
 * and location type, checkbox images for loaded items and delivery windows, and a background tint
 * chosen by status. BindDataToCell is the entry point and finishes by calling
 * SetBackGroundBasedOnStatus.
 */
using System;
using System.Resources;
using Foundation;
using UIKit;
using CoreGraphics;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.Core.MT;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
    public partial class LocationCellView : UITableViewCell
    {
        public LocationCellView()
        {
        }
        
        /// <summary>
        /// Handle constructor used when the runtime wraps an existing native cell, for example one
        /// created from the cell's layout.
        /// </summary>
        public LocationCellView(IntPtr handle):base(handle){}
        void setFont(UILabel label)
        {
            label.Font = UIFont.FromName("Helvetica", 12);
        }
        
        void setColour(UILabel label, Docket data)
        {
            var start = DateTime.Now;
            if (start > data.ActualStartDate)
            {
                label.TextColor = UIColor.Black;
            }
            else
            {
                label.TextColor = UIColor.Black;
            }
        }

        /// <summary>
        /// Every outlet is set on both branches of each check, because a reused cell still shows
        /// the previous location's values otherwise.
        /// </summary>
        public void BindDataToCell(LocationWithDockets locationWithDockets)
        {
            Location location = locationWithDockets.Location;

            NameLBL.Text = location.Name;
            CellImage.Image = UIImage.FromBundle("task.png");

            if (!location.IsWarehouse)
            {
                // Joins two address lines and suburb and postcode; an empty Address2 leaves a
                // double space, e.g. "1 High St\n Suburb 2000". Warehouses get an empty address.
                AddressLBL.Text = location.Address1 + "\n" + location.Address2 + " " + location.Suburb + " " + location.Postcode;
            }
            else
            {
                AddressLBL.Text = "";
            }

            // Shows how many dockets the location has, not how many items.
            DocketNoLBL.Text = locationWithDockets.Dockets.Count.ToString();
            LocationTypeLBL.Text = locationWithDockets.LocationType;

            var loaded = locationWithDockets.ItemsLoaded;
            var window = locationWithDockets.HasDeliveryWindows;
            var isStore = locationWithDockets.Location.IsStore; 

            if (loaded)
            {
                LoadedCB.Image = UIImage.FromBundle("checkbox-checked.png");
            }
            else
            {
                LoadedCB.Image = UIImage.FromBundle("checkbox.png");
            }

            if (window)
            {
                WindowCB.Image = UIImage.FromBundle("checkbox-checked.png");
            }
            else
            {
                WindowCB.Image = UIImage.FromBundle("checkbox.png");
            }

            // Hide the delivery window indicator for stores
            if(isStore)
            {
                WindowCB.Hidden = true;
                WindowLBL.Hidden = true;
            }
            else
            {
                // Shown again explicitly for non-stores because a reused cell may have been hidden
                // for a store.
                WindowCB.Hidden = false;
                WindowLBL.Hidden = false;
            }

            SetBackGroundBasedOnStatus(location);
        }

        /// <summary>
        /// LOADING is tinted yellow and UNLOADING green, each at 0.1 alpha. READY_TO_DISPATCH and
        /// COMPLETED share the same red tint. ENROUTE and any other status get white at 0.6 alpha.
        /// </summary>
        private void SetBackGroundBasedOnStatus(Location location)
        {
            if (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.ENROUTE))
            {
                BackgroundColor = BackgroundColor = UIColor.White.ColorWithAlpha(0.6f);
            }
            else if (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.LOADING))
            {
                BackgroundColor = UIColor.Yellow.ColorWithAlpha(0.1f);
            }
            else if (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.UNLOADING))
            {
                BackgroundColor = UIColor.Green.ColorWithAlpha(0.1f);
            }
            else if (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.READY_TO_DISPATCH))
            {
                BackgroundColor = UIColor.Red.ColorWithAlpha(0.1f);
            }
            else if (location.Status == LocationStateManagement.GetLocationStatus(LocationStateManagement.LOCATION_STATUS.COMPLETED))
            {
                BackgroundColor = UIColor.Red.ColorWithAlpha(0.1f);
            }
            else
            {
                BackgroundColor = BackgroundColor = UIColor.White.ColorWithAlpha(0.6f);
            }
        }
    }
}
