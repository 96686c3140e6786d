/*
 * Builds User, Role and Group domain lists from Active Directory for the database roles and groups
 * whose names match AD group names. GetAll loads all AD groups once and joins them with the roles.
 * It creates one User per member GUID not yet collected, then joins the groups and attaches each
 * one to users already created. Roles must be processed before groups, because group assignment
 * only touches existing users. Failures of a single role, group or user are logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;
using Authentication.Data.DomainObjects;
using System.DirectoryServices.AccountManagement;
using Authentication.Utils;
using ProjectBase.Collections;
using UserManagement.Data.ActiveDirectory.Extensions;
using UserManagement.Data.ActiveDirectory.Model;


namespace UserManagement.Data.ActiveDirectory.Repositories
{
    public class ActiveDirectoryRepository
    {
        private readonly PrincipalContext _principalContext;
        private readonly GroupRepository _groupRepository;

        public ActiveDirectoryRepository(PrincipalContext context)
        {
            _principalContext = context;
            _groupRepository = new GroupRepository(context);
        }

        /// <summary>
        /// The out lists are always new. A matched role or group is listed even if expanding its
        /// members later fails, because it is added before the try.
        /// </summary>
        public void GetAll(IEnumerable<Role> dbRoles, IEnumerable<Group> dbGroups, 
            out List<User> users, out List<Role> roles, out List<Group> groups)
        {
            LoggerHelper.Logger.LogInfo("Loading Active Directory Users...");

            users = new List<User>();
            roles = new List<Role>();
            groups = new List<Group>();

            var adGroups = _groupRepository.GetGroups();
            var queryRoles = GetDBRolesMatchingADGroups(dbRoles, adGroups);

            var userPrincipals = new List<LightUserPrincipal>();
            // userPrincipals collects every member seen so far and is shared across all roles.
            AddRoleMembersIfNotExists(users, roles, queryRoles, userPrincipals);

            var queryGroups = GetDBGroupsMatchingADGroups(dbGroups, adGroups);
            AddGroupsToMembers(users, groups, queryGroups);

            LoggerHelper.Logger.LogInfo("Active Directory Users Loaded!");
        }

        private IEnumerable<CompositeRole> GetDBRolesMatchingADGroups(IEnumerable<Role> dbRoles, IEnumerable<GroupPrincipal> adGroups)
        {
            // This is an inner join on ordinal string equality, so database roles with no
            // same-named AD group are dropped. The alphabetical order decides which role a user is
            // first found under.
            return from dbRole in dbRoles
                   join adGroup in adGroups on dbRole.RoleName equals adGroup.Name
                   orderby dbRole.RoleName
                   select new CompositeRole { ADGroup = adGroup, DBRole = dbRole };
        }

        private void AddRoleMembersIfNotExists(List<User> users, List<Role> roles, 
            IEnumerable<CompositeRole> queryRoles, List<LightUserPrincipal> userPrincipals)
        {
            foreach (var qr in queryRoles)
            {
                roles.Add(qr.DBRole);

                LoggerHelper.Logger.LogInfo(String.Format("Load role:{0}", qr.DBRole.RoleName));

                try
                {
                    // Members whose Guid is already in userPrincipals are left out, so a user
                    // belongs to the first role reached. For example, a user in both "Admins" and
                    // "Editors" gets only the "Admins" role.
                    var queryFoundUsers = qr.ADGroup.GetAllMembers().Except(userPrincipals, (principal, userPrincipal) => principal.Guid == userPrincipal.Guid);
                    foreach (var userFound in queryFoundUsers)
                    {
                        // The principal is recorded even when CreateUser returns null, so a user
                        // that failed once is not retried under a later role.
                        userPrincipals.Add(userFound);
                        var user = CreateUser(userFound, qr.DBRole);
                        if (user != null)
                        {
                            users.Add(user);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Logger.LogInfo(String.Format("Skip role {0}. {1} : {2}", qr.DBRole.RoleName, ex.Message, ex.StackTrace));
                }
            }
        }
        
        private IEnumerable<CompositeGroup> GetDBGroupsMatchingADGroups(IEnumerable<Group> dbGroups, IEnumerable<GroupPrincipal> adGroups)
        {
            return from dbGroup in dbGroups
                   join adGroup in adGroups on dbGroup.GroupName equals adGroup.Name
                   orderby dbGroup.GroupName
                   select new CompositeGroup { ADGroup = adGroup, DBGroup = dbGroup };
        }

        private void AddGroupsToMembers(List<User> users, List<Group> groups, IEnumerable<CompositeGroup> queryGroups)
        {
            foreach (var qg in queryGroups)
            {
                LoggerHelper.Logger.LogInfo(String.Format("Load group:{0}", qg.DBGroup.GroupName));
                groups.Add(qg.DBGroup);

                try
                {
                    var allMembers = qg.ADGroup.GetAllMembers();
                    // Only users created from roles can receive groups. AD group members that are
                    // not in users are ignored.
                    var queryFoundUsers = (from dbUser in users
                                           join adUser in allMembers on dbUser.UserId equals adUser.Guid
                                           select dbUser);
                    foreach (var userFound in queryFoundUsers)
                    {
                        userFound.Groups.Add(qg.DBGroup);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.Logger.LogInfo(String.Format("Skip group {0}. {1} : {2}", qg.DBGroup.GroupName, ex.Message, ex.StackTrace));
                }
            }
        }

        private User CreateUser(LightUserPrincipal userFound, Role role)
        {
            var dbUser = CreateUser(userFound);

            if (dbUser == null)
            {
                return null;
            }

            // Replaces any roles the factory set with exactly this one role.
            dbUser.Roles = new Collection<Role> { role };
            
            return dbUser;
        }

        private User CreateUser(LightUserPrincipal found)
        {
            try
            {
                // In a Domain context, the SID is translated to its NTAccount form (domain\name).
                // Otherwise the plain Name is used. A failed translation, or a null name reaching
                // ToLower, lands in the catch and yields null.
                var userName = _principalContext.ContextType == ContextType.Domain ? found.Sid.Translate(typeof(NTAccount)).Value : found.Name;

                var user = EntityFactory.CreateUser();
                user.UserId = found.Guid ?? Guid.Empty;
                user.UserName = userName;
                user.LoweredUserName = userName.ToLower();
                // GetAllMembers never fills LastLogon, so users built from it get
                // DateTime.MinValue.
                user.LastActivityDate = found.LastLogon ?? DateTime.MinValue;
                user.Membership.Email = found.EmailAddress;

                // When there is no mail, LoweredEmail keeps whatever value the factory gave it.
                if (found.EmailAddress != null)
                {
                    user.Membership.LoweredEmail = found.EmailAddress.ToLower();
                }

                return user;
            }
            catch (Exception ex)
            {
                LoggerHelper.Logger.LogError(String.Format("Skip user: {0}. {1} {2}", found.Name, ex.Message, ex.StackTrace));
            }
            return null;
        }
    }
}
