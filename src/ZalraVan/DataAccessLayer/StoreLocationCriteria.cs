/*
 * Criteria for querying StoreLocation rows by exact Name or SiteCode, with each method returning
 * the same object so calls can be chained.
 */
using Catnap.Citeria.Conditions;
using ZalraVan.Core.MT.BusinessLayer;

namespace ZalraVan.DataAccessLayer
{
	public class StoreLocationCriteria :  Criteria<StoreLocation>
	{
		public StoreLocationCriteria ByName (string name)
		{
			base.Equal ("Name", name);
			return this;
		}
		public StoreLocationCriteria BySiteCode (string siteCode)
		{
			base.Equal ("SiteCode", siteCode);
			return this;
		}
	}
}
