using System.Runtime.Serialization;
using Authentication.Common;

namespace UserManagement.Common
{
    /// <summary>
    /// The operations of UserManagement.Logic.EOperation, by the same names.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public enum EOperation
    {
        [EnumMember]
        Create,
        [EnumMember]
        Read,
        [EnumMember]
        Update,
        [EnumMember]
        Delete,
        [EnumMember]
        Custom
    }

    /// <summary>
    /// The scopes of UserManagement.Logic.EObjectScope, by the same names.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public enum EObjectScope
    {
        [EnumMember]
        All,
        [EnumMember]
        Own,
        [EnumMember]
        Group
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public enum EObject
    {
        [EnumMember]
        User,
        [EnumMember]
        Email,
        [EnumMember]
        Role,
        [EnumMember]
        Group
    }
}
