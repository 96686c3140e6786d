/*
 * Exposes the Active Directory flavour of the four data managers behind IDataManager. The
 * constructor builds one shared data cache from the unit-of-work factory and a directory cache
 * over the given context. Each manager is created on the first access of its property and reused
 * afterwards. The role and group managers take the same RightDataManager through that property.
 * Dispose disposes the shared cache and drops the directory lists.
 */
using System;
using System.DirectoryServices.AccountManagement;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.ActiveDirectory.Cache;
using UserManagement.DataManagement.DataManagers;

namespace UserManagement.DataManagement.ActiveDirectory.DataManagers
{
    public class DataManager : IDataManager, IDisposable
    {
        private readonly CacheManager _adCache;
        private readonly DataManagement.Cache.CacheManager _cache;
        private readonly UnitOfWorkFactory _unitOfWorkFactory;
        private GroupDataManager _groupDataManager;
        private RightDataManager _rightDataManager;
        private RoleDataManager _roleDataManager;
        private UserDataManager _userDataManager;

        /// <summary>
        /// Provides the data managers for the Active Directory membership provider.        
        /// </summary>
        /// <param name="unitOfWorkFactory"></param>
        /// <param name="context">The directory, given as "context" when the data manager is resolved.</param>
        public DataManager(UnitOfWorkFactory unitOfWorkFactory, PrincipalContext context)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _cache = new DataManagement.Cache.CacheManager(unitOfWorkFactory);
            // This must come after the shared cache, because the directory cache loads in its
            // constructor and reads the shared cache's roles and groups.
            _adCache = new CacheManager(_cache, context);
        }

        public IUserDataManager UserDataManager
        {
            // Users get only the directory cache; roles and groups also get the shared cache and
            // the rights manager.
            get { return _userDataManager ?? (_userDataManager = new UserDataManager(_unitOfWorkFactory, _adCache)); }
        }
        public IRoleDataManager RoleDataManager
        {
            get
            {
                return _roleDataManager ??
                       (_roleDataManager = new RoleDataManager(_unitOfWorkFactory, _cache, RightDataManager, _adCache));
            }
        }
        public IRightDataManager RightDataManager
        {
            get { return _rightDataManager ?? (_rightDataManager = new RightDataManager(_unitOfWorkFactory)); }
        }
        public IGroupDataManager GroupDataManager
        {
            get
            {
                return _groupDataManager ??
                       (_groupDataManager = new GroupDataManager(_unitOfWorkFactory, _cache, RightDataManager, _adCache));
            }
        }


        public void Dispose()
        {
            _cache.Dispose();
            // Unloading only drops references, so a later read through one of the managers would
            // load the directory again.
            _adCache.UnLoad();   
        }
    }
}
