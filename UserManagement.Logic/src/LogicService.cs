/*
 * Wraps the data manager's user, role, group and right entities in logic objects, handing each one
 * the same IDataManager so that it reads and saves through the same manager. User, role and group
 * lookups return null when the manager returns null, and lists are turned into wrapper lists when
 * the method is called. CreateUser and CreateRole ask their data managers for the entity, while
 * CreateGroup and CreateRight build the entity here. Deleting rights by object type or object goes
 * straight to the right data manager, without any logic object.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;

namespace UserManagement.Logic
{
    /// <summary>
    /// Users, roles, groups and rights through the data manager of the authentication mode.
    /// Create methods return new objects that their first Save stores.
    /// </summary>
    public class LogicService
    {
        /// <summary>
        /// The one data manager passed to every logic object this service builds.
        /// </summary>
        private readonly IDataManager _dataManager;

        public LogicService(IDataManager dataManager)
        {
            _dataManager = dataManager;
        }

        public UserLogic GetUser(string userName)
        {
            return ToLogic(_dataManager.UserDataManager.Get(userName));
        }

        public UserLogic GetUserByEmail(string email)
        {
            return ToLogic(_dataManager.UserDataManager.GetByEmail(email));
        }

        public IEnumerable<UserLogic> GetUsers()
        {
            // ToList builds the wrappers once, so enumerating the result twice gives the same
            // UserLogic objects and does not query again.
            return _dataManager.UserDataManager.GetAll().Select(ToLogic).ToList();
        }

        public UserLogic CreateUser(string userName, string password)
        {
            return ToLogic(_dataManager.UserDataManager.Create(userName, password));
        }

        public void RefreshUsers()
        {
            _dataManager.UserDataManager.RefreshUsers();
        }

        public IEnumerable<RoleLogic> GetRoles()
        {
            return _dataManager.RoleDataManager.GetAll().Select(r => new RoleLogic(r, _dataManager)).ToList();
        }

        public RoleLogic GetRole(string roleName)
        {
            var role = _dataManager.RoleDataManager.Get(roleName);
            return role == null ? null : new RoleLogic(role, _dataManager);
        }

        public RoleLogic CreateRole(string roleName)
        {
            return new RoleLogic(_dataManager.RoleDataManager.Create(roleName), _dataManager);
        }

        public IEnumerable<GroupLogic> GetGroups()
        {
            return _dataManager.GroupDataManager.GetAll().Select(g => new GroupLogic(g, _dataManager)).ToList();
        }

        public GroupLogic GetGroup(string groupName)
        {
            var group = _dataManager.GroupDataManager.Get(groupName);
            return group == null ? null : new GroupLogic(group, _dataManager);
        }

        public GroupLogic CreateGroup(string groupName)
        {
            // Only the name is set on the new entity, and the GroupLogic constructor enumerates
            // its Rights, so a new Group must start with a non-null Rights collection.
            return new GroupLogic(new Group { GroupName = groupName }, _dataManager);
        }

        /// <summary>
        /// The names of the groups associated with the object.
        /// </summary>
        public IEnumerable<string> GetGroupsByObject(string objectType, string objectId)
        {
            // The result is a lazy query, so groups are fetched and filtered each time it is
            // enumerated. ObjectId must be equal, so a group whose right covers the whole type is
            // not listed for one object: a right on ("Document", null) does not match a call with
            // ("Document", "7").
            return _dataManager.GroupDataManager.GetAll()
                .Where(g => g.Rights.Any(r => r.ObjectType == objectType && r.ObjectId == objectId))
                .Select(g => g.GroupName);
        }

        /// <summary>
        /// A new right of the role or group, which its Save stores.
        /// </summary>
        public RightLogic CreateRight(IRightsAssignableLogic rightsAssignable, string objectType, string objectId, RightDetailLogic[] details)
        {
            // Any implementation other than RoleLogic is cast to GroupLogic, so only the two shown
            // classes are accepted; any other fails the cast with InvalidCastException.
            var owner = rightsAssignable is RoleLogic ? (IRightsAssignable)((RoleLogic)rightsAssignable).Entity : ((GroupLogic)rightsAssignable).Entity;
            // Only Owner links the right to the role or group; it is not added to their Rights
            // collection. The owner's Save rebuilds the entity's rights from Rights, so unless the
            // caller adds this right to Rights, that Save leaves it out. Null details throw when
            // the Details setter selects over them.
            return new RightLogic(new Right { Owner = owner, ObjectType = objectType, ObjectId = objectId }, _dataManager) { Details = details };
        }

        public void DeleteAllRightsForObjectType(string objectType)
        {
            _dataManager.RightDataManager.DeleteAllRightsForObjectType(objectType);
        }

        public void DeleteAllRightsForObject(string objectType, string objectId)
        {
            _dataManager.RightDataManager.DeleteAllRightsForObject(objectType, objectId);
        }

        /// <summary>
        /// Shared null guard, so GetUser, GetUserByEmail and CreateUser return null, not a wrapper
        /// around null.
        /// </summary>
        private UserLogic ToLogic(User user)
        {
            return user == null ? null : new UserLogic(user, _dataManager);
        }
    }
}
