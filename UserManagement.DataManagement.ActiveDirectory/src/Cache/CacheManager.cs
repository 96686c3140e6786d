/*
 * Keeps Active Directory users, roles and groups in memory. One repository call fills all three,
 * and that call also receives the roles and groups of the shared data cache. A single lock guards
 * loading, unloading and reading. Load does nothing while the flag is set, and each getter calls
 * Load first, so after UnLoad the next read fetches everything again. The getters hand out the
 * cached list itself, not a copy.
 */
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using Authentication.Data.DomainObjects;
using UserManagement.Data.ActiveDirectory.Repositories;

namespace UserManagement.DataManagement.ActiveDirectory.Cache
{
    class CacheManager
    {
        /// <summary>
        /// Monitor locks are reentrant, so the getters can hold this lock and still call Load.
        /// </summary>
        private readonly object _cacheLock = new object();
        private readonly ActiveDirectoryRepository _activeDirectoryRepository;
        private readonly DataManagement.Cache.CacheManager _cacheManager;
        private List<Role> _cachedRoles;
        private List<Group> _cachedGroups;
        private List<User> _cachedUsers;
        /// <summary>
        /// Volatile so that a read of IsCacheLoaded outside the lock sees the latest value.
        /// </summary>
        private volatile bool _isCacheLoaded;
        public bool IsCacheLoaded { get { return _isCacheLoaded; } private set { _isCacheLoaded = value; } }
        public List<User> Users { get { return GetUsers(); } }
        public List<Role> Roles { get { return GetRoles(); } }
        public List<Group> Groups { get { return GetGroups(); } }


        internal CacheManager(DataManagement.Cache.CacheManager cacheManager, PrincipalContext principalContext)
        {
            _activeDirectoryRepository = new ActiveDirectoryRepository(principalContext);
            _cacheManager = cacheManager;

            // Loading here means that building this object queries the directory at once.
            Load();
        }
        public void Load()
        {
            lock (_cacheLock)
            {
                if (IsCacheLoaded)
                    return;

                IsCacheLoaded = false;
                // If this call throws, the flag stays false and the next Load tries again.
                _activeDirectoryRepository.GetAll(_cacheManager.Roles, _cacheManager.Groups, out _cachedUsers, out _cachedRoles, out _cachedGroups);
                IsCacheLoaded = true; 
            }
        }
        public void UnLoad()
        {
            lock (_cacheLock)
            {
                // Only the references are dropped, so a caller still holding a list it got earlier
                // keeps reading it unchanged.
                _cachedGroups = null;
                _cachedRoles = null;
                _cachedUsers = null;

                IsCacheLoaded = false; 
            }
        }

        private List<User> GetUsers()
        {
            lock (_cacheLock)
            {
                Load();
                return _cachedUsers;
            }
        }
        private List<Group> GetGroups()
        {
            lock (_cacheLock)
            {
                Load();
                return _cachedGroups;
            } 
        }
        private List<Role> GetRoles()
        {
            lock (_cacheLock)
            {
                Load();
                return _cachedRoles;
            }
        }
    }
}
