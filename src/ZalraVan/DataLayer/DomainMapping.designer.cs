using System.Linq.Expressions;

using au.com.pelreza.mobile.vehiclemanagement;
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using Catnap.Mapping;
using Catnap.Mapping.Impl;
using Catnap.Patterns.Specification;


namespace ZalraVan.DataLayer
{
    public static partial class DomainMapping {
    }
}
