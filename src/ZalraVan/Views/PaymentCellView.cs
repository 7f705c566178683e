/*
 * Table cell showing one payment's currency-formatted amount and the name of its payment type,
 * looked up in the payment-type code table.
 */
using System;
using System.Linq;
using Foundation;
using UIKit;
using au.com.pelreza.mobile.runsheetmanagement;
using au.com.pelreza.mobile.codetablemanagement;
using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Views
{
	public partial class PaymentCellView : UITableViewCell
	{
		/// <summary>
		/// Loaded on the first lookup, then shared by all cells and not reloaded.
		/// </summary>
		static Code [] paymentTypes;

		public PaymentCellView ()
		{
		}

		public PaymentCellView (IntPtr handle) : base(handle)
		{
		}

		public void BindDataToCell(Payment payment)
		{
			AmountLBL.Text = payment.Amount.ToString("C");
			PaymentTypeLBL.Text = PaymentTypeName(payment);
		}

		/// <summary>
		/// Drops a zero cents part: 12 gives "12", while 12.5 gives "12.50".
		/// </summary>
		string DollarFormat(float myNumber) {
			var s = string.Format ("{0:0.00}", myNumber);

			if (s.EndsWith (".00")) {
				return s.Substring (0, s.LastIndexOf (".00"));
			} else {
				return s;
			}
		}

		static string PaymentTypeName(Payment payment) {
			if (string.IsNullOrEmpty (payment.PaymentType))
				return string.Empty;

			if (paymentTypes == null){
				paymentTypes = CodeTableManager.GetCodes (CodeTableManager.PAYMENT_TYPE_TABLE_NAME);				
			}
			// An empty type and a Guid with no matching code both give an empty name.
			var codeFound = paymentTypes.DefaultIfEmpty(null).FirstOrDefault (pt => pt != null && pt.Guid == payment.PaymentType);
			if( codeFound == null) return string.Empty;

			return codeFound.Name;
		}

	}
}
