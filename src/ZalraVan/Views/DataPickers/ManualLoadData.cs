/*
 * Picker model over a code table that behaves exactly like CodeData.
 */
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views.DataPickers
{
	public class ManualLoadData : CodeData
	{
		public ManualLoadData (Code[] codes) : base (codes)
		{
		}
	}
}
