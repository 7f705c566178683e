using System;
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views.DataPickers
{
	public class PaymentTypeData : CodeData
	{
		public PaymentTypeData (Code[] codes) : base (codes)
		{
		}

		/// <summary>
		/// The row of the payment type with this name, or -1.
		/// </summary>
		public int GetIndex (string name)
		{
			// Matches on Name, not on the displayed Value; the first match wins.
			return codes == null ? -1 : Array.FindIndex (codes, c => c.Name == name);
		}
	}
}
