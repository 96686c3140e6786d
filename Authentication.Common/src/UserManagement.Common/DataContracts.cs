/*
 * Data contracts that the user management and authentication services exchange, all in the shared
 * contract namespace. Requests describe operations with EOperation plus an OperationString for
 * Custom ones, while responses such as Right carry RightDetailResponse, whose operation and scope
 * are plain strings.
 */
using System;
using System.Runtime.Serialization;
using Authentication.Common;

namespace UserManagement.Common
{
    [DataContract(Namespace = ContractNamespace.Value)]
    public class User
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string[] Roles { get; set; }

        [DataMember]
        public string[] Groups { get; set; }

        /// <summary>
        /// A DateTime, so it is always sent; there is no null value for a user who has never logged
        /// in.
        /// </summary>
        [DataMember]
        public DateTime LastLoginDate { get; set; }

        [DataMember]
        public string Email { get; set; }
    }

    /// <summary>
    /// A right on an object type, as a role holds it.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public class Right
    {
        [DataMember]
        public string ObjectType { get; set; }

        [DataMember]
        public RightDetailResponse[] Details { get; set; }
    }

    /// <summary>
    /// One operation that a right allows; OperationString names a Custom operation.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public class RightDetail
    {
        [DataMember]
        public EOperation Operation { get; set; }

        /// <summary>
        /// Nullable, so a detail may carry no scope at all.
        /// </summary>
        [DataMember]
        public EObjectScope? ObjectScope { get; set; }

        [DataMember]
        public string OperationString { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class RightDetailResponse
    {
        /// <summary>
        /// Strings rather than the enums, so a response names operations and scopes as text.
        /// </summary>
        [DataMember]
        public string Operation { get; set; }

        [DataMember]
        public string ObjectScope { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class ComplexOperation
    {
        [DataMember]
        public EOperation Operation { get; set; }

        [DataMember]
        public string OperationString { get; set; }
    }

    /// <summary>
    /// One question of CanI: may the caller do Operation on the object, which Owner owns.
    /// </summary>
    [DataContract(Namespace = ContractNamespace.Value)]
    public class CanIDetail
    {
        [DataMember]
        public EOperation Operation { get; set; }

        [DataMember]
        public string OperationString { get; set; }

        [DataMember]
        public string ObjectType { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        /// <summary>
        /// Own and Group scopes are checked against this owner; the logic tests show an owner in
        /// the caller's group passing Group and an owner that matches no user throwing.
        /// </summary>
        [DataMember]
        public string Owner { get; set; }
    }

    [DataContract(Namespace = ContractNamespace.Value)]
    public class EnumEntry
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// The tests expect GetEnums to return entries named Operation, ObjectScope and Object,
        /// each listing its members.
        /// </summary>
        [DataMember]
        public string[] Values { get; set; }
    }
}
