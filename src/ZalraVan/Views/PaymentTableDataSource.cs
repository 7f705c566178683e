/*
 * Table source for a list of payments: one section, one row per entry in Payments, and a footer
 * with their total. Selecting a row opens an Edit/Delete/Cancel action sheet. Edit pushes the
 * collect-payment screen with Dockets and the payment. Delete asks for confirmation before passing
 * the payment to the DeletePayment callback. The source never removes rows itself, so that
 * callback has to update Payments and reload the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;

namespace ZalraVan.Views
{
	public class PaymentTableDataSource : UITableViewSource
	{
		public List<Payment> Payments { get; set; }
		public List<Docket> Dockets { get; set; }

		/// <summary>
		/// Invoked with the payment only after the user confirms deletion; when null, pressing OK
		/// does nothing.
		/// </summary>
		public Action<Payment> DeletePayment;

		private TableCellFactory<PaymentCellView> factory = new TableCellFactory<PaymentCellView>("PaymentCellID", "PaymentCellView");

		public PaymentTableDataSource(List<Docket> dockets, List<Payment> payments, Action<Payment> deleteAction)
		{
			Payments = payments;
			Dockets = dockets;
			DeletePayment = deleteAction;
		}

		#region Override Methods

		public override UITableViewCell GetCell(UITableView tableView, NSIndexPath indexPath)
		{
			var cell = this.factory.GetCell(tableView);
			if (cell != null)
				cell.BindDataToCell(Payments[indexPath.Row]);
			
			return cell;
		}

		public override nint RowsInSection(UITableView tableview, nint section)
		{
			return Payments.Count;
		}

		public override nint NumberOfSections(UITableView tableView)
		{
			return 1;
		}

		public override string TitleForHeader(UITableView tableView, nint section)
		{
			return "Payments";
		}

		public override string TitleForFooter(UITableView tableView, nint section)
		{
			// Sums every Amount and formats it as currency in the current culture. For example,
			// payments of 12.50 and 7.50 give "Total Received: $20.00" under an Australian
			// culture, and an empty list gives the zero amount.
			return "Total Received: " + Payments.Sum(p => p.Amount).ToString("C");
		}

		public override bool CanEditRow(UITableView tableView, NSIndexPath indexPath)
		{
			// Swipe-to-delete is not offered; deletion only goes through the action sheet in
			// RowSelected.
			return false;
		}

		public override bool CanMoveRow(UITableView tableView, NSIndexPath indexPath)
		{
			return true;
		}

		// Move row is not supported.
		public override void MoveRow(UITableView tableView, NSIndexPath sourceIndexPath, NSIndexPath destinationIndexPath)
		{
		}

		public override void RowSelected(UITableView tableView, NSIndexPath indexPath)
		{
			Payment payment = Payments[indexPath.Row];
            // DefaultIfEmpty(null) together with the null guard means an empty code table or no
            // matching Guid gives null, and the title then shows an empty type name.
            var paymentType = CodeTableManager.GetCodes(CodeTableManager.PAYMENT_TYPE_TABLE_NAME).DefaultIfEmpty(null).FirstOrDefault(pt => pt != null && pt.Guid == payment.PaymentType);
            string paymentTypeName = paymentType != null ? paymentType.Name: string.Empty;	

            var editDeleteCancelActionSheet = new UIActionSheet(string.Format("Payment - {0} - {1}", payment.Amount.ToString("C"), paymentTypeName));
			editDeleteCancelActionSheet.Add("Edit");
			editDeleteCancelActionSheet.Add("Delete");
			editDeleteCancelActionSheet.Add("Cancel");

			// The switch below casts the clicked index straight to EDIT_DELETE_CANCEL_INDEX, so
			// its values must follow the Add order above: Edit, Delete, Cancel.
			editDeleteCancelActionSheet.CancelButtonIndex = (int)EDIT_DELETE_CANCEL_INDEX.CANCEL;
			editDeleteCancelActionSheet.DestructiveButtonIndex = (int)EDIT_DELETE_CANCEL_INDEX.DELETE;

			editDeleteCancelActionSheet.Clicked += (object sender, UIButtonEventArgs e) => {
				tableView.DeselectRow(indexPath, true);

				switch ((EDIT_DELETE_CANCEL_INDEX)(int)e.ButtonIndex) {
					case EDIT_DELETE_CANCEL_INDEX.EDIT:
						AppDelegate.RunSheetNavigationController.PushViewController(ViewsFactory.GetCollectPaymentViewController(Dockets, payment), true);
						break;
					case EDIT_DELETE_CANCEL_INDEX.DELETE:
						// Cancel is button 0 and OK is button 1, which the check on e2.ButtonIndex
						// relies on.
						var deleteAlert = new UIAlertView("Delete Payment", string.Format("Are you sure you wish to delete this payment ({0} - {1})?", payment.Amount.ToString("C"), paymentTypeName), null, "Cancel", "OK");
						deleteAlert.Clicked += ((object sender2, UIButtonEventArgs e2) => {
							if (e2.ButtonIndex == 1 && DeletePayment != null) // OK Button Clicked
								DeletePayment(payment);
						});
						deleteAlert.Show();
						break;
					case EDIT_DELETE_CANCEL_INDEX.CANCEL:
						break;
					default:
						Log.LogWarn("Error in handling switch from action sheet");
						break;
				}
			};

			editDeleteCancelActionSheet.ShowInView(tableView);
		}

		public override void AccessoryButtonTapped(UITableView tableView, NSIndexPath indexPath)
		{
			Payment tableItem = this.Payments[indexPath.Row];
		}

		#endregion
	}
}
