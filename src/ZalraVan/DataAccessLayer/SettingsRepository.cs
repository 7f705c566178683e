/*
 * Reads and writes SettingsEntry rows, with each static method running in its own unit of work.
 * FindByKey uses the nested SettingsCriteria to filter on the Key column. It returns the first
 * matching row, or null when there is none, so duplicate keys are not reported.
 */
using System.Collections.Generic;
using Catnap;
using Catnap.Citeria.Conditions;
using ZalraVan.Core.MT;

namespace ZalraVan.DataAccessLayer
{
    public class SettingsRepository
    {

        /// <summary>
        /// Every member is static, so an instance has no use.
        /// </summary>
        public SettingsRepository()
        {
        }

        public static IList<SettingsEntry> Find()
        {
            using (var uow = UnitOfWork.Start())
            {
                // The cast assumes the session returns a List; any other IList implementation
                // would throw InvalidCastException here.
                return (List<SettingsEntry>)uow.Session.List<SettingsEntry>();
            }
        }

        public static void Save(SettingsEntry setting)
        {
            using (var uow = UnitOfWork.Start())
            {
                uow.Session.SaveOrUpdate(setting);
            }
        }

        /// <summary>
        /// Deletes by primary key rather than by setting key.
        /// </summary>
        public static void Delete(int Id)
        {
            using (var uow = UnitOfWork.Start())
            {
                uow.Session.Delete<SettingsEntry>(Id);
            }
        }

        public static SettingsEntry FindByKey(string key)
        {
            using (var uow = UnitOfWork.Start())
            {
                var criteria = new SettingsCriteria().ByKey(key);
                var list = (List<SettingsEntry>)uow.Session.List<SettingsEntry>(criteria);
                if (list != null && list.Count > 0)
                {
                    // When several entries share a key, whichever the session lists first is
                    // returned.
                    return list[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Adds an exact-match condition on Key and returns itself for chaining.
        /// </summary>
        public class SettingsCriteria : Criteria<SettingsEntry>
        {
            public SettingsCriteria ByKey(string key)
            {
                base.Equal("Key", key);
                return this;
            }
        }
    }
}
