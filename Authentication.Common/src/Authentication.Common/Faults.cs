/*
 * Fault details that the authentication contract declares on its operations. Each subclass only
 * fixes which fault type a client catches as FaultException of that type, and each carries just
 * the inherited Message, serialized in the contract namespace.
 */
using System.Runtime.Serialization;

namespace Authentication.Common
{
    /// <summary>
    /// What every fault of the service carries: its message.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public abstract class FaultBase
    {
        /// <summary>
        /// Protected, so only a concrete fault type can be built and sent.
        /// </summary>
        protected FaultBase(string message)
        {
            Message = message;
        }

        /// <summary>
        /// Only members marked DataMember are serialized, so Message is the whole content of each
        /// of these faults.
        /// </summary>
        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class InvalidTokenFault : FaultBase
    {
        public InvalidTokenFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class SessionExpiredFault : FaultBase
    {
        public SessionExpiredFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class ValidateUserFault : FaultBase
    {
        public ValidateUserFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class InvalidAuthenticationMode : FaultBase
    {
        public InvalidAuthenticationMode(string message)
            : base(message)
        {
        }
    }
}
