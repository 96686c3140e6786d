/*
 * The login modes that GetAuthenticationMode reports, serialized by member name in the shared
 * contract namespace.
 */
using System.Runtime.Serialization;

namespace Authentication.Common
{
    [DataContract(Namespace = ContractNamespace.Value)]
    public enum EAuthenticationMode
    {
        [EnumMember]
        Normal,
        [EnumMember]
        Database,
        [EnumMember]
        ActiveDirectory
    }
}
