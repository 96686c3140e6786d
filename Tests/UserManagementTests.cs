/*
 * Covers user, role and group administration through the user-management service, using the
 * recovery user's token. The tests cover the user lifecycle, with names and e-mails matched
 * ignoring case, and the refusal of taken names, taken e-mails and unknown roles, groups or users.
 * They also check that form-authenticated users get a fixed role and that a password change ends
 * the user's other sessions. The remaining tests cover role and group lifecycles and the
 * protection of built-in roles and roles in use. Unique names from NewName keep tests apart in the
 * shared database, and faults are checked by their typed details.
 */
using System;
using System.Linq;
using System.ServiceModel;
using Authentication.Common;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    [Collection("Service")]
    public class UserManagementTests
    {
        private readonly ServiceFixture _service;
        private readonly string _admin;

        public UserManagementTests(ServiceFixture service)
        {
            _service = service;
            // AdminToken opens a new recovery session each time, so each test instance logs in
            // once and keeps that token.
            _admin = service.AdminToken;
        }

        [Fact]
        public void UsersAreCreatedReadUpdatedAndDeleted()
        {
            var name = TestDatabase.NewName("user");
            var role = TestDatabase.NewName("role");
            var group = TestDatabase.NewName("group");
            _service.Users(_admin, s => s.CreateRole(role));
            _service.Users(_admin, s => s.CreateGroup(group));
            // The e-mail comes from the unique name, so it is unique too and the duplicate checks
            // cannot hit another test's user.
            _service.Users(_admin, s => s.CreateUser(new User { Username = name, Email = name + "@example.com", Roles = new[] { role } }, "secret"));

            // UpdateUser sets the e-mail, roles and groups. This is where the group is added and
            // the e-mail changes.
            _service.Users(_admin, s => s.UpdateUser(new User { Username = name, Email = "new" + name + "@example.com", Roles = new[] { role }, Groups = new[] { group } }));

            // The name is upper-cased, so the user must be found ignoring case.
            var read = _service.Users(_admin, s => s.GetUserByUsername(name.ToUpperInvariant()));
            Assert.Equal(new[] { role }, read.Roles);
            Assert.Equal(new[] { group }, read.Groups);
            // E-mail lookup ignores case as well: the "NEW" prefix is upper-case while the saved
            // value starts with "new".
            Assert.Equal(name, _service.Users(_admin, s => s.GetUserByEmail("NEW" + name + "@example.com")).Username);
            Assert.Contains(name, _service.Users(_admin, s => s.GetUsers()).Select(u => u.Username));
            _service.Users(_admin, s => s.RefreshUsers());

            _service.Users(_admin, s => s.DeleteUser(name));
            // Reading a deleted user returns null rather than faulting, but deleting it again
            // gives UnknownUserFault.
            Assert.Null(_service.Users(_admin, s => s.GetUserByUsername(name)));
            Assert.Throws<FaultException<UnknownUserFault>>(() => _service.Users(_admin, s => s.DeleteUser(name)));
        }

        [Fact]
        public void TakenNamesAndEmailsAndUnknownRolesAreRefused()
        {
            var name = TestDatabase.NewName("taken");
            _service.Users(_admin, s => s.CreateUser(new User { Username = name, Email = name + "@example.com" }, "secret"));

            // The same name in upper case counts as taken, and the fault's detail names "User".
            var nameFault = Assert.Throws<FaultException<ObjectAlreadyExistsFault>>(() => _service.Users(_admin, s => s.CreateUser(new User { Username = name.ToUpperInvariant() }, "secret")));
            Assert.Equal("User", nameFault.Detail.ObjectName);
            // An e-mail that differs only in the case of its domain counts as taken, and the
            // detail names "Email".
            var emailFault = Assert.Throws<FaultException<ObjectAlreadyExistsFault>>(() => _service.Users(_admin, s => s.CreateUser(new User { Username = TestDatabase.NewName("other"), Email = name + "@EXAMPLE.com" }, "secret")));
            Assert.Equal("Email", emailFault.Detail.ObjectName);
            Assert.Throws<FaultException<UnknownRoleFault>>(() => _service.Users(_admin, s => s.CreateUser(new User { Username = TestDatabase.NewName("other"), Roles = new[] { "No such role" } }, "secret")));
            // UpdateUser checks the groups it is given, and it refuses a user that doesn't exist.
            Assert.Throws<FaultException<UnknownGroupFault>>(() => _service.Users(_admin, s => s.UpdateUser(new User { Username = name, Groups = new[] { "No such group" } })));
            Assert.Throws<FaultException<UnknownUserFault>>(() => _service.Users(_admin, s => s.UpdateUser(new User { Username = TestDatabase.NewName("nobody") })));
        }

        [Fact]
        public void FormAuthentifiedUsersGetTheFormOnlyRole()
        {
            var name = TestDatabase.NewName("form");
            // The user is given an empty role list, yet reads back with only
            // FormOnlyAuthentication.
            _service.Users(_admin, s => s.CreateFormAuthentifiedUser(new User { Username = name, Roles = new string[0] }, "secret"));

            Assert.Equal(new[] { "FormOnlyAuthentication" }, _service.Users(_admin, s => s.GetUserByUsername(name)).Roles);
        }

        [Fact]
        public void ChangePasswordEndsTheOtherSessionsOfTheUser()
        {
            var name = TestDatabase.NewName("pass");
            // The user holds the administrator role, so its own session is allowed to call
            // ChangePassword.
            _service.Users(_admin, s => s.CreateUser(new User { Username = name, Roles = new[] { "TORBETOR Administrator" } }, "old"));
            var first = _service.Auth(null, s => s.Authenticate(name, "old"));
            var second = _service.Auth(null, s => s.Authenticate(name, "old"));

            _service.Users(first, s => s.ChangePassword(name, "new"));

            // The session that changed the password still has time left, while the user's other
            // session now ends with SessionExpiredFault.
            Assert.True(_service.Auth(first, s => s.GetRemainingSessionTime()) > 0);
            Assert.Throws<FaultException<SessionExpiredFault>>(() => _service.Auth(second, s => s.GetRemainingSessionTime()));
            // The old password is refused with ValidateUserFault and the new one is accepted.
            Assert.Throws<FaultException<ValidateUserFault>>(() => _service.Auth(null, s => s.Authenticate(name, "old")));
            _service.Auth(null, s => s.Authenticate(name, "new"));
            Assert.Throws<FaultException<UnknownUserFault>>(() => _service.Users(_admin, s => s.ChangePassword(TestDatabase.NewName("nobody"), "new")));
        }

        [Fact]
        public void RolesAreCreatedRenamedAndDeleted()
        {
            var role = TestDatabase.NewName("role");
            var renamed = TestDatabase.NewName("renamed");
            _service.Users(_admin, s => s.CreateRole(role));
            // Creating the same role twice gives ObjectAlreadyExistsFault.
            Assert.Throws<FaultException<ObjectAlreadyExistsFault>>(() => _service.Users(_admin, s => s.CreateRole(role)));

            // After a rename only the new name is listed.
            _service.Users(_admin, s => s.RenameRole(role, renamed));
            Assert.Contains(renamed, _service.Users(_admin, s => s.GetAllRoles()));
            Assert.DoesNotContain(role, _service.Users(_admin, s => s.GetAllRoles()));

            _service.Users(_admin, s => s.DeleteRole(renamed));
            Assert.DoesNotContain(renamed, _service.Users(_admin, s => s.GetAllRoles()));
            // Deleting the role again gives UnknownRoleFault.
            Assert.Throws<FaultException<UnknownRoleFault>>(() => _service.Users(_admin, s => s.DeleteRole(renamed)));
        }

        [Fact]
        public void BuiltInRolesAndRolesInUseCannotBeDeleted()
        {
            var role = TestDatabase.NewName("used");
            _service.Users(_admin, s => s.CreateRole(role));
            _service.Users(_admin, s => s.CreateUser(new User { Username = TestDatabase.NewName("holder"), Roles = new[] { role } }, "secret"));

            // A role held by a user can't be deleted. FormOnlyAuthentication can't be deleted
            // either, and the administrator role can't even be renamed; each case gives
            // CannotDeleteObjectFault.
            Assert.Throws<FaultException<CannotDeleteObjectFault>>(() => _service.Users(_admin, s => s.DeleteRole(role)));
            Assert.Throws<FaultException<CannotDeleteObjectFault>>(() => _service.Users(_admin, s => s.DeleteRole("FormOnlyAuthentication")));
            Assert.Throws<FaultException<CannotDeleteObjectFault>>(() => _service.Users(_admin, s => s.RenameRole("TORBETOR Administrator", TestDatabase.NewName("x"))));
        }

        [Fact]
        public void GroupsAreCreatedAssociatedRenamedAndDeleted()
        {
            var group = TestDatabase.NewName("group");
            var renamed = TestDatabase.NewName("renamed");
            _service.Users(_admin, s => s.CreateGroup(group));
            Assert.Throws<FaultException<ObjectAlreadyExistsFault>>(() => _service.Users(_admin, s => s.CreateGroup(group)));

            // Links the group to object id "42" of type "Document".
            _service.Users(_admin, s => s.AddGroupObjectAssociation(group, "Document", "42"));
            _service.Users(_admin, s => s.RenameGroup(group, renamed));
            // The link follows the rename and shows the new group name.
            Assert.Equal(new[] { renamed }, _service.Users(_admin, s => s.GetGroupsAssociatedToObject("Document", "42")));
            Assert.Contains(renamed, _service.Users(_admin, s => s.GetAllGroups()));

            _service.Users(_admin, s => s.DeleteGroupObjectAssociation(renamed, "Document", "42"));
            Assert.Empty(_service.Users(_admin, s => s.GetGroupsAssociatedToObject("Document", "42")));
            // Removing a link that doesn't exist gives UnknownRightFault, not UnknownGroupFault.
            Assert.Throws<FaultException<UnknownRightFault>>(() => _service.Users(_admin, s => s.DeleteGroupObjectAssociation(renamed, "Document", "42")));

            _service.Users(_admin, s => s.DeleteGroup(renamed));
            Assert.DoesNotContain(renamed, _service.Users(_admin, s => s.GetAllGroups()));
            // The group is gone, so deleting it again gives UnknownGroupFault.
            Assert.Throws<FaultException<UnknownGroupFault>>(() => _service.Users(_admin, s => s.DeleteGroup(renamed)));
        }
    }
}
