/*
 * Checks role rights through the user-management service with the recovery user's token. It covers
 * type, object and complex rights; replacing and deleting them per role, per object and per type;
 * and CanI answers for a user holding the role. xunit builds a new instance for each test. The
 * constructor therefore gives every test its own role, and every test also uses its own object
 * type name, so no test sees another's rights in the shared database.
 */
using System.Linq;
using System.ServiceModel;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    [Collection("Service")]
    public class RightsTests
    {
        private readonly ServiceFixture _service;
        private readonly string _admin;
        /// <summary>
        /// A new role name for each instance, so each test starts from a role with no rights.
        /// </summary>
        private readonly string _role = TestDatabase.NewName("rights");

        public RightsTests(ServiceFixture service)
        {
            _service = service;
            _admin = service.AdminToken;
            // The role is created before any test body runs. Every AddOrUpdate call below needs it
            // to exist.
            _service.Users(_admin, s => s.CreateRole(_role));
        }

        [Fact]
        public void RoleRightsAreAddedReplacedAndDeleted()
        {
            var type = TestDatabase.NewName("Type");
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectType(_role, type, new[] { new RightDetail { Operation = EOperation.Read, ObjectScope = EObjectScope.Own } }));
            // A second call on the same role and type replaces the detail list rather than adding
            // to it: only Update is left.
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectType(_role, type, new[] { new RightDetail { Operation = EOperation.Update } }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObject(_role, type, "1", new[] { EOperation.Delete }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectComplex(_role, type, "2", new[] { new ComplexOperation { Operation = EOperation.Custom, OperationString = "Publish" } }));

            // Even after the object right on "1" and the complex right on "2", GetRoleRights
            // reports one right for the type, holding one detail.
            var right = Assert.Single(_service.Users(_admin, s => s.GetRoleRights(_role)));
            Assert.Equal(type, right.ObjectType);
            var detail = Assert.Single(right.Details);
            Assert.Equal("Update", detail.Operation);
            // Update was given no scope, and that reads back as the empty string. The operation
            // reads back as the enum name, "Update".
            Assert.Equal(string.Empty, detail.ObjectScope);

            // A null object id names the type-level right. After deleting it, GetRoleRights lists
            // nothing for the role.
            _service.Users(_admin, s => s.DeleteRoleRight(_role, type, null));
            Assert.Empty(_service.Users(_admin, s => s.GetRoleRights(_role)));
            // Deleting the same right again faults with UnknownRightFault, and an unknown role
            // name gives UnknownRoleFault.
            Assert.Throws<FaultException<UnknownRightFault>>(() => _service.Users(_admin, s => s.DeleteRoleRight(_role, type, null)));
            Assert.Throws<FaultException<UnknownRoleFault>>(() => _service.Users(_admin, s => s.GetRoleRights("No such role")));
        }

        [Fact]
        public void CanIAnswersFromTheRightsOfTheCallersRoles()
        {
            var type = TestDatabase.NewName("Type");
            var name = TestDatabase.NewName("cani");
            _service.Users(_admin, s => s.CreateUser(new User { Username = name, Roles = new[] { _role } }, "secret"));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectType(_role, type, new[] { new RightDetail { Operation = EOperation.Read } }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectComplex(_role, type, "7", new[] { new ComplexOperation { Operation = EOperation.Custom, OperationString = "Publish" } }));
            var token = _service.Auth(null, s => s.Authenticate(name, "secret"));

            // Four questions with their expected answers. Read on "1" is true through the
            // type-level Read. Delete on "1" is false because Delete was never granted. Publish on
            // "7" is true because the complex right names that object. Publish on "8" is false
            // because that complex right covers only "7".
            var answers = _service.Auth(token, s => s.CanI(new[]
            {
                new CanIDetail { Operation = EOperation.Read, ObjectType = type, ObjectId = "1" },
                new CanIDetail { Operation = EOperation.Delete, ObjectType = type, ObjectId = "1" },
                new CanIDetail { Operation = EOperation.Custom, OperationString = "Publish", ObjectType = type, ObjectId = "7" },
                new CanIDetail { Operation = EOperation.Custom, OperationString = "Publish", ObjectType = type, ObjectId = "8" },
            }));

            // The answers come back in the same order as the questions.
            Assert.Equal(new[] { true, false, true, false }, answers);
        }

        [Fact]
        public void RightsOfAnObjectOrAnObjectTypeAreDeletedForAllRoles()
        {
            var type = TestDatabase.NewName("Type");
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObject(_role, type, "1", new[] { EOperation.Read }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObject(_role, type, "2", new[] { EOperation.Read }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectType(_role, type, new[] { new RightDetail { Operation = EOperation.Read } }));
            _service.Users(_admin, s => s.AddOrUpdateRoleRightOnObjectType(_role, "Kept" + type, new[] { new RightDetail { Operation = EOperation.Read } }));

            // Removes the rights on object "1" for every role, while the right on object "2"
            // stays.
            _service.Users(_admin, s => s.DeleteAllRightsForObject(type, "1"));
            // A null object id is refused with a plain FaultException, and its message must not
            // contain the text "objectId".
            var fault = Assert.Throws<FaultException>(() => _service.Users(_admin, s => s.DeleteAllRightsForObject(type, null)));
            Assert.DoesNotContain("objectId", fault.Message);
            // The right on "1" is already gone, so deleting it for the role faults. The right on
            // "2" can still be deleted.
            Assert.Throws<FaultException<UnknownRightFault>>(() => _service.Users(_admin, s => s.DeleteRoleRight(_role, type, "1")));
            _service.Users(_admin, s => s.DeleteRoleRight(_role, type, "2"));

            _service.Users(_admin, s => s.DeleteAllRightsForObjectType(type));
            // Deleting by type matched the whole type name. The type whose name only adds the
            // "Kept" prefix still has its right.
            Assert.Equal(new[] { "Kept" + type }, _service.Users(_admin, s => s.GetRoleRights(_role)).Select(r => r.ObjectType));

            // Removes everything left for the role, here the "Kept" type right.
            _service.Users(_admin, s => s.DeleteAllRoleRights(_role));
            Assert.Empty(_service.Users(_admin, s => s.GetRoleRights(_role)));
        }
    }
}
