/*
 * Gives access to roles on top of RightsAssignableDataManager. Lookups read the roles of the
 * shared cache. Save, delete and rename go to the base class, which works on the roles table and
 * its role_id and role_name columns.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.Cache;

namespace UserManagement.DataManagement.DataManagers
{
    public class RoleDataManager : RightsAssignableDataManager<Role>, IRoleDataManager
    {
        public RoleDataManager(UnitOfWorkFactory unitOfWorkFactory, CacheManager cache, IRightDataManager rightManager)
            : base(unitOfWorkFactory, cache, rightManager)
        {
        }

        public override IEnumerable<Role> GetAll()
        {
            return Cache.Roles;
        }

        public Role Get(string roleName)
        {
            // Exact, case-sensitive match; null when no role has the name.
            return GetAll().FirstOrDefault(role => role.RoleName == roleName);
        }

        public Role Create(string roleName)
        {
            // Only builds an unsaved role with Id 0; Save inserts it.
            return new Role { RoleName = roleName };
        }

        public void Save(Role role)
        {
            SaveEntity(role);
        }

        public void Delete(Role role)
        {
            DeleteEntity(role);
        }

        public void Rename(Role role, string newRoleName)
        {
            RenameEntity(role, newRoleName);
        }
    }
}
