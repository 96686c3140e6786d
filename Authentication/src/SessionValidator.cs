/*
 * Turns token checks into WCF faults for service callers. A null or empty token raises an
 * InvalidTokenFault, and a token with no live session raises a SessionExpiredFault. The other two
 * methods reuse that check: one discards the session, the other returns its remaining seconds.
 */
using Authentication.Common;
using System.ServiceModel;

namespace Authentication
{
    class SessionValidator
    {
        public static Session GetSessionAndValidate(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                throw new FaultException<InvalidTokenFault>(new InvalidTokenFault("Invalid token parameter"), "Invalid token parameter");
            }

            Session session = null;
            try
            {
                // An unknown token and an expired one look the same here, since expired sessions
                // have already been removed from the manager.
                session = SessionManager.Instance.GetSession(token);
            }
            catch (SessionExpiredException)
            {
                throw new FaultException<SessionExpiredFault>(new SessionExpiredFault("Token has expired"));
            }

            return session;
        }

        /// <summary>
        /// Throws FaultException if the token is not valid otherwise, method does nothing
        /// </summary>
        /// <param name="token">The token</param>
        public static void ValidateToken(string token)
        {
            GetSessionAndValidate(token);
        }

        public static int GetRemainingSessionTimeAndValidate(string token)
        {
            return GetSessionAndValidate(token).RemainingSessionTime;
        }
    }
}
