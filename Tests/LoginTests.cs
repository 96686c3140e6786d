using System.ServiceModel;
using Authentication.Common;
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
        public void RecoveryUserLogsInAndAWrongPasswordIsRefused()
        {
            var token = _service.Auth(null, s => s.Authenticate("RecoveryUser", ServiceFixture.RecoveryPassword()));

            Assert.Equal("RecoveryUser", _service.Auth(token, s => s.GetUserByToken(token)).Username);
            Assert.Throws<FaultException<ValidateUserFault>>(() => _service.Auth(null, s => s.Authenticate("RecoveryUser", "wrong")));
        }

        [Fact]
        public void CallsWithoutTokenOrWithUnknownTokenAreRefused()
        {
            Assert.Throws<FaultException<InvalidTokenFault>>(() => _service.Users(null, s => s.GetAllRoles()));
            Assert.Throws<FaultException<SessionExpiredFault>>(() => _service.Users("unknown", s => s.GetAllRoles()));
            Assert.Contains("TORBETOR Administrator", _service.Users(_service.AdminToken, s => s.GetAllRoles()));
        }
    }
}
