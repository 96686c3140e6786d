/*
 * Serves users by merging two sources: form-authenticated users kept by the default data manager
 * and directory users read through the directory cache. A user counts as form-authenticated when
 * the name is one of three fixed accounts, compared ignoring case, or when the stored user holds a
 * role named FormOnlyAuthentication. Those users are read, changed and checked by the default
 * manager. For directory users, lookups fall back to one cache reload on a miss, passwords are
 * checked against the domain, and most writes throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceModel;
using Authentication.Common;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.ActiveDirectory.Cache;
using UserManagement.DataManagement.DataManagers;

namespace UserManagement.DataManagement.ActiveDirectory.DataManagers
{  
    public class UserDataManager : IUserDataManager
    {
        private readonly IDataManager _factory;
        /// <summary>
        /// Static, so every instance reads the cache handed to the most recently constructed one.
        /// </summary>
        private static CacheManager _cacheManager;

        internal UserDataManager(UnitOfWorkFactory unitOfWorkFactory, CacheManager cacheManager)
        {
            _factory = new DataManagement.DataManagers.DataManager(unitOfWorkFactory);
            _cacheManager = cacheManager;
            // These properties expose the default manager's role and group managers, not the
            // directory-aware ones.
            RoleDataManager = _factory.RoleDataManager;                        
            GroupDataManager = _factory.GroupDataManager;
        }

        public IEnumerable<User> GetAll()
        {
            var formAuthentifiedUsers = GetFormAuthentifiedUsers();
            var users = new List<User>(formAuthentifiedUsers);
            // Reading Users loads the directory cache first if it was unloaded. The result is a
            // new list, so changing it leaves the cache untouched.
            users.AddRange(_cacheManager.Users);

            return users;
        }
        public void RefreshUsers()
        {
            _cacheManager.UnLoad();
        }
        public User Get(string userName)
        {
            if (String.IsNullOrEmpty(userName)) return null;

            // Form users skip the merged list and come straight from the default manager.
            if(IsFormAuthentifiedUser(userName))
                return _factory.UserDataManager.Get(userName);

            // The requested name is lowercased before comparing, so a mixed-case request still
            // matches the stored lowered name.
            var user = GetAll().FirstOrDefault(u => u.LoweredUserName == userName.ToLower());
            if (user != null) return user;

            // A miss unloads the directory cache so the second search reads the directory again; a
            // second miss returns null.
            RefreshUsers();
            return GetAll().FirstOrDefault(u => u.LoweredUserName == userName.ToLower());
        }
        public User GetByEmail(string email)
        {
            if (String.IsNullOrEmpty(email)) return null;

            var user = GetByEmailInternal(email);
            if (user != null) return user;

            RefreshUsers();
            return GetByEmailInternal(email);
        }

        private User GetByEmailInternal(string email)
        {
            if (String.IsNullOrEmpty(email)) return null;

            email = email.ToLower();
            var user = GetAll().FirstOrDefault(
                u => u.Membership.LoweredEmail == email);
            // The match is resolved again through Get, so a form user comes from the default
            // manager and not from the merged list.
            return user == null ? null : Get(user.UserName);
        }

        public User Create(string userName, string password)
        {
            // Only the three fixed account names can be created here; every other name throws.
            if (IsKnownFormUser(userName))
                return CreateFormOnlyUser(userName, password);

            throw new NotImplementedException("Not supported in Active Directory mode (consider using CreateFormOnlyUser).");
        }
        public User CreateFormOnlyUser(string userName, string password)
        {
            return _factory.UserDataManager.Create(userName, password);
        }
        public void ChangePassword(string userName, string password)
        {
            if(IsFormAuthentifiedUser(userName))
                _factory.UserDataManager.ChangePassword(userName, password);
            else throw new NotImplementedException("Not supported in Active Directory mode.");
        }

        public void Save(User user)
        {
            if(IsFormAuthentifiedUser(user.UserName))
                _factory.UserDataManager.Save(user);
            else throw new NotImplementedException("Not supported in Active Directory mode.");
        }

        public IRoleDataManager RoleDataManager { get; private set; }
        public IGroupDataManager GroupDataManager { get; private set; }


        
        public bool Validate(string userName, string password)
        {
            if(IsFormAuthentifiedUser(userName))
                return _factory.UserDataManager.Validate(userName, password);

            string domain;
            string username;
            // Directory names must carry a domain part; if it can't be split out, the call fails
            // with a ValidateUserFault.
            if (!AuthenticationExtensions.TryGetDomainAndUserName(userName, out domain, out username))
                throw new FaultException<ValidateUserFault>(
                    new ValidateUserFault(String.Format("Authentication of user : {0} failed (format: domainname\\username) ", userName)));

            // A new context is made for each call, bound to the domain taken from the name, and is
            // released when the check is done.
            using (var principalContext = new PrincipalContext(ContextType.Domain, domain))
            {
                return principalContext.ValidateCredentials(username, password);
            }
        }
        public void Delete(User user)
        {
            if(IsFormAuthentifiedUser(user.UserName))
                _factory.UserDataManager.Delete(user);
            else throw new NotImplementedException("Not supported in Active Directory mode.");
        }
        public DateTime GetLastLoginDate(string userName)
        {
            return DateTime.Now;
        }
        public string ResetPassword(string userName)
        {
            if(IsFormAuthentifiedUser(userName))
                return _factory.UserDataManager.ResetPassword(userName);
            throw new NotImplementedException("Not supported in Active Directory mode.");
        }
        public void ChangeEmail(string userName, string email)
        {
            // Both branches make the same ChangeEmail call, so a stored user that isn't
            // form-authenticated still has its email changed. Only names the default manager can't
            // find throw.
            if(IsFormAuthentifiedUser(userName))
                _factory.UserDataManager.ChangeEmail(userName, email);
            else if (_factory.UserDataManager.Get(userName) != null)
                _factory.UserDataManager.ChangeEmail(userName, email);
            else 
                throw new NotImplementedException("Not supported in Active Directory mode.");
        }

        private bool IsKnownFormUser(string userName)
        {
            // Returns false for null or empty names, so those never count as fixed accounts.
            return  !(String.IsNullOrEmpty(userName)) && (String.Equals(userName, "Administrator", StringComparison.OrdinalIgnoreCase) ||
                   String.Equals(userName, "RecoveryUser", StringComparison.OrdinalIgnoreCase) ||
                   String.Equals(userName, "evsinternal", StringComparison.OrdinalIgnoreCase));
        }
        private bool IsFormAuthentifiedUser(string userName)
        {
            if (IsKnownFormUser(userName)) return true;

            var user = _factory.UserDataManager.Get(userName);
            if (user == null) return false;

            var formAuthRole = "FormOnlyAuthentication";
            // The role name comparison is ordinal and case-sensitive, unlike the fixed-name check.
            return user.Roles.Any(r => r.RoleName ==  formAuthRole);
        }
        private IEnumerable<User> GetFormAuthentifiedUsers()
        {
            var users = _factory.UserDataManager.GetAll();

            // Same test as IsFormAuthentifiedUser, applied to every stored user without a lookup
            // per name.
            return users.Where(u => IsKnownFormUser(u.UserName) ||
                                    u.Roles.Any(r => r.RoleName ==  "FormOnlyAuthentication"));
        }
    }
}
