/*
 * The user management WCF contract over users, roles, rights on object types or on single objects,
 * and groups with their object associations. Nearly every operation declares InvalidTokenFault and
 * SessionExpiredFault and so needs a live session; CreateRecoveryUser and GetEnums declare
 * neither, and the tests call both without a token. Rights are set per role in three forms: the
 * whole object type with scoped RightDetails, one object with plain EOperations, or one object
 * with ComplexOperations that can name Custom operations.
 */
using System.ServiceModel;
using Authentication.Common;

namespace UserManagement.Common
{
    /// <summary>
    /// Users, roles, rights and groups.
    /// </summary>
    [ServiceContract(Namespace = ContractNamespace.Value)]
    public interface IUserManagementService
    {
        /// <summary>
        /// The tests create a user with a name, an email and a password here, then log in with the
        /// name upper-cased.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(ObjectAlreadyExistsFault))]
        [FaultContract(typeof(Fault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        void CreateUser(User user, string password);

        /// <summary>
        /// Takes the same arguments and declares the same faults as CreateUser.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(ObjectAlreadyExistsFault))]
        [FaultContract(typeof(Fault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        void CreateFormAuthentifiedUser(User user, string password);

        /// <summary>
        /// User carries no password, so this call cannot change it; ChangePassword takes the new
        /// one.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(ObjectAlreadyExistsFault))]
        [FaultContract(typeof(UnknownUserFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        void UpdateUser(User user);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownUserFault))]
        void DeleteUser(string username);

        /// <summary>
        /// Declares no UnknownUserFault, unlike DeleteUser.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        User GetUserByUsername(string username);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        User GetUserByEmail(string email);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        User[] GetUsers();

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        void RefreshUsers();

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownUserFault))]
        void ChangePassword(string username, string newPassword);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        string[] GetAllRoles();

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(ObjectAlreadyExistsFault))]
        void CreateRole(string roleName);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(CannotDeleteObjectFault))]
        void DeleteRole(string roleName);

        /// <summary>
        /// Renaming declares the same faults as deleting, including CannotDeleteObjectFault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(CannotDeleteObjectFault))]
        void RenameRole(string roleName, string newRoleName);

        /// <summary>
        /// Declares no token faults, so it can be called without a session; the tests then read
        /// back a RecoveryUser.txt under the base directory, find the given roles held by the admin
        /// session, and get UnknownRoleFault for a role that does not exist.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(UnknownRoleFault))]
        void CreateRecoveryUser(string[] roles);

        /// <summary>
        /// RightDetails carry a scope and an OperationString, so type-wide rights can be limited to
        /// All, Own or Group objects and can name Custom operations.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        void AddOrUpdateRoleRightOnObjectType(string rolename, string objectType, RightDetail[] rightDetails);

        /// <summary>
        /// Plain EOperations, with no scope or operation string, granted on the single object named
        /// by objectId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        void AddOrUpdateRoleRightOnObject(string rolename, string objectType, string objectId, EOperation[] operations);

        /// <summary>
        /// Like the previous call, but ComplexOperation adds OperationString, so Custom operations
        /// can be granted on one object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        void AddOrUpdateRoleRightOnObjectComplex(string rolename, string objectType, string objectId, ComplexOperation[] operations);

        /// <summary>
        /// objectId defaults to null; as in the tests, a null objectId names the type-wide right
        /// rather than one object's.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        [FaultContract(typeof(UnknownRightFault))]
        void DeleteRoleRight(string rolename, string objectType, string objectId = null);

        /// <summary>
        /// Takes no role, so it is not limited to one role's rights.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        void DeleteAllRightsForObjectType(string objectType);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        void DeleteAllRightsForObject(string objectType, string objectId);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        void DeleteAllRoleRights(string rolename);

        /// <summary>
        /// Returns Right entries whose details use the string form RightDetailResponse.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownRoleFault))]
        Right[] GetRoleRights(string rolename);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(ObjectAlreadyExistsFault))]
        void CreateGroup(string groupName);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        [FaultContract(typeof(CannotDeleteObjectFault))]
        void DeleteGroup(string groupName);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        [FaultContract(typeof(CannotDeleteObjectFault))]
        void RenameGroup(string groupName, string newGroupName);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        string[] GetAllGroups();

        /// <summary>
        /// Links a group to one object; GetGroupsAssociatedToObject reads these links back.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        void AddGroupObjectAssociation(string groupName, string objectType, string objectId);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        [FaultContract(typeof(UnknownGroupFault))]
        [FaultContract(typeof(UnknownRightFault))]
        void DeleteGroupObjectAssociation(string groupName, string objectType, string objectId);

        [OperationContract]
        [FaultContract(typeof(InvalidTokenFault))]
        [FaultContract(typeof(SessionExpiredFault))]
        string[] GetGroupsAssociatedToObject(string objectType, string objectId);

        /// <summary>
        /// Declares no faults at all, and the tests call it without a token.
        /// </summary>
        [OperationContract]
        EnumEntry[] GetEnums();
    }
}
