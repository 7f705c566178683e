/*
 * Saves and deletes payments, either in a unit of work the method starts and disposes itself or,
 * through the overloads taking IUnitOfWork, inside one the caller already holds; deletion is by
 * PaymentId.
 */
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;

namespace ZalraVan.DataAccessLayer
{
	public class PaymentRepository
	{
		public static void Save (Payment payment)
		{
			
			using (IUnitOfWork uow = UnitOfWork.Start ()) 
			{
				Save( payment, uow );
			}
		}

		public static void Save (Payment payment, IUnitOfWork uow)
		{
			uow.Session.SaveOrUpdate<Payment> (payment);
		}

		public static void Delete (Payment payment)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) 
			{
				Delete(payment, uow);
			}
		}

		public static void Delete (Payment payment, IUnitOfWork uow)
		{
			uow.Session.Delete<Payment> (payment.PaymentId);
		}
	}
}
