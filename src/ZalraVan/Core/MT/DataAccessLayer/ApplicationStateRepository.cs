/*
 * Reads and writes the stored ApplicationState through short-lived units of work, and each method
 * opens and disposes its own. The first stored row is treated as the current state. Save inserts
 * or updates it, Delete removes it by id, and ClearLocationIndexes removes the LocationIndex rows
 * listed in that state.
 */
using ZalraVan.Core.MT;
using ZalraVan.Core.MT.BusinessLayer;
using Catnap;

namespace ZalraVan.Core.MT.DataAccessLayer
{
    public class ApplicationStateRepository
    {

        public static void Save(ApplicationState applicationState)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                unitOfWork.Session.SaveOrUpdate<ApplicationState>(applicationState);
            }
        }

        /// <summary>
        /// Deletes by primary key, so the object must already have been saved and carry its
        /// ApplicationStateId.
        /// </summary>
        public static void Delete(ApplicationState applicationState)
        {
            using (var unitOfWork = UnitOfWork.Start())
            {
                unitOfWork.Session.Delete<ApplicationState>(applicationState.ApplicationStateId);
            }
        }

        /// <summary>
        /// Clears all location indexes
        /// </summary>
        public static void ClearLocationIndexes()
        {
            // Loads the state in its own unit of work first; when no state is stored there is
            // nothing to clear.
            var applicationState = GetApplicationState();
            if (applicationState == null)
            {
                return;
            }
            using (var unitOfWork = UnitOfWork.Start())
            {
                foreach (var locationIndex in applicationState.LocationOrder)
                {

                    unitOfWork.Session.Delete<LocationIndex>(locationIndex.LocationIndexId);
                }
            }
        }

        /// <summary>
        /// gets the stored application state
        /// </summary>
        /// <returns>The first stored application state or null if none stored</returns>
        public static ApplicationState GetApplicationState()
        {
            using (var uow = UnitOfWork.Start()) 
            {
                // When several rows are stored, only the first in list order is returned.
                var list = uow.Session.List<ApplicationState>();
                if (list != null && list.Count > 0)
                {
                    return list[0];
                }
            }
            return null;
            
        }
    }
}
