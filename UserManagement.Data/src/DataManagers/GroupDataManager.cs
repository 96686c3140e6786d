/*
 * Gives access to groups on top of RightsAssignableDataManager. Lookups read the groups of the
 * shared cache. Save, delete and rename go to the base class, which builds its SQL from the type
 * name Group: the groups table with its group_id and group_name columns.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.Cache;

namespace UserManagement.DataManagement.DataManagers
{
    public class GroupDataManager : RightsAssignableDataManager<Group>, IGroupDataManager
    {
        public GroupDataManager(UnitOfWorkFactory unitOfWorkFactory, CacheManager cache, IRightDataManager rightManager)
            : base(unitOfWorkFactory, cache, rightManager)
        {
        }

        public override IEnumerable<Group> GetAll()
        {
            return Cache.Groups;
        }

        public Group Get(string groupName)
        {
            // Compares names exactly, case included, and gives null when no cached group matches.
            return GetAll().FirstOrDefault(group => group.GroupName == groupName);
        }

        public void Save(Group group)
        {
            SaveEntity(group);
        }

        public void Delete(Group group)
        {
            DeleteEntity(group);
        }

        public void Rename(Group group, string newGroupName)
        {
            RenameEntity(group, newGroupName);
        }
    }
}
