/*
 * Picker model over a code table that adds nothing to CodeData.
 */
using au.com.pelreza.mobile.codetablemanagement;

namespace ZalraVan.Views.DataPickers
{
	public class UnableToUnLoadData : CodeData
	{
		public UnableToUnLoadData (Code[] codes) : base (codes)
		{
		}
	}
}
