/*
 * Gives out one instance of each data manager per DataManager object and creates each one the
 * first time its property is read. All the managers share the same UnitOfWorkFactory. The role and
 * group managers also share one CacheManager, and they receive the right manager that the
 * RightDataManager property creates.
 */
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.Cache;

namespace UserManagement.DataManagement.DataManagers
{
    /// <summary>
    /// The data managers of the database, each created on first use.
    /// </summary>
    public class DataManager : IDataManager
    {
        private readonly UnitOfWorkFactory _unitOfWorkFactory;
        private readonly CacheManager _cache;
        private IUserDataManager _userDataManager;
        private IRoleDataManager _roleDataManager;
        private IRightDataManager _rightDataManager;
        private IGroupDataManager _groupDataManager;

        public DataManager(UnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            // The role and group managers are given this one cache, so both read from the same
            // CacheManager.
            _cache = new CacheManager(unitOfWorkFactory);
        }

        public IUserDataManager UserDataManager
        {
            get { return _userDataManager ?? (_userDataManager = new UserDataManager(_unitOfWorkFactory)); }
        }

        public IRoleDataManager RoleDataManager
        {
            // Reads the property rather than the field, so the right manager is created first if
            // needed and the role manager holds the same instance that later callers get.
            get { return _roleDataManager ?? (_roleDataManager = new RoleDataManager(_unitOfWorkFactory, _cache, RightDataManager)); }
        }

        public IRightDataManager RightDataManager
        {
            get { return _rightDataManager ?? (_rightDataManager = new RightDataManager(_unitOfWorkFactory)); }
        }

        public IGroupDataManager GroupDataManager
        {
            get { return _groupDataManager ?? (_groupDataManager = new GroupDataManager(_unitOfWorkFactory, _cache, RightDataManager)); }
        }
    }
}
