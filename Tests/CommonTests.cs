/*
 * Pins the string conventions of AuthenticationExtensions: a pipe joining two accounts makes a
 * trusted user, and a backslash split counts only when both sides are non-empty.
 */
using Authentication.Common;
using Xunit;

namespace Authentication.Tests
{
    public class CommonTests
    {
        [Fact]
        public void TrustedUserNamesHoldTheTrustedAccountAndTheAccountItActsFor()
        {
            Assert.True(@"DOMAIN\service|DOMAIN\jdoe".IsTrustedUser());
            Assert.Equal(new[] { @"DOMAIN\service", @"DOMAIN\jdoe" }, @"DOMAIN\service|DOMAIN\jdoe".GetTrustedUser());
            // One account alone splits into one part, not two.
            Assert.False(@"DOMAIN\jdoe".IsTrustedUser());
        }

        [Fact]
        public void DomainAndUserNameAreSplitOnlyWhenBothArePresent()
        {
            string domain, user;
            Assert.True(AuthenticationExtensions.TryGetDomainAndUserName(@"DOMAIN\jdoe", out domain, out user));
            Assert.Equal("DOMAIN", domain);
            Assert.Equal("jdoe", user);
            Assert.False(AuthenticationExtensions.TryGetDomainAndUserName("jdoe", out domain, out user));
            // An empty domain before the backslash fails, just like a name with no backslash.
            Assert.False(AuthenticationExtensions.TryGetDomainAndUserName(@"\jdoe", out domain, out user));
        }
    }
}
