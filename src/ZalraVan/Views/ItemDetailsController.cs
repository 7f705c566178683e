/*
 * Shows one Item's details and draws its barcode as an image with ZXing. The item and barcode
 * format come from the constructor, with CODE_128 when no format is given; the parameterless
 * constructor leaves Item null, so Item must be set before the view appears. ViewWillAppear sets
 * the title and calls UpdateView on each appearance, which rebuilds the barcode image.
 * DidReceiveMemoryWarning may drop that image, and the next appearance draws it again.
 */
using au.com.pelreza.mobile.runsheetmanagement;

using Foundation;
using UIKit;
using CoreGraphics;

using ZXing;
using ZXing.Mobile;
using ZXing.Common;

using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
	[Register ("ItemDetailsController")]
	public class ItemDetailsController : BaseViewController{
    	public Item Item { get; set; }
		public BarcodeFormat BCFormat { get; set; }

		public ItemDetailsController (Item item) : base ("ItemDetailsController", null){
			Item = item;
			BCFormat = BarcodeFormat.CODE_128;
		}

		public ItemDetailsController (Item item, BarcodeFormat barcodeFormat) : base ("ItemDetailsController", null){
			Item = item;
			BCFormat = barcodeFormat;
		}

		public ItemDetailsController () : base ("ItemDetailsController", null){}

    	public override void ViewWillAppear (bool animated){
			base.ViewWillAppear (animated);

			this.Title = Item.Description;
			UpdateView ();


		}
		
		private void UpdateView (){
			// Looks up the docket that holds this item; "N/A" is shown when none is found.
			var docket = ItemManager.GetDocketForItem(Item);
			DocketLBL.Text = (docket != null) ? docket.DocketNumber : "N/A";
			DescriptionLBL.Text = Item.Description;
			QuantityLBL.Text = Item.Quantity.ToString ();
			BarcodeLBL.Text = Item.Barcode;

			// Create Barcode image
			int width = (int) BarcodeImageView.Bounds.Width;
			int height = (int) BarcodeImageView.Bounds.Height;
			// MultiFormatWriter builds the bar matrix for Item.Barcode in BCFormat, and
			// BitmapRenderer turns that matrix into the image shown.
			BitMatrix bm = new MultiFormatWriter ().encode (Item.Barcode, BCFormat, width, height);
			BitmapRenderer br = new BitmapRenderer();
			BarcodeImageView.Image = br.Render (bm, BCFormat, Item.Barcode);

			ZoneLBL.Text = Item.Zone;
			StatusLBL.Text = Item.Status;
		}
    
		private void setFont(UILabel label){
			label.Font = UIFont.FromName ("Helvetica", 14f);
		}

		public override void DidReceiveMemoryWarning (){
			base.DidReceiveMemoryWarning ();
			// The image is released only while the view has no window, meaning it is off screen,
			// and it is detached from the image view before being disposed.
			if (BarcodeImageView != null && BarcodeImageView.Image != null && View.Window == null) {
				var image = BarcodeImageView.Image;
				BarcodeImageView.Image = null;
				image.Dispose();
			}
		}

    	public override void ViewDidLoad (){
			base.ViewDidLoad ();

			// layout under navigation bar on iOS 7
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0)) {
				this.EdgesForExtendedLayout = UIRectEdge.None;
			}
		}

		[Outlet]
		private UIImageView BarcodeImageView { get; set; }

		[Outlet]
		private UILabel BarcodeLBL { get; set; }

		[Outlet]
		private UILabel DescriptionLBL { get; set; }

		[Outlet]
		private UILabel DocketLBL { get; set; }

		[Outlet]
		private UILabel QuantityLBL { get; set; }

		[Outlet]
		private UIScrollView ScrollView { get; set; }

		[Outlet]
		private UILabel StatusLBL { get; set; }

		[Outlet]
		private UILabel ZoneLBL { get; set; }

		/// <summary>
		/// Disposes every outlet and nulls it so repeat calls skip it.
		/// </summary>
		private void ReleaseDesignerOutlets (){
			if (BarcodeImageView != null) {
				BarcodeImageView.Dispose ();
				BarcodeImageView = null;
			}

			if (BarcodeLBL != null) {
				BarcodeLBL.Dispose ();
				BarcodeLBL = null;
			}

			if (DescriptionLBL != null) {
				DescriptionLBL.Dispose ();
				DescriptionLBL = null;
			}

			if (DocketLBL != null) {
				DocketLBL.Dispose ();
				DocketLBL = null;
			}

			if (QuantityLBL != null) {
				QuantityLBL.Dispose ();
				QuantityLBL = null;
			}

			if (ScrollView != null) {
				ScrollView.Dispose ();
				ScrollView = null;
			}

			if (StatusLBL != null) {
				StatusLBL.Dispose ();
				StatusLBL = null;
			}

			if (ZoneLBL != null) {
				ZoneLBL.Dispose ();
				ZoneLBL = null;
			}
		}
	}
}
