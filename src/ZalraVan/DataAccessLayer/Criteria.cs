/*
 * Query criteria for runsheet items and payments, built on the Catnap criteria base. Each method
 * adds a condition to the same criteria object and returns it, so calls can be chained before the
 * criteria are passed to a session List call.
 */
using System;
using ZalraVan.BusinessLayer;
using au.com.pelreza.mobile.runsheetmanagement;
using ZalraVan.BusinessLayer.Managers;
using Mivoza.Runtime.Logging;
using Catnap.Citeria.Conditions;

namespace ZalraVan.DataAccessLayer
{

    public class ItemCriteria : Criteria<Item>
    {
        public ItemCriteria ByZone(string zone)
        {
            base.Equal("Zone", zone);
            return this;
        }

        public ItemCriteria ByStatus(string status)
        {
            base.Equal("Status", status);
            return this;
        }

        /// <summary>
        /// Matches items whose status is any one of three values: unable to deliver, unable to
        /// unload, or picked up. The status strings come from ItemStateManagement, so the stored
        /// status column must use the same strings.
        /// </summary>
        public ItemCriteria NotDelivered()
        {
            // The three equality checks are grouped inside one Or block, so an item matches if any
            // of them holds.
            base.Or (or => {
                or.Equal("Status", ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.UNABLE_TO_DELIVER));
                or.Equal ("Status", ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.UNABLE_TO_UNLOAD));
                or.Equal ("Status", ItemStateManagement.GetItemStatus (ItemStateManagement.ITEM_STATUS.PICKEDUP));
            });

            return this;
        }
    }

    public class PaymentCriteria : Criteria<Payment>
    {
        /// <summary>
        /// Filters on the Type column by exact string equality.
        /// </summary>
        public PaymentCriteria ByType(string type)
        {
            base.Equal("Type", type);
            return this;
        }
    }

}
