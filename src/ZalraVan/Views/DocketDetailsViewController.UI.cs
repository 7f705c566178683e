/*
 * Shows one docket read-only, refilling its labels, notes and item table each time the view is
 * about to appear. ViewWillAppear reads everything from the Docket property set by the
 * constructor, so it must not be null by then. SetItems then binds the docket's items to the
 * table, creating the data source on the first appearance and reusing it afterwards. The outlets
 * come from the designer layout named in the base constructor call, and ReleaseDesignerOutlets
 * disposes and clears them.
 */
using System;
using System.CodeDom.Compiler;
using ZalraVan.BusinessLayer.Managers;
using Foundation;
using MonoTouch.Dialog;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Views
{
    [Register ("DocketDetailsViewController")]
    public class DocketDetailsViewController : BaseViewController
    {
        private ItemTableDataSource itemTableDataSource;
		public Docket Docket { get; set; }

		public DocketDetailsViewController (Docket docket) : base ("DocketDetailsViewController", null)
		{				
			Docket = docket;         
        }

		public override void DidReceiveMemoryWarning()
		{
			base.DidReceiveMemoryWarning();
		}

		public override void ViewWillAppear(bool animated)
		{
			base.ViewWillAppear(animated);

			Title = "Docket " + Docket.DocketNumber;

			// DocketDate is nullable, and Value throws InvalidOperationException when it holds no
			// date.
			DateLBL.Text = Docket.DocketDate.Value.ToShortDateString();

			if(Docket.FinalDestination != null)
			{
				AddressLBL.Text = Docket.FinalDestination;
			}
			// Pickups show the pickup location and other dockets show the delivery location.
			// Stores and warehouses show only their name, while customers show the name followed
			// by the suburb.
			if (DocketManager.IsPickup (Docket)){				
				//Address is a warehouse or a store
				if (Docket.PickupLocation.IsStore || Docket.PickupLocation.IsWarehouse) {
					AddressLBL.Text = Docket.PickupLocation.Name;
				}
				// Address is a customer
				else {
					AddressLBL.Text = Docket.PickupLocation.Name + ", " + Docket.PickupLocation.Suburb;
				}
			}
			else {				
				if(Docket.DeliveryLocation.IsStore || Docket.DeliveryLocation.IsWarehouse)					
				{
					AddressLBL.Text = Docket.DeliveryLocation.Name;
				} 
				else {
					AddressLBL.Text = Docket.DeliveryLocation.Name + ", " + Docket.DeliveryLocation.Suburb;
				}
				    

			}
            NotesTextView.Selectable = true;
			NotesTextView.DataDetectorTypes = UIDataDetectorType.PhoneNumber;
			NotesTextView.Text = Docket.NotesString ();

			var outstanding = 0.00f;
			// If ToCollect can't be parsed, TryParse leaves outstanding at 0, so the label reads
			// "$0".
			Single.TryParse(Docket.ToCollect, out outstanding);
			OutstandingLBL.Text = "$" + DollarFormat(outstanding);
            SetItems();
        }

		/// <summary>
		/// Formats to two decimals and drops a trailing ".00", so 12.5 gives "12.50" and 12 gives
		/// "12".
		/// </summary>
		string DollarFormat(float myNumber)
		{
			var s = string.Format("{0:0.00}", myNumber);

			if (s.EndsWith(".00"))
			{
				return s.Substring(0, s.LastIndexOf(".00"));
			}
			else
			{
				return s;
			}
		}
        private void setFont (UILabel label)
        {
            label.Font = UIFont.FromName("Helvetica", 14);
        }
        void SetItems()
        {
            // Returns early when the table outlet isn't connected.
            if (ItemsTable == null)
                return;
            ItemsTable.RowHeight = 70;

            // The first call creates a read-only source over Docket.Items. Later calls swap in the
            // current list and reload the rows.
            if (itemTableDataSource == null)
            {
                itemTableDataSource = new ItemTableDataSource(Docket.Items, ItemTableDataSource.TABLE_TYPE.READ_ONLY);
                ItemsTable.Source = itemTableDataSource;

            }
            else
            {
                itemTableDataSource.Items = Docket.Items;
                ItemsTable.ReloadData();
            }
        }

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// Fix for iOS7
			if (UIDevice.CurrentDevice.CheckSystemVersion(7, 0))
			{
				// Keeps the content from laying out under the navigation bar on iOS 7 and later.
				EdgesForExtendedLayout = UIRectEdge.None;
			}
		}

        [Outlet]
        UILabel AddressLBL { get; set; }

        [Outlet]
        UILabel DateLBL { get; set; }

        [Outlet]
        UITableView ItemsTable { get; set; }

        [Outlet]
        UITextView NotesTextView { get; set; }

        [Outlet]
        UILabel OutstandingLBL { get; set; }

        [Outlet]
        UIScrollView ScrollView { get; set; }

        /// <summary>
        /// Each outlet is disposed and then set to null, so null checks such as the one in SetItems
        /// treat it as gone.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (AddressLBL != null) {
                AddressLBL.Dispose ();
                AddressLBL = null;
            }

            if (DateLBL != null) {
                DateLBL.Dispose ();
                DateLBL = null;
            }

            if (ItemsTable != null) {
                ItemsTable.Dispose ();
                ItemsTable = null;
            }

            if (NotesTextView != null) {
                NotesTextView.Dispose ();
                NotesTextView = null;
            }

            if (OutstandingLBL != null) {
                OutstandingLBL.Dispose ();
                OutstandingLBL = null;
            }

            if (ScrollView != null) {
                ScrollView.Dispose ();
                ScrollView = null;
            }
        }
    }
}
