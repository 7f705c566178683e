/*
 * Edits a docket's receipt number. ViewWillAppear fills the text field from the docket, leaving it
 * empty for a null number. Complete copies the text back and saves the docket through
 * DocketManager, while Cancel changes nothing; neither choice navigates away.
 */
using System;
using ZalraVan.BusinessLayer.Managers;
using au.com.pelreza.mobile.runsheetmanagement;
using Foundation;
using UIKit;

namespace ZalraVan.Views {
	[Register ("ReceiptNumberViewController")]
	public partial class ReceiptNumberViewController : BaseViewController {
		/// <summary>
		/// Must be set before the view appears, since ViewWillAppear reads it; the parameterless
		/// constructor leaves it null.
		/// </summary>
		public Docket Docket { get; set; }

		private EventHandler CompleteCancelBTNSValueChanged;
		private enum SEGMENT_INDEX {
			COMPLETE = 0,
			CANCEL = 1
		}

		public ReceiptNumberViewController (Docket docket) : base ("ReceiptNumberViewController", null)
		{
			this.Docket = docket;
		}

		public ReceiptNumberViewController () : base ("ReceiptNumberViewController", null) { }

		public override void DidReceiveMemoryWarning ()
		{
			base.DidReceiveMemoryWarning ();
			// Release any cached data, images, etc that aren't in use.
		}

		public override void ViewWillAppear (bool animated)
		{
			base.ViewWillAppear (animated);

			if (Docket.ReceiptNumber != null) {
				ReceiptNumberTF.Text = Docket.ReceiptNumber;
			} else {
				ReceiptNumberTF.Text = "";
			}

			CompleteCancelBTNS.ValueChanged += CompleteCancelBTNSValueChanged;

		}

		public override void ViewWillDisappear (bool animated)
		{
			base.ViewWillDisappear (animated);

			if (CompleteCancelBTNS != null) 
				CompleteCancelBTNS.ValueChanged -= CompleteCancelBTNSValueChanged;
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();

			// perform any additional setup after loading the view, typically from a nib.
			if (UIDevice.CurrentDevice.CheckSystemVersion (7, 0))
				this.EdgesForExtendedLayout = UIRectEdge.None;

			// Built once here and attached only while the view is visible, so each Complete tap
			// saves once.
			CompleteCancelBTNSValueChanged = (sender, e) => {
				switch ((SEGMENT_INDEX)(int)((UISegmentedControl)sender).SelectedSegment) {
				case SEGMENT_INDEX.COMPLETE:
					Docket.ReceiptNumber = ReceiptNumberTF.Text;
					DocketManager.SaveDocket (Docket);
					break;
				case SEGMENT_INDEX.CANCEL:
					break;
				}
			};		
		}
	}
}
