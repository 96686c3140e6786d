/*
 * Drives the three services through ServiceFixture, which the Service collection shares, passing a
 * token or null with each call. Covers the recovery user, login by name or email with
 * case-insensitive matching, logout ending one session only, refusal of bad credentials and of
 * missing or unknown tokens, and the reported mode and enums.
 */
using System;
using System.IO;
using System.ServiceModel;
using Authentication.Common;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    [Collection("Service")]
    public class LoginTests
    {
        private readonly ServiceFixture _service;

        public LoginTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void RecoveryUserIsWrittenToItsFileAndLogsIn()
        {
            // Called without a token; the user of the fixture's AdminToken then holds exactly the
            // role given here.
            _service.Users(null, s => s.CreateRecoveryUser(new[] { "TORBETOR Administrator" }));

            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RecoveryUser", "RecoveryUser.txt"));
            Assert.StartsWith("Recovery user : RecoveryUser", text);
            var token = _service.AdminToken;
            Assert.Equal(new[] { "TORBETOR Administrator" }, _service.Auth(token, s => s.GetUserByToken(token)).Roles);
            Assert.Throws<FaultException<UnknownRoleFault>>(() => _service.Users(null, s => s.CreateRecoveryUser(new[] { "No such role" })));
        }

        [Fact]
        public void UsersLogInByNameOrEmailAndLogOut()
        {
            var name = TestDatabase.NewName("login");
            _service.Users(_service.AdminToken, s => s.CreateUser(new User { Username = name, Email = name + "@example.com" }, "secret"));

            var token = _service.Auth(null, s => s.Authenticate(name.ToUpperInvariant(), "secret"));
            Assert.Equal(name, _service.Auth(token, s => s.GetUserByToken(token)).Username);
            var byEmail = _service.Auth(null, s => s.AuthenticateWithEmail(name.ToUpperInvariant() + "@example.com", "secret"));
            // Two logins of the same user yield distinct tokens.
            Assert.NotEqual(token, byEmail);

            _service.Auth(token, s => { s.Logout(token); return 0; });
            // After Logout the token faults SessionExpiredFault, not InvalidTokenFault, while the
            // email session stays live.
            Assert.Throws<FaultException<SessionExpiredFault>>(() => _service.Auth(token, s => s.GetRemainingSessionTime()));
            Assert.True(_service.Auth(byEmail, s => s.GetRemainingSessionTime()) > 0);
        }

        [Fact]
        public void WrongCredentialsAreRefused()
        {
            Assert.Throws<FaultException<ValidateUserFault>>(() => _service.Auth(null, s => s.Authenticate("RecoveryUser", "wrong")));
            // An unknown user faults the same way as a wrong password.
            Assert.Throws<FaultException<ValidateUserFault>>(() => _service.Auth(null, s => s.Authenticate("nobody", "secret")));
            Assert.Throws<FaultException<ValidateUserFault>>(() => _service.Auth(null, s => s.AuthenticateWithEmail("nobody@example.com", "secret")));
        }

        [Fact]
        public void CallsWithoutTokenOrWithUnknownTokenAreRefused()
        {
            Assert.Throws<FaultException<InvalidTokenFault>>(() => _service.Users(null, s => s.GetAllRoles()));
            // A missing token faults InvalidTokenFault, and an unknown one SessionExpiredFault.
            Assert.Throws<FaultException<SessionExpiredFault>>(() => _service.Users("unknown", s => s.GetAllRoles()));
            Assert.Throws<FaultException<InvalidTokenFault>>(() => _service.Profiles(null, s => s.GetProfile("key")));
            Assert.Contains("TORBETOR Administrator", _service.Users(_service.AdminToken, s => s.GetAllRoles()));
        }

        [Fact]
        public void ModeAndEnumsAreReported()
        {
            Assert.Equal(EAuthenticationMode.Normal, _service.Auth(null, s => s.GetAuthenticationMode()));
            var enums = _service.Users(null, s => s.GetEnums());
            // The order of the names is checked, so GetEnums must return them in this order.
            Assert.Equal(new[] { "Operation", "ObjectScope", "Object" }, Array.ConvertAll(enums, e => e.Name));
            Assert.Contains("Custom", enums[0].Values);
        }
    }
}
