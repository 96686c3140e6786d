namespace Authentication.Common
{
    public static class AuthenticationExtensions
    {
        /// <summary>
        /// Separates the trusted account from the account it acts for, as in
        /// "DOMAIN\trusted|DOMAIN\user".
        /// </summary>
        public const char TrustedUserSeparator = '|';

        public static bool IsTrustedUser(this string userName)
        {
            return userName.Split(TrustedUserSeparator).Length == 2;
        }

        /// <summary>
        /// The trusted account first, then the account it acts for.
        /// </summary>
        public static string[] GetTrustedUser(this string userName)
        {
            return userName.Split(TrustedUserSeparator);
        }

        /// <summary>
        /// Splits "DOMAIN\user"; false when the name has no domain or no user part.
        /// </summary>
        public static bool TryGetDomainAndUserName(string name, out string domain, out string userName)
        {
            var parts = (name ?? string.Empty).Split('\\');
            var valid = parts.Length == 2 && parts[0].Length > 0 && parts[1].Length > 0;
            domain = valid ? parts[0] : null;
            userName = valid ? parts[1] : null;
            return valid;
        }
    }
}
