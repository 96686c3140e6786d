/*
 * Runs the profile service end to end on the shared server. A new user logs in, then profile
 * values are saved, overwritten, read and deleted two ways: through that user's own session and
 * through the administrator's ...ForUser calls naming the user. Values belong to one user. When
 * the recovery session reads its own profile it does not see the user's keys, so it gets
 * KeyNotFoundFault.
 */
using System.ServiceModel;
using ProfileManagement.Common;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// Every class in the "Service" collection shares one ServiceFixture, and so one server and one
    /// database. xunit does not run these classes in parallel with each other.
    /// </summary>
    [Collection("Service")]
    public class ProfileTests
    {
        private readonly ServiceFixture _service;

        public ProfileTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void ProfileValuesAreSavedReadAndDeleted()
        {
            var name = TestDatabase.NewName("profile");
            // The name from NewName is unique, so this user cannot clash with users made by other
            // tests in the shared database.
            _service.Users(_service.AdminToken, s => s.CreateUser(new User { Username = name }, "secret"));
            var token = _service.Auth(null, s => s.Authenticate(name, "secret"));

            // SaveProfile returns nothing, so the lambda returns 0 to match the Func that Profiles
            // takes. The second save on the same key replaces "blue" with "red".
            _service.Profiles(token, s => { s.SaveProfile("colour", "blue"); return 0; });
            _service.Profiles(token, s => { s.SaveProfile("colour", "red"); return 0; });
            _service.Profiles(_service.AdminToken, s => { s.SaveProfileForUser(name, "size", "L"); return 0; });

            Assert.Equal("red", _service.Profiles(_service.AdminToken, s => s.GetProfileForUser(name, "colour")));
            Assert.Equal("L", _service.Profiles(token, s => s.GetProfile("size")));
            // With no user named, the admin token reads its own profile, where "colour" was never
            // saved.
            Assert.Throws<FaultException<KeyNotFoundFault>>(() => _service.Profiles(_service.AdminToken, s => s.GetProfile("colour")));

            _service.Profiles(token, s => { s.DeleteProfile("colour"); return 0; });
            _service.Profiles(_service.AdminToken, s => { s.DeleteProfileForUser(name, "size"); return 0; });
            Assert.Throws<FaultException<KeyNotFoundFault>>(() => _service.Profiles(token, s => s.GetProfile("colour")));
            // Deleting a key that is already gone faults in the same way as reading it.
            Assert.Throws<FaultException<KeyNotFoundFault>>(() => _service.Profiles(token, s => { s.DeleteProfile("size"); return 0; }));
            // Naming a user that doesn't exist gives UnknownUserFault rather than
            // KeyNotFoundFault.
            Assert.Throws<FaultException<UnknownUserFault>>(() => _service.Profiles(token, s => s.GetProfileForUser("nobody", "size")));
        }
    }
}
