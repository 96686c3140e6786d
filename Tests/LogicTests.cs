/*
 * Builds, for each test, one role with three type-wide rights and one right on object "1", a
 * group, and three users: the tested user holding the role and the group, a group mate, and a
 * stranger with neither. The tests then ask IsAllowed about plain operations, a Custom operation
 * by name, and owners, to pin how unscoped, Own and Group rights apply.
 */
using System;
using Authentication.Data.DomainObjects;
using UserManagement.DataManagement.DataManagers;
using UserManagement.Logic;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// The rules of IsAllowed, for a user whose role holds rights on one object type.
    /// </summary>
    public class LogicTests
    {
        private readonly LogicService _service = new LogicService(new DataManager(TestDatabase.Factory()));
        private readonly string _type = TestDatabase.NewName("Type");
        private readonly UserLogic _user;
        private readonly string _groupMate;
        private readonly string _stranger;

        public LogicTests()
        {
            var role = _service.CreateRole(TestDatabase.NewName("role"));
            role.Save();
            // Read with no scope, and Publish as a Custom operation with scope All, both on the
            // whole type because objectId is null.
            AddRight(role, null, new RightDetailLogic(EOperation.Read, null, null), new RightDetailLogic(EOperation.Custom, EObjectScope.All, "Publish"));
            // Delete only on object "1", which the test checks against object "2".
            AddRight(role, "1", new RightDetailLogic(EOperation.Delete, null, null));
            // Update limited to the user's own objects, and Create to objects owned by members of
            // its group.
            AddRight(role, null, new RightDetailLogic(EOperation.Update, EObjectScope.Own, null), new RightDetailLogic(EOperation.Create, EObjectScope.Group, null));
            var group = _service.CreateGroup(TestDatabase.NewName("group"));
            group.Save();
            group = _service.GetGroup(group.GroupName);

            var name = NewUser(u => { u.Roles.Add(role); u.Groups.Add(group); });
            _groupMate = NewUser(u => u.Groups.Add(group));
            _stranger = NewUser(u => { });
            _user = _service.GetUser(name);
        }

        private void AddRight(RoleLogic role, string objectId, params RightDetailLogic[] details)
        {
            role.Rights.Add(_service.CreateRight(role, _type, objectId, details));
            role.Save();
        }

        private string NewUser(Action<UserLogic> setUp)
        {
            var user = _service.CreateUser(TestDatabase.NewName("user"), "secret");
            setUp(user);
            user.Save();
            return user.UserName;
        }

        private bool IsAllowed(EOperation operation, string objectId, string owner = null)
        {
            // _service.GetUser is passed so that IsAllowed can look up the owner's user and check
            // its groups.
            return _user.IsAllowed(operation, _type, objectId, owner, _service.GetUser);
        }

        [Fact]
        public void RightsOnTheTypeOrOnOneObjectGrantTheirOperations()
        {
            Assert.True(IsAllowed(EOperation.Read, "any"));
            Assert.True(IsAllowed(EOperation.Delete, "1"));
            Assert.False(IsAllowed(EOperation.Delete, "2"));
            Assert.False(_user.IsAllowed(EOperation.Read, "Other" + _type, "any", null, _service.GetUser));
        }

        [Fact]
        public void CustomOperationsMatchTheirOperationString()
        {
            Assert.True(_user.IsAllowed("Publish", _type, "any", null, _service.GetUser));
            Assert.False(_user.IsAllowed("Archive", _type, "any", null, _service.GetUser));
        }

        [Fact]
        public void ScopesLimitTheObjectsToTheUsersOwnOrToThoseOfItsGroups()
        {
            // The owner is compared without case: the user's own name upper-cased still passes
            // Own.
            Assert.True(IsAllowed(EOperation.Update, "any", _user.UserName.ToUpperInvariant()));
            Assert.False(IsAllowed(EOperation.Update, "any", _stranger));
            Assert.True(IsAllowed(EOperation.Create, "any", _groupMate));
            Assert.False(IsAllowed(EOperation.Create, "any", _stranger));
            // An owner that resolves to no user throws rather than answering false.
            Assert.Throws<CannotResolveGroupOwnerException>(() => IsAllowed(EOperation.Create, "any", "nobody"));
        }
    }
}
