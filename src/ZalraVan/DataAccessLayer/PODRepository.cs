/*
 * Saves, deletes and reads POD records, each in its own unit of work, and reports whether any POD
 * using a given image is still marked unsaved on the server.
 */
using System;
using System.Collections.Generic;
using au.com.pelreza.mobile.runsheetmanagement;
using Catnap;
using Catnap.Citeria.Conditions;

namespace ZalraVan.DataAccessLayer
{
	public class PODRepository
	{
		public static void Save (POD pod)
		{
			
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.SaveOrUpdate<POD> (pod);
			}
		}

		public static void Delete (POD pod)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				uow.Session.Delete<POD> (pod.PodId);
			}
		}

		/// <summary>
		/// The value is taken from the session before the using block disposes the unit of work.
		/// </summary>
		public static POD Get (int podId)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				return uow.Session.Get<POD> (podId);
			}
		}

		public static List<POD> GetByImageId (int imageId)
		{
			using (IUnitOfWork uow = UnitOfWork.Start ()) {
				var criteria = new PODCriteria ().ByImageId (imageId);
				return (List<POD>)uow.Session.List<POD> (criteria);
			}
		}

		/// <summary>
		/// LIMIT 1 stops at the first unsent row. A row yields 1, which Convert.ToBoolean makes
		/// true; no row yields a null scalar and false.
		/// </summary>
		public static bool AnyNotSavedOnServer (int imageId)
		{
			// Raw SQL handles cases where the bool is stored as 1/0
			using (IUnitOfWork uow = UnitOfWork.Start ()) {

				var cmd = new DbCommandSpec()
						.SetCommandText("SELECT 1 FROM PODS WHERE Image_Id = @ImageId AND SavedOnServer = 0 LIMIT 1")
						.AddParameter(ImageId => imageId);

				var rv = UnitOfWork.Current.Session.ExecuteScalar(cmd);

				if (rv != null)
					return (Convert.ToBoolean(rv));

				return false;
			}
		}

		/// <summary>
		/// Filters on Image_Id, the same column name the raw SQL above uses.
		/// </summary>
		public class PODCriteria : Criteria<POD>
		{
			public PODCriteria ByImageId (int imageId)
			{
				Equal ("Image_Id", imageId);
				return this;
			}
		}
	}
}
