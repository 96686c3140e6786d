/*
 * Fault details for the user management contract. Fault carries only a message, and the Unknown
 * faults report a missing user, role, group or right. The two faults that concern a named object
 * also send that name as ObjectName, which their constructors set beside the message.
 */
using System.Runtime.Serialization;
using Authentication.Common;

namespace UserManagement.Common
{
    [DataContract(Namespace = ContractNamespace.Value)]
    public class Fault : FaultBase
    {
        public Fault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class ObjectAlreadyExistsFault : FaultBase
    {
        /// <summary>
        /// objectName is kept apart from the message, so a client can read which name clashed
        /// without parsing text.
        /// </summary>
        public ObjectAlreadyExistsFault(string message, string objectName)
            : base(message)
        {
            ObjectName = objectName;
        }

        [DataMember]
        public string ObjectName { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class CannotDeleteObjectFault : FaultBase
    {
        /// <summary>
        /// Declared by delete and rename of roles and groups; the data tests show that deleting a
        /// group which a user holds is refused.
        /// </summary>
        public CannotDeleteObjectFault(string message, string objectName)
            : base(message)
        {
            ObjectName = objectName;
        }

        [DataMember]
        public string ObjectName { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class UnknownUserFault : FaultBase
    {
        public UnknownUserFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class UnknownRoleFault : FaultBase
    {
        public UnknownRoleFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class UnknownGroupFault : FaultBase
    {
        public UnknownGroupFault(string message)
            : base(message)
        {
        }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class UnknownRightFault : FaultBase
    {
        public UnknownRightFault(string message)
            : base(message)
        {
        }
    }
}
