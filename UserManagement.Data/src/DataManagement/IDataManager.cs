/*
 * Data-access contracts, one manager for each kind of entity: users, roles, rights and groups.
 * IDataManager gathers the four so one object can hand them to the logic layer. Users and roles
 * have a Create method, and every manager has Save and Delete. Rights are looked up through the
 * entity they are assigned to and can also be removed in bulk by object type or by object.
 */
using System;
using System.Collections.Generic;
using Authentication.Data.DomainObjects;
using ProjectBase.Utils;

namespace UserManagement.Core.Data.DataManagement
{
    public interface IDataManager
    {
        IUserDataManager UserDataManager { get; }
        IRoleDataManager RoleDataManager { get; }
        IRightDataManager RightDataManager { get; }
        IGroupDataManager GroupDataManager { get; }
    }

    /// <summary>
    /// User names and e-mails match ignoring case. Create returns a new user that the first Save
    /// inserts.
    /// </summary>
    public interface IUserDataManager
    {
        IEnumerable<User> GetAll();
        void RefreshUsers();
        User Get(string userName);
        User GetByEmail(string email);
        User Create(string userName, string password);
        void ChangePassword(string userName, string password);
        void Save(User user);
        bool Validate(string userName, string password);
        void Delete(User user);
        DateTime GetLastLoginDate(string userName);
        string ResetPassword(string userName);
        void ChangeEmail(string userName, string email);
    }

    public interface IRoleDataManager
    {
        IEnumerable<Role> GetAll();
        Role Get(string roleName);
        Role Create(string roleName);
        void Save(Role role);
        void Delete(Role role);
        void Rename(Role role, string newRoleName);
    }

    public interface IGroupDataManager
    {
        IEnumerable<Group> GetAll();
        Group Get(string groupName);
        void Save(Group group);
        void Delete(Group group);
        void Rename(Group group, string newGroupName);
    }

    public interface IRightDataManager
    {
        IEnumerable<Right> GetAll();
        /// <summary>
        /// Finds a right by its assignable entity, its object type and an optional object id, which
        /// is null when left out.
        /// </summary>
        Right Get(IRightsAssignable entity, string objectType, string objectId = null);
        void Save(Right right);
        void Delete(Right right);
        /// <summary>
        /// These two bulk deletes take no entity, unlike Delete, which takes a single right.
        /// </summary>
        void DeleteAllRightsForObjectType(string objectType);
        void DeleteAllRightsForObject(string objectType, string objectId);
        /// <summary>
        /// Raised when a right is deleted. The right travels in EventArgs&lt;Right&gt;.
        /// </summary>
        event EventHandler<EventArgs<Right>> RightDeleted;
    }
}
