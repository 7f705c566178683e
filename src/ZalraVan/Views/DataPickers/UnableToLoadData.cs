/*
 * Picker model over a code table that adds nothing to CodeData.
 */
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views.DataPickers
{
	public class UnableToLoadData : CodeData
	{
		public UnableToLoadData (Code[] codes) : base (codes)
		{
		}
	}
}
