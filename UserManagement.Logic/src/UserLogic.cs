/*
 * Wraps one user entity, with its roles and groups as editable logic collections and a pending
 * password. Save copies those collections into the entity, saves it, and only then applies the
 * password. Permission checks use only the rights of Roles, held in memory. Group scope compares
 * Groups with the groups of the owner that resolveOwner returns. Login date, validation and
 * password reset ask the user data manager by UserName on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;

namespace UserManagement.Logic
{
    public class UserLogic
    {
        private readonly User _user;
        private readonly IDataManager _dataManager;
        /// <summary>
        /// Pending password, written only through Password, which has no getter. Null means Save
        /// changes no password.
        /// </summary>
        private string _newPassword;

        internal UserLogic(User user, IDataManager dataManager)
        {
            _user = user;
            _dataManager = dataManager;
            // Built once, like Rights in RightsAssignableLogic: Save writes back these
            // collections, not the entity's own.
            Roles = user.Roles.Select(r => new RoleLogic(r, dataManager)).ToList();
            Groups = user.Groups.Select(g => new GroupLogic(g, dataManager)).ToList();
        }

        public string UserName
        {
            get { return _user.UserName; }
        }

        public string Email
        {
            // The setter changes only the in-memory entity; it is stored by the next Save.
            get { return _user.Membership.Email; }
            set { _user.Membership.Email = value; }
        }

        /// <summary>
        /// The new password, given to the user by Save.
        /// </summary>
        public string Password
        {
            set { _newPassword = value; }
        }

        public ICollection<RoleLogic> Roles { get; private set; }
        public ICollection<GroupLogic> Groups { get; private set; }

        public DateTime LastLoginDate
        {
            get { return _dataManager.UserDataManager.GetLastLoginDate(UserName); }
        }

        public void Save()
        {
            // The entity's roles and groups become exactly Roles and Groups. This saves only the
            // user's links to them; each role's rights are written by that role's own Save.
            _user.Roles.Clear();
            foreach (var role in Roles)
            {
                _user.Roles.Add(role.Entity);
            }
            _user.Groups.Clear();
            foreach (var group in Groups)
            {
                _user.Groups.Add(group.Entity);
            }
            _dataManager.UserDataManager.Save(_user);

            // Runs after the entity save and only when a password was set. The value is cleared
            // after ChangePassword returns, so a second Save does not change it again. If
            // ChangePassword throws, the value stays pending and the next Save tries again.
            if (_newPassword != null)
            {
                _dataManager.UserDataManager.ChangePassword(UserName, _newPassword);
                _newPassword = null;
            }
        }

        public void Delete()
        {
            _dataManager.UserDataManager.Delete(_user);
        }

        public bool ValidateUser(string password)
        {
            return _dataManager.UserDataManager.Validate(UserName, password);
        }

        /// <summary>
        /// Gives the user a new password and returns it.
        /// </summary>
        public string ResetPassword()
        {
            return _dataManager.UserDataManager.ResetPassword(UserName);
        }

        public bool IsAllowed(EOperation operation, string objectType, string objectId, string owner, Func<string, UserLogic> resolveOwner)
        {
            // Matches details by enum alone, so asking for EOperation.Custom matches any custom
            // detail, whatever its operation string.
            return IsAllowed(d => d.Operation == operation, objectType, objectId, owner, resolveOwner);
        }

        public bool IsAllowed(string operationString, string objectType, string objectId, string owner, Func<string, UserLogic> resolveOwner)
        {
            // Only Custom details whose OperationString is exactly equal match, compared ordinally
            // and with case.
            return IsAllowed(d => d.Operation == EOperation.Custom && d.OperationString == operationString, objectType, objectId, owner, resolveOwner);
        }

        /// <summary>
        /// Granted when a role of the user holds a right on the object type, for every object or
        /// for this one, with a matching detail whose scope holds the object.
        /// </summary>
        /// <exception cref="CannotResolveGroupOwnerException">A group scope is tried and the owner is unknown.</exception>
        private bool IsAllowed(Func<RightDetailLogic, bool> matches, string objectType, string objectId, string owner, Func<string, UserLogic> resolveOwner)
        {
            // Only Roles are searched, so a right held by one of the user's groups grants nothing
            // here. A right with a null ObjectId covers every object of its type: a Read detail on
            // ("Document", null) allows Read on "7", but a right on ("Document", "8") does not.
            var details = Roles
                .SelectMany(role => role.Rights)
                .Where(right => right.ObjectType == objectType && (right.ObjectId == null || right.ObjectId == objectId))
                .SelectMany(right => right.Details)
                .Where(matches);
            // Any stops at the first detail in scope. resolveOwner is called, and the exception
            // can be thrown, only if a Group-scope detail comes before any other matching detail
            // in scope. No matching detail gives false.
            return details.Any(detail => IsInScope(detail.ObjectScope, owner, resolveOwner));
        }

        private bool IsInScope(EObjectScope? scope, string owner, Func<string, UserLogic> resolveOwner)
        {
            switch (scope)
            {
                case EObjectScope.Own:
                    // Ignores case, so the owner "ALICE" matches the user "alice". A null owner
                    // never matches a user with a name.
                    return string.Equals(owner, UserName, StringComparison.OrdinalIgnoreCase);
                case EObjectScope.Group:
                    // Called again for each Group-scope detail that is tried; the result is not
                    // cached.
                    var ownerUser = resolveOwner(owner);
                    if (ownerUser == null)
                    {
                        throw new CannotResolveGroupOwnerException(owner);
                    }
                    // Group names are compared with ==, so the compare is ordinal and
                    // case-sensitive. A user, or an owner, with no groups is never in group scope.
                    return ownerUser.Groups.Any(g => Groups.Any(mine => mine.GroupName == g.GroupName));
                default:
                    // Reached by All and by a null scope, both of which hold every object.
                    return true;
            }
        }
    }
}
