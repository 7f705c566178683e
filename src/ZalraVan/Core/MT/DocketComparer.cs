/*
 * Sorts dockets by ascending Ordinal; equal Ordinal values compare as 0, so their relative order
 * depends on the sort used.
 */
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan.Core.MT
{
    public class DocketComparer:IComparer<Docket>
    {
        public int Compare (Docket x,Docket y)
        {
            if(x.Ordinal > y.Ordinal)
                return 1;
            else if (x.Ordinal < y.Ordinal)
                return -1;
            return 0;
        }
    }
}
