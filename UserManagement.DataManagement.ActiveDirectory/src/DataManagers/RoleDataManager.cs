/*
 * Serves roles through the default data manager built over the same unit-of-work factory. Delete,
 * rename and save each unload the directory cache afterwards, so directory data is read again on
 * next use; Create does not.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.ActiveDirectory.Cache;
using UserManagement.DataManagement.DataManagers;

namespace UserManagement.DataManagement.ActiveDirectory.DataManagers
{
    public class RoleDataManager : RightsAssignableDataManager<Role>, IRoleDataManager
    {
        private readonly IDataManager _factory;
        private readonly CacheManager _adCache;

        internal RoleDataManager(UnitOfWorkFactory unitOfWorkFactory, DataManagement.Cache.CacheManager cache, IRightDataManager rightManager, CacheManager adCache)
            : base(unitOfWorkFactory, cache, rightManager)
        {
            _factory = new DataManagement.DataManagers.DataManager(unitOfWorkFactory);
            _adCache = adCache;
        }

        public override IEnumerable<Role> GetAll()
        {
            return _factory.RoleDataManager.GetAll();
        }

        public Role Get(string roleName)
        {
            // Exact, case-sensitive match over all roles; returns null when none matches.
            return GetAll().FirstOrDefault(role => role.RoleName == roleName);
        }
        public Role Create(string roleName)
        {
            return _factory.RoleDataManager.Create(roleName);
        }
        public void Delete(Role role)
        {
            // The caller's role object loses its users before the delete is sent, whether or not
            // the delete then succeeds.
            role.Users.Clear();

            _factory.RoleDataManager.Delete(role);
            _adCache.UnLoad();
        }
        public void Rename(Role role, string newRoleName)
        {
            _factory.RoleDataManager.Rename(role, newRoleName);
            _adCache.UnLoad();
        }
        public void Save(Role role)
        {
            _factory.RoleDataManager.Save(role);
            _adCache.UnLoad();
        }
    }
}
