namespace Authentication
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.DirectoryServices.Protocols;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Security.Principal;
    using System.ServiceModel;
    using Authentication.Behavior;
    using Authentication.Common;
    using Authentication.Utils;
    using ProfileManagement.Common;
    using ProfileManagement.Data;
    using UserManagement.Common;
    using UserManagement.Core.Data.DataManagement;
    using UserManagement.Logic;


    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = false)]
    public class AuthenticationService : IAuthenticationService, IUserManagementService, IProfileManagementService
    {
        private LogicService _service;
        private EnumEntry[] _enums;

        public AuthenticationService(LogicService service)
        {
            _service = service;
            InitEnums();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Authenticate(string username, string password)
        {
            var validateSucceeded = false;
            UserLogic user = null;
            var authenticationMode = this.GetAuthenticationMode();
            LoggerHelper.Logger.LogInfo(string.Format("Authentication mode: '{0}'", authenticationMode));

            if (authenticationMode == EAuthenticationMode.ActiveDirectory)
            {
                // If no username, try Ntlm credentials
                if (string.IsNullOrEmpty(username))
                {
                    return this.AuthenticateWithNtlmCredentials();
                }
                else
                {
                    // Ntlm trusted user
                    if (username.IsTrustedUser())
                    {
                        var trustedUser = username.GetTrustedUser();
                        var trustedUserLogic = _service.GetUser(trustedUser[0]);
                        user = _service.GetUser(trustedUser[1]);
                        validateSucceeded = user != null && trustedUserLogic != null && trustedUserLogic.ValidateUser(password);
                    }
                    else
                    {
                        // Ldap
                        user = _service.GetUser(username);
                        try
                        {
                            validateSucceeded = user != null && user.ValidateUser(password);
                        }
                        catch (LdapException)
                        {
                            validateSucceeded = false;
                        }
                    }
                }
            }
            else
            {
                user = _service.GetUser(username);
                validateSucceeded = user != null && user.ValidateUser(password);
            }

            if (validateSucceeded)
            {
                var session = SessionManager.Instance.CreateSession(this.CreateUser(user));
                return session.Token;
            }
            else
            {
                throw new FaultException<ValidateUserFault>(new ValidateUserFault(string.Format("Authentication of user : {0} failed", username)));
            }
        }

        public string AuthenticateWithNtlmCredentials()
        {
            if (ServiceSecurityContext.Current == null || ServiceSecurityContext.Current.WindowsIdentity == null)
            {
                throw new FaultException<ValidateUserFault>(new ValidateUserFault("Authentication of user : no credentials available for Ntlm authentication"));
            }
            else
            {
                var currentIdentity = ServiceSecurityContext.Current.WindowsIdentity;
                Console.WriteLine("Ntlm credentials: " + currentIdentity.Name);

                var user = _service.GetUser(currentIdentity.Name);

                if (currentIdentity.IsAuthenticated && user != null)
                {
                    var session = SessionManager.Instance.CreateSession(this.CreateUser(user));
                    return session.Token;
                }
                else
                {
                    throw new FaultException<ValidateUserFault>(new ValidateUserFault(string.Format("Authentication of user : {0} failed", currentIdentity.Name)));
                }
            }
        }

        public string AuthenticateWithEmail(string email, string password)
        {
            var user = _service.GetUserByEmail(email);
            if (user == null)
            {
                throw new FaultException<ValidateUserFault>(new ValidateUserFault(string.Format("Authentication with email : {0} failed", email)));
            }
            return this.Authenticate(user.UserName, password);
        }

        public void Logout(string token)
        {
            SessionValidator.GetSessionAndValidate(token); // Validate token and touch session
            SessionManager.Instance.RemoveSession(token);
        }

        public int GetRemainingSessionTime()
        {
            return SessionValidator.GetRemainingSessionTimeAndValidate(AuthenticationOperationContext.Current.Token);
        }

        public EAuthenticationMode GetAuthenticationMode()
        {
            string authenticationModeConfig = ConfigurationManager.AppSettings["AuthenticationMode"];

            try
            {
                if (!string.IsNullOrEmpty(authenticationModeConfig))
                {
                    return (EAuthenticationMode)Enum.Parse(typeof(EAuthenticationMode), authenticationModeConfig, true);
                }
            }
            catch
            {
                throw new FaultException<InvalidAuthenticationMode>(new InvalidAuthenticationMode(string.Format("{0} is not valid as an authentication mode", authenticationModeConfig)));
            }

            return EAuthenticationMode.Database;
        }

        /// <summary>
        /// Creates a User
        /// </summary>
        /// <param name="user">The user to create</param>
        /// <param name="password">The password to assign to this user</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ServiceModel.FaultException{ObjectAlreadyExistsFault}" />
        /// <exception cref="System.ServiceModel.FaultException{Fault}" />
        [ValidateToken(true)]
        public void CreateUser(User user, string password)
        {
            this.CreateUser(user, password, false);
        }

        /// <summary>
        /// Creates a User that will only be able to authenticate via HTTPS
        /// </summary>
        /// <param name="user">The user to create</param>
        /// <param name="password">The password to assign to this user</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ServiceModel.FaultException{ObjectAlreadyExistsFault}" />
        /// <exception cref="System.ServiceModel.FaultException{Fault}" />
        [ValidateToken(true)]
        public void CreateFormAuthentifiedUser(User user, string password)
        {
            this.CreateUser(user, password, true);
        }

        /// <summary>
        /// Creates a User
        /// </summary>
        /// <param name="user">The user to create</param>
        /// <param name="password">The password to assign to this user</param>
        /// <param name="formAuthentified">Indicates if this user should only be able to authenticate via HTTPS</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ServiceModel.FaultException{ObjectAlreadyExistsFault}" />
        /// <exception cref="System.ServiceModel.FaultException{Fault}" />
        private void CreateUser(User user, string password, bool formAuthentified)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "User cannot be null");
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentNullException("password", "Password cannot be null or empty");
            }

            var newUser = _service.CreateUser(user.Username, password);
            UpdateUser(newUser, user);

            if (formAuthentified)
            {
                var formOnlyAuthenticationRole = this.GetRole("FormOnlyAuthentication");
                if (formOnlyAuthenticationRole == null)
                {
                    throw new InvalidOperationException("The form authentified role does not exist.");
                }
                newUser.Roles.Add(formOnlyAuthenticationRole);
            }

            try
            {
                newUser.Save();
            }
            catch (CreateException e)
            {
                if (e.Error == ECreationError.ObjectAlreadyExists)
                {
                    throw new FaultException<ObjectAlreadyExistsFault>(new ObjectAlreadyExistsFault("User already exists", EObject.User.ToString()));
                }
                else
                {
                    throw new FaultException<Fault>(new Fault(e.Message));
                }
            }
            catch (EmailAlreadyInUseException)
            {
                throw new FaultException<ObjectAlreadyExistsFault>(new ObjectAlreadyExistsFault("Email already in use", EObject.Email.ToString()));
            }
        }

        /// <summary>
        /// Update a user using a user common object
        /// </summary>
        /// <param name="userLogic">user to update</param>
        /// <param name="user">user infos</param>
        private void UpdateUser(UserLogic userLogic, User user)
        {
            userLogic.Email = user.Email;

            if (user.Roles != null)
            {
                userLogic.Roles.Clear();
                foreach (var role in user.Roles.Distinct())
                {
                    var roleLogic = _service.GetRole(role);
                    if (roleLogic == null)
                    {
                        throw new FaultException<UnknownRoleFault>(new UnknownRoleFault(string.Format("Role: {0} does not exist", role)));
                    }

                    userLogic.Roles.Add(roleLogic);
                }
            }

            if (user.Groups != null)
            {
                userLogic.Groups.Clear();
                foreach (var grp in user.Groups.Distinct())
                {
                    var groupLogic = _service.GetGroup(grp);
                    if (groupLogic == null)
                    {
                        throw new FaultException<UnknownGroupFault>(new UnknownGroupFault(string.Format("Group: {0} does not exist", grp)));
                    }

                    userLogic.Groups.Add(groupLogic);
                }
            }
        }

        private UserLogic GetUserOrThrowException(string username)
        {
            var user = GetUser(username);
            if (user == null)
            {
                throw new FaultException<UnknownUserFault>(new UnknownUserFault("User does not exist"));
            }
            return user;
        }

        /// <summary>
        /// Updates a User
        /// </summary>
        /// <param name="user">The user to update</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ServiceModel.FaultException{ObjectAlreadyExistsFault}" />
        /// <exception cref="System.ServiceModel.FaultException{UnknownUserFault}" />
        /// <exception cref="System.ServiceModel.FaultException{UnknownGroupFault}" />
        /// <exception cref="System.ServiceModel.FaultException{UnknownRoleFault}" />
        [ValidateToken(true)]
        public void UpdateUser(User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "User cannot be null");
            }

            var userLogic = this.GetUserOrThrowException(user.Username);

            UpdateUser(userLogic, user);

            try
            {
                userLogic.Save();
            }
            catch (EmailAlreadyInUseException)
            {
                throw new FaultException<ObjectAlreadyExistsFault>(new ObjectAlreadyExistsFault("Email already in use", EObject.Email.ToString()));
            }

            // Invalidate Session Roles attached to this user
            SessionManager.Instance.ChangeRolesForUser(user.Username, user.Roles);
            SessionManager.Instance.ChangeGroupsForUser(user.Username, user.Groups);
        }

        /// <summary>
        /// Deletes a User
        /// </summary>
        /// <param name="username">Username of user to delete</param>
        /// <exception cref="System.ServiceModel.FaultException{UnknownUserFault}" />
        [ValidateToken(true)]
        public void DeleteUser(string username)
        {
            var user = GetUserOrThrowException(username);
            user.Delete();

            SessionManager.Instance.InvalidateSessionsOfUser(username);
        }

        /// <summary>
        /// Gets a User by Username
        /// </summary>
        /// <param name="username">Username of the user to get</param>
        /// <returns>The retrieved user</returns>
        [ValidateToken(true)]
        public User GetUserByUsername(string username)
        {
            var user = this.GetUser(username);
            if (user == null)
            {
                return null;
            }
            return this.CreateUser(user);
        }

        /// <summary>
        /// Gets a User by Email
        /// </summary>
        /// <param name="email">Email of the user</param>
        /// <returns>The retrieved user</returns>
        [ValidateToken(true)]
        public User GetUserByEmail(string email)
        {
            var user = _service.GetUserByEmail(email);
            if (user == null)
            {
                return null;
            }
            return this.CreateUser(user);
        }

        private User CreateUser(UserLogic user)
        {
            return new User
            {
                Username = user.UserName,
                Roles = user.Roles.Select(s => s.RoleName).ToArray(),
                Groups = user.Groups.Select(s => s.GroupName).ToArray(),
                LastLoginDate = user.LastLoginDate,
                Email = user.Email
            };
        }

        /// <summary>
        /// Gets all users
        /// </summary>
        /// <returns>A list of users</returns>
        [ValidateToken(true)]
        public User[] GetUsers()
        {
            return _service.GetUsers().Select(this.CreateUser).ToArray();
        }

        /// <summary>
        /// Refresh the user cache
        /// </summary>
        [ValidateToken(true)]
        public void RefreshUsers()
        {
            _service.RefreshUsers();
        }

        /// <summary>
        /// Change the password for a user
        /// </summary>
        /// <param name="username">The username identifying the user</param>
        /// <param name="newPassword">The new password to assign</param>
        [ValidateToken(true)]
        public void ChangePassword(string username, string newPassword)
        {
            var user = GetUserOrThrowException(username);
            user.Password = newPassword;
            user.Save();

            // We invalidate sessions of this user, keep current session
            SessionManager.Instance.InvalidateSessionsOfUserExceptToken(AuthenticationOperationContext.Current.Token, username);
        }

        private UserLogic GetUser(string username)
        {
            return _service.GetUser(username);
        }

        public User GetUserByToken(string token)
        {
            var session = SessionValidator.GetSessionAndValidate(token); // Touch session
            session.Reset();
            return this.GetUserByUsername(session.User.Username);
        }

        /// <summary>
        /// Gets all the roles
        /// </summary>
        /// <returns>An array of roles</returns>
        [ValidateToken(true)]
        public string[] GetAllRoles()
        {
            return _service.GetRoles().Select(s => s.RoleName).ToArray();
        }

        /// <summary>
        /// Creates a role
        /// </summary>
        /// <param name="roleName">Name of the role to create</param>
        /// <exception cref="System.ArgumentNullException" />
        /// <exception cref="System.ServiceModel.FaultException{ObjectAlreadyExistsFault}" />
        [ValidateToken(true)]
        public void CreateRole(string roleName)
        {
            if (roleName == null)
            {
                throw new ArgumentNullException("roleName", "roleName cannot be null");
            }

            var role = _service.CreateRole(roleName);

            try
            {
                role.Save();
            }
            catch (CreateException)
            {
                throw new FaultException<ObjectAlreadyExistsFault>(new ObjectAlreadyExistsFault("Role already exists", EObject.Role.ToString()));
            }
        }

        /// <summary>
        /// Deletes a role
        /// </summary>
        /// <param name="roleName">The role to delete</param>
        /// <exception cref="System.ServiceModel.FaultException{UnknownRoleFault}" />
        /// <exception cref="System.ServiceModel.FaultException{CannotDeleteObjectFault}" />
        [ValidateToken(true)]
        public void DeleteRole(string roleName)
        {
            var role = _service.GetRole(roleName);
            if (role == null)
            {
                throw new FaultException<UnknownRoleFault>(new UnknownRoleFault("Role does not exist"));
            }

            this.ThrowIfRoleIsReadOnly(role);

            try
            {
                role.Delete();
            }
            catch (DeleteException e)
            {
                throw new FaultException<CannotDeleteObjectFault>(new CannotDeleteObjectFault(e.Message, EObject.Role.ToString()));
            }
        }

        /// <summary>
        /// Throws a fault exception if the role is readonly
        /// </summary>
        /// <param name="role">role to check</param>
        private void ThrowIfRoleIsReadOnly(RoleLogic role)
        {
            if (this.IsReadonlyRole(role.RoleName))
            {
                var message = string.Format(System.Globalization.CultureInfo.InvariantCulture, "The role '{0}' cannot be modified or deleted.", role.RoleName);
                throw new FaultException<CannotDeleteObjectFault>(new CannotDeleteObjectFault(message, EObject.Role.ToString()));
            }
        }

        /// <summary>
        /// Rename a role
        /// </summary>
        /// <param name="roleName">The role to rename</param>
        /// <param name="newRoleName">The new name of the role</param>
        /// <exception cref="System.ServiceModel.FaultException{UnknownRoleFault}" />
        /// <exception cref="System.ServiceModel.FaultException{CannotDeleteObjectFault}" />
        [ValidateToken(true)]
        public void RenameRole(string roleName, string newRoleName)
        {
            var role = _service.GetRole(roleName);
            if (role == null)
            {
                throw new FaultException<UnknownRoleFault>(new UnknownRoleFault("Role does not exist"));
            }

            this.ThrowIfRoleIsReadOnly(role);

            try
            {
                role.Rename(newRoleName);
            }
            catch (DeleteException e)
            {
                throw new FaultException<CannotDeleteObjectFault>(new CannotDeleteObjectFault(e.Message, EObject.Role.ToString()));
            }
        }

        /// <summary>
        /// Creates a recovery user for the relyingparty service
        /// </summary>
        /// <param name="roles">Roles that the recovery user should have</param>
        public void CreateRecoveryUser(string[] roles)
        {
            var serviceRootPath = AppDomain.CurrentDomain.BaseDirectory;

            var recoveryUser = _service.GetUser("RecoveryUser");

            if (recoveryUser == null)
            {
                recoveryUser = _service.CreateUser("RecoveryUser", "RecoveryUser");
            }

            recoveryUser.Roles.Clear();

            foreach (var role in roles.Distinct())
            {
                var roleLogic = _service.GetRole(role);
                if (roleLogic == null)
                {
                    throw new FaultException<UnknownRoleFault>(new UnknownRoleFault(string.Format("Role: {0} does not exist", role)));
                }

                recoveryUser.Roles.Add(roleLogic);
            }

            recoveryUser.Save();

            var password = recoveryUser.ResetPassword();

            // save user to disk
            var recoveryUserDir = Path.Combine(serviceRootPath, "RecoveryUser");
            if (!Directory.Exists(recoveryUserDir))
            {
                Directory.CreateDirectory(recoveryUserDir);
            }

            var recoveryUserFilePath = Path.Combine(recoveryUserDir, "RecoveryUser.txt");
            if (File.Exists(recoveryUserFilePath))
            {
                File.Delete(recoveryUserFilePath);
            }

            var recoveryFileContent = new System.Text.StringBuilder();
            recoveryFileContent.AppendLine("Recovery user : RecoveryUser");
            recoveryFileContent.AppendLine("Recovery password : " + password);
            recoveryFileContent.AppendLine(string.Empty);
            recoveryFileContent.AppendLine("Please delete this file after reading it");
            File.WriteAllText(recoveryUserFilePath, recoveryFileContent.ToString());
        }

        [ValidateToken(true)]
        public void SaveProfile(string key, string value)
        {
            this.SaveProfileForUser(this.GetUserByToken(AuthenticationOperationContext.Current.Token).Username, key, value);
        }

        [ValidateToken(true)]
        public string GetProfile(string key)
        {
            return this.GetProfileForUser(this.GetUserByToken(AuthenticationOperationContext.Current.Token).Username, key);
        }

        [ValidateToken(true)]
        public void DeleteProfile(string key)
        {
            this.DeleteProfileForUser(this.GetUserByToken(AuthenticationOperationContext.Current.Token).Username, key);
        }

        [ValidateToken(true)]
        public void SaveProfileForUser(string username, string key, string value)
        {
            this.GetUserOrThrowException(username);
            var profile = this.GetAuthenticationMode() == EAuthenticationMode.ActiveDirectory
                              ? ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(username)
                              : ProfileFactory.GetUserProfile(username);

            profile[key] = value;
        }

        [ValidateToken(true)]
        public string GetProfileForUser(string username, string key)
        {
            try
            {
                this.GetUserOrThrowException(username);
                var profile = this.GetAuthenticationMode() == EAuthenticationMode.ActiveDirectory
                                  ? ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(username)
                                  : ProfileFactory.GetUserProfile(username);
                return profile[key];
            }
            catch (ProfileManagement.Data.KeyNotFoundException)
            {
                throw new FaultException<KeyNotFoundFault>(new KeyNotFoundFault("Key not found"));
            }
        }

        [ValidateToken(true)]
        public void DeleteProfileForUser(string username, string key)
        {
            try
            {
                this.GetUserOrThrowException(username);
                var profile = this.GetAuthenticationMode() == EAuthenticationMode.ActiveDirectory
                                  ? ProfileManagement.Data.ActiveDirectory.ProfileFactory.GetUserProfile(username)
                                  : ProfileFactory.GetUserProfile(username);
                profile.Delete(key);
            }
            catch (ProfileManagement.Data.KeyNotFoundException)
            {
                throw new FaultException<KeyNotFoundFault>(new KeyNotFoundFault("Key not found"));
            }
        }

        /// <summary>
        /// Gets a role or thow an exception if it doesn't exists
        /// </summary>
        /// <param name="rolename">Name of the role to get</param>
        /// <returns>The requested role</returns>
        private RoleLogic GetRole(string rolename)
        {
            var role = _service.GetRole(rolename);
            if (role == null)
            {
                throw new FaultException<UnknownRoleFault>(new UnknownRoleFault(string.Format("Role : {0} does not exist", rolename)));
            }

            return role;
        }

        /// <summary>
        /// Creates or modifies a role/group Rights informations
        /// </summary>
        /// <param name="rightsAssignable">Role or group</param>
        /// <param name="rightDetails">Right details informations to use</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right (can be null)</param>
        private void CreateOrUpdateRight(IRightsAssignableLogic rightsAssignable, string objectType, IEnumerable<RightDetail> rightDetails, string objectId = null)
        {
            var right = rightsAssignable.Rights.FirstOrDefault(r => r.ObjectType == objectType && r.ObjectId == objectId);
            if (right == null)
            {
                right = _service.CreateRight(rightsAssignable, objectType, objectId, CreateDetails(rightDetails).ToArray());
                rightsAssignable.Rights.Add(right);

                rightsAssignable.Save();
            }
            else
            {
                right.Details = CreateDetails(rightDetails);
                right.Save();
            }
        }

        /// <summary>
        /// Deletes a role/group right information
        /// </summary>
        /// <param name="rightsAssignable">Role or group</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right (can be null)</param>
        private void DeleteRight(IRightsAssignableLogic rightsAssignable, string objectType, string objectId = null)
        {
            var right = rightsAssignable.Rights.FirstOrDefault(r => r.ObjectType == objectType && r.ObjectId == objectId);
            if (right == null)
            {
                throw new FaultException<UnknownRightFault>(new UnknownRightFault(string.Format("Right ObjectType : {0} + ObjectId {1} does not exist", objectType, objectId)));
            }

            rightsAssignable.Rights.Remove(right);

            rightsAssignable.Save();
        }

        /// <summary>
        /// Builds a RightDetailLogic from RightDetails info
        /// </summary>
        /// <param name="rightDetails">Right details informations</param>
        /// <returns><see cref="RightDetailLogic"/></returns>
        private static IEnumerable<RightDetailLogic> CreateDetails(IEnumerable<RightDetail> rightDetails)
        {
            var details = new List<RightDetailLogic>();
            foreach (var rightDetail in rightDetails)
            {
                UserManagement.Logic.EObjectScope? objectScope = null;
                if (rightDetail.ObjectScope.HasValue)
                {
                    objectScope = (UserManagement.Logic.EObjectScope)Enum.Parse(typeof(UserManagement.Logic.EObjectScope), rightDetail.ObjectScope.ToString());
                }

                var detail = new RightDetailLogic((UserManagement.Logic.EOperation)Enum.Parse(typeof(UserManagement.Logic.EOperation), rightDetail.Operation.ToString()), objectScope, rightDetail.OperationString);
                details.Add(detail);
            }

            return details;
        }

        #region Roles
        /// <summary>
        /// Adds a new rights on all object instances of the specified ObjectType to a Role
        /// Or replaces a rights set on all object instances of the specified ObjectType to a Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="rightDetails">Right details</param>
        [ValidateToken(true)]
        public void AddOrUpdateRoleRightOnObjectType(string rolename, string objectType, RightDetail[] rightDetails)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }

            var role = this.GetRole(rolename);
            this.CreateOrUpdateRight(role, objectType, rightDetails);
        }

        /// <summary>
        /// Adds a new rights on a specific object to a Role
        /// Or replaces a rights set on a specific object to a Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        /// <param name="operations">Operations</param>
        [ValidateToken(true)]
        public void AddOrUpdateRoleRightOnObject(string rolename, string objectType, string objectId, UserManagement.Common.EOperation[] operations)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            var role = this.GetRole(rolename);

            this.CreateOrUpdateRight(role, objectType, operations.Select(o => new RightDetail { Operation = o }).ToArray(), objectId);
        }

        /// <summary>
        /// Adds a new rights on a specific object to a Role
        /// Or replaces a rights set on a specific object to a Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        /// <param name="operations">Operations</param>
        [ValidateToken(true)]
        public void AddOrUpdateRoleRightOnObjectComplex(string rolename, string objectType, string objectId, ComplexOperation[] operations)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            var role = this.GetRole(rolename);

            this.CreateOrUpdateRight(role, objectType, operations.Select(o => new RightDetail { Operation = o.Operation, OperationString = o.OperationString }).ToArray(), objectId);
        }

        /// <summary>
        /// Deletes rights on a specific object_type Or object to a Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        [ValidateToken(true)]
        public void DeleteRoleRight(string rolename, string objectType, string objectId = null)
        {
            var role = this.GetRole(rolename);
            this.DeleteRight(role, objectType, objectId);
        }

        /// <summary>
        /// Deletes all rights on all the object instances of the specified ObjectType to all roles
        /// </summary>
        /// <param name="objectType">Object type concerned by the right</param>
        [ValidateToken(true)]
        public void DeleteAllRightsForObjectType(string objectType)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }

            _service.DeleteAllRightsForObjectType(objectType);
        }

        /// <summary>
        /// Deletes to all rights on a specific object_type And object to all roles
        /// </summary>
        /// <param name="objectType">Object Type</param>
        /// <param name="objectId">Object Id</param>
        [ValidateToken(true)]
        public void DeleteAllRightsForObject(string objectType, string objectId)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            _service.DeleteAllRightsForObject(objectType, objectId);
        }

        /// <summary>
        /// Deletes all rights on All Objects of All ObjectTypes to a specific Role
        /// </summary>
        /// <param name="rolename">Role</param>
        [ValidateToken(true)]
        public void DeleteAllRoleRights(string rolename)
        {
            var role = this.GetRole(rolename);
            role.Rights.Clear();
            role.Save();
        }

        /// <summary>
        /// Gets all rights on all objects of a specific ObjectType to a specific Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <returns>availables rights</returns>
        [ValidateToken(true)]
        public Right[] GetRoleRights(string rolename)
        {
            var role = this.GetRole(rolename);
            return role.Rights.Where(x => x.ObjectId == null).Select(x => new Right { ObjectType = x.ObjectType, Details = x.Details.Select(d => new RightDetailResponse { ObjectScope = d.ObjectScope.ToString(), Operation = d.OperationString }).ToArray() }).ToArray();
        }

        /// <summary>
        /// Gets all rights on all objects types and all objects to a specific Role
        /// </summary>
        /// <param name="rolename">Role</param>
        /// <returns>Results</returns>
        internal RightObject[] GetAllRoleRights(string rolename)
        {
            var role = this.GetRole(rolename);
            return role.Rights.Select(x => new RightObject { ObjectType = x.ObjectType, ObjectId = x.ObjectId, Details = x.Details.Select(d => new RightDetailResponse { ObjectScope = d.ObjectScope.ToString(), Operation = d.Operation.ToString() }).ToArray() }).ToArray();
        }

        internal class RightObject : Right
        {
            public string ObjectId { get; set; }
        }

        #endregion

        #region CanI
        public bool CanI(CanIDetail detail, UserLogic user)
        {
            if (user != null)
            {
                if (detail.Operation == UserManagement.Common.EOperation.Custom)
                {
                    return user.IsAllowed(detail.OperationString, detail.ObjectType, detail.ObjectId, detail.Owner, owner => _service.GetUser(owner));
                }
                else
                {
                    return user.IsAllowed((UserManagement.Logic.EOperation)Enum.Parse(typeof(UserManagement.Logic.EOperation), detail.Operation.ToString()), detail.ObjectType, detail.ObjectId, detail.Owner, owner => _service.GetUser(owner));
                }
            }
            return false;
        }

        [ValidateToken(true)]
        public bool[] CanI(CanIDetail[] details)
        {
            // Get user information
            var user = _service.GetUser(this.GetUserByToken(AuthenticationOperationContext.Current.Token).Username);

            // Based on underlying user groups and roles, check if he is authorized
            var retval = new bool[details.Length];
            for (int i = 0; i < details.Length; i++)
            {
                try
                {
                    retval[i] = this.CanI(details[i], user);
                }
                catch (CannotResolveGroupOwnerException)
                {
                    retval[i] = false;
                }
            }

            return retval;
        }
        #endregion

        #region Groups
        /// <summary>
        /// Creates a group
        /// </summary>
        /// <param name="groupName">Name of the group</param>
        [ValidateToken(true)]
        public void CreateGroup(string groupName)
        {
            try
            {
                var group = _service.CreateGroup(groupName);
                group.Save();
            }
            catch (CreateException)
            {
                throw new FaultException<ObjectAlreadyExistsFault>(new ObjectAlreadyExistsFault("Group already exists", EObject.Group.ToString()));
            }
        }

        /// <summary>
        /// Deletes a Group
        /// </summary>
        /// <param name="groupName">group to delete</param>
        [ValidateToken(true)]
        public void DeleteGroup(string groupName)
        {
            try
            {
                var group = _service.GetGroup(groupName);

                if (group == null)
                {
                    throw new FaultException<UnknownGroupFault>(new UnknownGroupFault(string.Format("Group : {0} does not exist", groupName)));
                }

                group.Delete();
            }
            catch (DeleteException e)
            {
                throw new FaultException<CannotDeleteObjectFault>(new CannotDeleteObjectFault(e.Message, EObject.Group.ToString()));
            }
        }

        /// <summary>
        /// Rename a Group
        /// </summary>
        /// <param name="groupName">The group to rename</param>
        /// <param name="newGroupName">The new name of the group</param>
        /// <exception cref="System.ServiceModel.FaultException{UnknownGroupFault}"/>
        /// <exception cref="System.ServiceModel.FaultException{CannotDeleteObjectFault}"/>
        [ValidateToken(true)]
        public void RenameGroup(string groupName, string newGroupName)
        {
            try
            {
                var group = _service.GetGroup(groupName);
                if (group == null)
                {
                    throw new FaultException<UnknownGroupFault>(new UnknownGroupFault(string.Format("Group : {0} does not exist", groupName)));
                }

                group.Rename(newGroupName);
            }
            catch (DeleteException e)
            {
                throw new FaultException<CannotDeleteObjectFault>(new CannotDeleteObjectFault(e.Message, EObject.Group.ToString()));
            }
        }

        /// <summary>
        /// Gets all groups
        /// </summary>
        /// <returns>Groups</returns>
        [ValidateToken(true)]
        public string[] GetAllGroups()
        {
            return _service.GetGroups().Select(s => s.GroupName).ToArray();
        }

        /// <summary>
        /// Adds a new association Group/Object
        /// </summary>
        /// <param name="groupName">Group</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        [ValidateToken(true)]
        public void AddGroupObjectAssociation(string groupName, string objectType, string objectId)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            var group = this.GetGroup(groupName);
            this.CreateOrUpdateRight(group, objectType, new RightDetail[0], objectId);
        }

        /// <summary>
        /// Deletes an association Group/Object
        /// </summary>
        /// <param name="groupName">Group</param>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        [ValidateToken(true)]
        public void DeleteGroupObjectAssociation(string groupName, string objectType, string objectId)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            var group = this.GetGroup(groupName);
            this.DeleteRight(group, objectType, objectId);
        }
        
        /// <summary>
        /// Gets all association Group/Object
        /// </summary>
        /// <param name="objectType">Object type concerned by the right</param>
        /// <param name="objectId">Object id concerned by the right</param>
        /// <returns>Groups</returns>
        [ValidateToken(true)]
        public string[] GetGroupsAssociatedToObject(string objectType, string objectId)
        {
            if (objectType == null)
            {
                throw new ArgumentNullException("objectType", "objectType cannot be null");
            }
            if (objectId == null)
            {
                throw new ArgumentNullException("objectId", "objectId cannot be null");
            }

            return _service.GetGroupsByObject(objectType, objectId).ToArray();

        }

        /// <summary>
        /// Gets a group or thow an exception if it doesn't exists
        /// </summary>
        /// <param name="groupName">Name of the group to get</param>
        /// <returns>The requested group</returns>
        private GroupLogic GetGroup(string groupName)
        {
            var group = _service.GetGroup(groupName);
            if (group == null)
            {
                throw new FaultException<UnknownGroupFault>(new UnknownGroupFault(string.Format("Group : {0} does not exist", groupName)));
            }

            return group;
        }
        #endregion

        public EnumEntry[] GetEnums()
        {
            return _enums;
        }

        private void InitEnums()
        {
            var entries = new List<EnumEntry>
            {
                CreateEnum(typeof(UserManagement.Logic.EOperation), "Operation"),
                CreateEnum(typeof(UserManagement.Logic.EObjectScope), "ObjectScope"),
                CreateEnum(typeof(EObject), "Object"),
            };

            _enums = entries.ToArray();
        }

        private EnumEntry CreateEnum(Type enumType, string fieldName)
        {
            return new EnumEntry
            {
                Name = fieldName,
                Values = Enum.GetValues(enumType).Cast<object>().Select(s => s.ToString()).ToArray()
            };
        }

        private bool IsReadonlyRole(string roleName)
        {
            return roleName == "FormOnlyAuthentication" || roleName == "TORBETOR Administrator";
        }

        public string GetVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }
    }
}
