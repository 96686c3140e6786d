/*
 * Serves groups by forwarding reads and writes to the default data manager built over the same
 * unit-of-work factory. Before a save or delete, the group's current and previous user lists are
 * cut down to users that this manager can find by name. Every write ends by unloading the
 * directory cache, so the next read of directory data reloads it.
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
    public class GroupDataManager : RightsAssignableDataManager<Group>, IGroupDataManager
    {
        private readonly IDataManager _factory;
        private readonly CacheManager _adCache;

        internal GroupDataManager(UnitOfWorkFactory unitOfWorkFactory, DataManagement.Cache.CacheManager cache, IRightDataManager rightManager, CacheManager adCache)
            : base(unitOfWorkFactory, cache, rightManager)
        {
            _factory = new DataManagement.DataManagers.DataManager(unitOfWorkFactory);
            _adCache = adCache;
        }

        public override IEnumerable<Group> GetAll()
        {
            return _factory.GroupDataManager.GetAll();
        }
        public Group Get(string groupName)
        {
            // Exact, case-sensitive name match over all groups; returns null when none matches.
            return GetAll().FirstOrDefault(group => group.GroupName == groupName);
        }
        public void Save(Group group)
        {
            FilterUsersInDb(group);

            _factory.GroupDataManager.Save(group);
            _adCache.UnLoad();
        }

        public void Delete(Group group)
        {
            FilterUsersInDb(group);

            _factory.GroupDataManager.Delete(group);
            _adCache.UnLoad();
        }

        /// <summary>
        /// Like Save and Delete, this unloads the directory cache.
        /// </summary>
        public void Rename(Group group, string newGroupName)
        {
            _factory.GroupDataManager.Rename(group, newGroupName);
            _adCache.UnLoad();
        }
        /// <summary>
        /// Changes the passed group in place. With users A, stored, and B, known only to the
        /// directory, Users becomes a fresh collection holding A alone, and PreviousUsers is
        /// rebuilt the same way as a HashSet.
        /// </summary>
        private void FilterUsersInDb(Group group)
        {
            var filteredUsers = FilterUserInDb(group.Users);
            var fixedUpCollection = new FixupCollection<User>();
            foreach (var u in filteredUsers) fixedUpCollection.Add(u);
            group.Users = fixedUpCollection;

            group.PreviousUsers = new HashSet<User>(FilterUserInDb(group.PreviousUsers));
        }

        private IEnumerable<User> FilterUserInDb(IEnumerable<User> users)
        {
            // Runs one lookup per user each time the result is enumerated.
            return users.Where(u => _factory.UserDataManager.Get(u.UserName) != null);
        }
    }
}
