/*
 * Hands a payment straight to PaymentRepository.Save; instances hold no state, and the save method
 * is static.
 */
using ZalraVan.DataAccessLayer;
using au.com.pelreza.mobile.runsheetmanagement;

using ZalraVan.BusinessLayer.Managers;

namespace ZalraVan.Core.MT
{
    public class PaymentManager
    {   
        public PaymentManager(){}
        
        public static void Save(Payment payment)
        {
            PaymentRepository.Save(payment);
        }
    }
}
