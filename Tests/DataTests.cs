/*
 * Exercises the data managers directly, without the service. Users saved with roles, groups and an
 * email are read back by a fresh manager, names and emails are compared without regard to case,
 * duplicates raise CreateException or EmailAlreadyInUseException, and groups that users hold
 * cannot be deleted. Each test makes its names with TestDatabase.NewName.
 */
using System;
using System.Linq;
using Authentication.Data.DomainObjects;
using ProfileManagement.Data;
using UserManagement.Core.Data.DataManagement;
using UserManagement.DataManagement.DataManagers;
using Xunit;

namespace Authentication.Tests
{
    public class DataTests
    {
        /// <summary>
        /// A field initializer, so each test gets a new DataManager, since xUnit creates a new
        /// class instance per test.
        /// </summary>
        private readonly DataManager _data = new DataManager(TestDatabase.Factory());

        [Fact]
        public void UsersAreSavedAndReloadedWithRolesGroupsAndHashedPasswords()
        {
            var role = _data.RoleDataManager.Create(TestDatabase.NewName("role"));
            _data.RoleDataManager.Save(role);
            var group = new Group { GroupName = TestDatabase.NewName("group") };
            _data.GroupDataManager.Save(group);
            var name = TestDatabase.NewName("User");
            var user = _data.UserDataManager.Create(name, "secret");
            user.Membership.Email = name + "@Example.com";
            user.Roles.Add(role);
            user.Groups.Add(group);
            _data.UserDataManager.Save(user);

            // A new DataManager on a new factory rather than _data, so the read-back goes through
            // a separate manager.
            var reloaded = new DataManager(TestDatabase.Factory()).UserDataManager;
            // Looked up by the lowered name although it was created with capitals, so lookups
            // ignore case.
            var read = reloaded.Get(name.ToLowerInvariant());
            Assert.Equal(new[] { role.RoleName }, read.Roles.Select(r => r.RoleName));
            Assert.Equal(new[] { group.GroupName }, read.Groups.Select(g => g.GroupName));
            Assert.Equal(name, reloaded.GetByEmail(name.ToUpperInvariant() + "@EXAMPLE.COM").UserName);
            Assert.True(reloaded.Validate(name, "secret"));
            // Passwords, unlike names, are case-sensitive.
            Assert.False(reloaded.Validate(name, "Secret"));

            // ResetPassword returns the new password, and the old one stops validating.
            var password = reloaded.ResetPassword(name);
            Assert.False(reloaded.Validate(name, "secret"));
            Assert.True(reloaded.Validate(name, password));
        }

        [Fact]
        public void TakenNamesAndEmailsAreRefused()
        {
            var name = TestDatabase.NewName("taken");
            var user = _data.UserDataManager.Create(name, "secret");
            user.Membership.Email = name + "@example.com";
            _data.UserDataManager.Save(user);
            var other = _data.UserDataManager.Create(TestDatabase.NewName("other"), "secret");
            _data.UserDataManager.Save(other);

            // The same name upper-cased still collides, with ObjectAlreadyExists as the error.
            var error = Assert.Throws<CreateException>(() => _data.UserDataManager.Save(_data.UserDataManager.Create(name.ToUpperInvariant(), "secret")));
            Assert.Equal(ECreationError.ObjectAlreadyExists, error.Error);
            Assert.Throws<EmailAlreadyInUseException>(() => _data.UserDataManager.ChangeEmail(other.UserName, name + "@EXAMPLE.com"));
            // FormOnlyAuthentication is expected to exist already, so creating it again fails.
            Assert.Throws<CreateException>(() => _data.RoleDataManager.Save(_data.RoleDataManager.Create("FormOnlyAuthentication")));
        }

        [Fact]
        public void GroupsThatUsersHoldCannotBeDeleted()
        {
            var group = new Group { GroupName = TestDatabase.NewName("held") };
            _data.GroupDataManager.Save(group);
            var user = _data.UserDataManager.Create(TestDatabase.NewName("holder"), "secret");
            user.Groups.Add(group);
            _data.UserDataManager.Save(user);

            Assert.Throws<DeleteException>(() => _data.GroupDataManager.Delete(_data.GroupDataManager.Get(group.GroupName)));
        }

        [Fact]
        public void ProfilesOfDirectoryAccountsAreKeptUnderTheLoweredName()
        {
            var name = TestDatabase.NewName("Directory");
            // The directory profile store is reached without any DataManager; a key set under one
            // casing of the name is read back under another.
            ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(name)["key"] = "value";

            Assert.Equal("value", ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(name.ToUpperInvariant())["key"]);
            // A missing key throws KeyNotFoundException rather than returning null.
            Assert.Throws<KeyNotFoundException>(() => ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(name)["other"]);
        }
    }
}
