/*
 * Treats two locations as equal when their SiteCode strings match, so hash sets and Distinct keep
 * one entry per site.
 */
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;

namespace ZalraVan
{
    // One physical place per SiteCode.
    public class LocationComparer : IEqualityComparer<Location>
    {
        public bool Equals (Location x, Location y)
        {
            if (ReferenceEquals (x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.SiteCode == y.SiteCode;
        }

        public int GetHashCode (Location location)
        {
            // A null SiteCode hashes to 0, which fits Equals, where two null codes compare equal.
            return location.SiteCode == null ? 0 : location.SiteCode.GetHashCode ();
        }
    }
}
