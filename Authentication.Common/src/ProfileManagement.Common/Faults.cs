/*
 * The fault declared for reading or deleting a profile key that holds no value.
 */
using System.Runtime.Serialization;
using Authentication.Common;

namespace ProfileManagement.Common
{
    [DataContract(Namespace = ContractNamespace.Value)]
    public class KeyNotFoundFault : FaultBase
    {
        public KeyNotFoundFault(string message)
            : base(message)
        {
        }
    }
}
