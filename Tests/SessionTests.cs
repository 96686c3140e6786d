/*
 * Checks session timing and live sessions on the fixture's server. Timing: one user gets two
 * sessions. One of them makes a user-management call after 16 seconds, which restarts its clock.
 * The other is only polled with GetRemainingSessionTime, which the test expects not to restart it.
 * A second test expects UpdateUser to change the roles and groups of a session that is already
 * open.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Authentication.Common;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// The test configuration's SessionDuration is 30 seconds.
    /// </summary>
    [Collection("Service")]
    public class SessionTests
    {
        private readonly ServiceFixture _service;

        public SessionTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SessionsExpireUnlessAValidatedCallResetsThem()
        {
            var name = TestDatabase.NewName("session");
            _service.Users(_service.AdminToken, s => s.CreateUser(new User { Username = name }, "secret"));
            var used = _service.Auth(null, s => s.Authenticate(name, "secret"));
            var polled = _service.Auth(null, s => s.Authenticate(name, "secret"));

            // At 16 s the used session is back to 30, and 28..30 allows for call time. The polled
            // one has 30 - 16 = 14 left, so 12..14.
            Thread.Sleep(TimeSpan.FromSeconds(16));
            _service.Users(used, s => s.GetAllGroups());
            Assert.InRange(_service.Auth(used, s => s.GetRemainingSessionTime()), 28, 30);
            Assert.InRange(_service.Auth(polled, s => s.GetRemainingSessionTime()), 12, 14);

            Thread.Sleep(TimeSpan.FromSeconds(16));
            // The polled session has been idle about 32 s, past 30, so it has expired. The used
            // one has been idle 16 s, leaving 14.
            Assert.Throws<FaultException<SessionExpiredFault>>(() => _service.Auth(polled, s => s.GetRemainingSessionTime()));
            Assert.InRange(_service.Auth(used, s => s.GetRemainingSessionTime()), 12, 14);
        }

        [Fact]
        public void UpdateUserChangesTheRolesAndGroupsOfLiveSessions()
        {
            var name = TestDatabase.NewName("live");
            var group = TestDatabase.NewName("livegroup");
            _service.Users(_service.AdminToken, s => s.CreateGroup(group));
            _service.Users(_service.AdminToken, s => s.CreateUser(new User { Username = name }, "secret"));
            var token = _service.Auth(null, s => s.Authenticate(name, "secret"));

            _service.Users(_service.AdminToken, s => s.UpdateUser(new User { Username = name, Roles = new[] { "TORBETOR Administrator" }, Groups = new[] { group } }));

            // Reads the SessionManager singleton directly. This works only because the fixture
            // hosts the server in the test process.
            var live = SessionManager.Instance.GetActiveUser(token);
            Assert.Equal(new[] { "TORBETOR Administrator" }, live.Roles);
            Assert.Equal(new[] { group }, live.Groups);
        }
    }
}
