/*
 * The authentication WCF contract, in which each operation lists the fault details a client may
 * receive. Login operations return a token string. Logout and GetUserByToken take the token as an
 * argument, while GetRemainingSessionTime and CanI take none but still declare token faults.
 */
using System.ServiceModel;
using UserManagement.Common;

namespace Authentication.Common
{
    /// <summary>
    /// Logging in and out, the session, and what the logged-in user may do.
    /// </summary>
    [ServiceContract(Namespace = ContractNamespace.Value)]
    public interface IAuthenticationService
    {
        /// <summary>
        /// Returns a session token; the tests log in with the user name upper-cased and get
        /// ValidateUserFault for a wrong password or unknown name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ValidateUserFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        string Authenticate(string username, string password);

        [OperationContract]
        [FaultContract(typeof(ValidateUserFault))]
        string AuthenticateWithNtlmCredentials();

        [OperationContract]
        [FaultContract(typeof(ValidateUserFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        string AuthenticateWithEmail(string email, string password);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        void Logout(string token);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        int GetRemainingSessionTime();

        /// <summary>
        /// Declares no token fault, and the tests call it without a token.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        EAuthenticationMode GetAuthenticationMode();

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        User GetUserByToken(string token);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        bool[] CanI(CanIDetail[] details);

        [OperationContract]
        string GetVersion();
    }
}
