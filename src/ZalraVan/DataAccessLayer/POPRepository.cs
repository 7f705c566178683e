/*
 * Saves, deletes and reads POP records, each in its own unit of work, and reports whether any POP
 * tied to a given image still has SavedOnServer set to 0.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Catnap.Citeria.Conditions;

namespace ZalraVan.DataAccessLayer
{
	public class POPRepository
	{
		public static void Save (POP pop)
		{
			
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.SaveOrUpdate<POP> (pop);
			}
		}

		public static void Delete (POP pop)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.Delete<POP> (pop.PopId);
			}
		}

		/// <summary>
		/// The session's result is returned from inside the using block, and the unit of work is
		/// disposed once the value has been taken.
		/// </summary>
		public static POP Get (int popId)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				return uow.Session.Get<POP> (popId);
			}
		}

		public static List<POP> GetByImageId (int imageId)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				var criteria = new POPCriteria ().ByImageId (imageId);
				return (List<POP>)uow.Session.List<POP> (criteria);
			}
		}

		/// <summary>
		/// A found row gives the scalar 1, which converts to true. When no row matches, the scalar
		/// is null and the method returns false.
		/// </summary>
		public static bool AnyNotSavedOnServer (int imageId)
		{
			// Raw SQL handles cases where the bool is stored as 1/0
			using (IUnitOfWork uow = UnitOfWork.Start ()) {

				var cmd = new DbCommandSpec()
						.SetCommandText("SELECT 1 FROM POPS WHERE Image_Id = @ImageId AND SavedOnServer = 0 LIMIT 1")
						.AddParameter(ImageId => imageId);

				var rv = UnitOfWork.Current.Session.ExecuteScalar(cmd);

				if (rv != null)
					return (Convert.ToBoolean(rv));

				return false;
			}
		}

		/// <summary>
		/// Matches POPs by the Image_Id column, the same name the raw SQL above uses.
		/// </summary>
		public class POPCriteria : Criteria<POP>
		{
			public POPCriteria ByImageId (int imageId)
			{
				Equal ("Image_Id", imageId);
				return this;
			}
		}
	}
}
