/*
 * Static lookups and writes for Authentication records through Catnap, with each call opening its
 * own unit of work and running one session operation. Queries are built with
 * AuthenticationCriteria, whose methods each add an equality test on one column and return the
 * same instance so they can be chained.
 */
using System;
using au.com.pelreza.mobile.securitymanagement;
using Catnap;
using System.Collections.Generic;
using Catnap.Citeria.Operations;
using Catnap.Citeria;
using Catnap.Citeria.Conditions;

namespace ZalraVan.DataAccessLayer
{
    public class AuthenticationRepository
    {
        public static IEnumerable<Authentication> FindActive()
        {
            using (var scope = UnitOfWork.Start())
            {
                var criteria = new AuthenticationCriteria().Active();
				return scope.Session.List(criteria);
            }
        }

        public static IEnumerable<Authentication> FindByUsername(string username)
        {
            using (var scope = UnitOfWork.Start())
            {
                var criteria = new AuthenticationCriteria().ByUsername(username);
                return scope.Session.List(criteria);
            }
        }

        public static IEnumerable<Authentication> FindAuthenticated()
        {
            using (var scope = UnitOfWork.Start())
            {
                var criteria = new AuthenticationCriteria().Authenticated();
                return scope.Session.List(criteria);
            }
        }

        /// <summary>
        /// SaveOrUpdate lets the same call insert a new authentication or update one already
        /// stored.
        /// </summary>
        public static void Save(Authentication authentication)
        {
            using (var scope = UnitOfWork.Start())
            {
				scope.Session.SaveOrUpdate(authentication);
            }
        }

        public static void Delete(Authentication authentication)
        {
            using (var scope = UnitOfWork.Start())
            {
				// Only AuthenticationId is passed on, so the record is deleted by key and the
				// other fields of the object are ignored.
				scope.Session.Delete<Authentication> (authentication.AuthenticationId);
            }
        }

    }

    /// <summary>
    /// The column names here ("isActive", "username", "isAuthenticated") are string literals and
    /// must match the stored Authentication columns exactly.
    /// </summary>
    public class AuthenticationCriteria : Criteria<Authentication>
    {
        public AuthenticationCriteria Active()
        {
            Equal("isActive", true);
            return this;
        }

        public AuthenticationCriteria ByUsername(String username)
        {
            Equal("username", username);
            return this;
        }

        public AuthenticationCriteria Authenticated()
        {
            Equal("isAuthenticated", true);
            return this;
        }
    }
}
