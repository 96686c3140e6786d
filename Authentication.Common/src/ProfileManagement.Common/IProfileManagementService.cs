/*
 * The profile WCF contract, in two forms: three operations act on a profile chosen by the session,
 * and three ForUser variants name the user, which adds UnknownUserFault. Every operation can fault
 * on a bad or expired token or on the authentication mode. Reads and deletes can also fault
 * KeyNotFoundFault, while saves declare no key fault.
 */
using System.ServiceModel;
using Authentication.Common;
using UserManagement.Common;

namespace ProfileManagement.Common
{
    /// <summary>
    /// Each user's profile: values stored under keys.
    /// </summary>
    [ServiceContract(Namespace = ContractNamespace.Value)]
    public interface IProfileManagementService
    {
        /// <summary>
        /// No user parameter, so which profile is written depends on the session of the call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        void SaveProfile(string key, string value);

        /// <summary>
        /// Calling it without a token faults InvalidTokenFault, as the tests show.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        [FaultContract(typeof(KeyNotFoundFault))]
        string GetProfile(string key);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        [FaultContract(typeof(KeyNotFoundFault))]
        void DeleteProfile(string key);

        /// <summary>
        /// Acts on the named user's profile rather than on the caller's own.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        [FaultContract(typeof(UnknownUserFault))]
        void SaveProfileForUser(string username, string key, string value);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        [FaultContract(typeof(UnknownUserFault))]
        [FaultContract(typeof(KeyNotFoundFault))]
        string GetProfileForUser(string username, string key);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(InvalidAuthenticationMode))]
        [FaultContract(typeof(UnknownUserFault))]
        [FaultContract(typeof(KeyNotFoundFault))]
        void DeleteProfileForUser(string username, string key);
    }
}
