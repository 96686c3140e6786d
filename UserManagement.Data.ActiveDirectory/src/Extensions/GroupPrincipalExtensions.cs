/*
 * Flattens an Active Directory group's membership into LightUserPrincipal records. It binds to the
 * group over LDAP and walks the group's "Members" collection, recursing into nested groups. A
 * case-insensitive set of group names currently being expanded is shared through the recursion.
 * The extension overload is only an entry point that passes the group's context and Name to the
 * static overload.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using UserManagement.Data.ActiveDirectory.Model;
using Authentication.Utils;

namespace UserManagement.Data.ActiveDirectory.Extensions
{
    public static class GroupPrincipalExtensions
    {
        public static List<LightUserPrincipal> GetAllMembers(this GroupPrincipal groupPrincipal)
        {
            return GetAllMembers(groupPrincipal.Context, groupPrincipal.Name);
        }

        /// <summary>
        /// Recursive expansion: nested groups are followed by their cn, so a user reachable through
        /// several paths appears more than once. A group that is already being expanded further up
        /// (enclosingGroups) closes a cycle and is not followed again.
        /// </summary>
        public static List<LightUserPrincipal> GetAllMembers(PrincipalContext context, string groupName, HashSet<string> enclosingGroups = null)
        {
            var list = new List<LightUserPrincipal>();
            // Names are compared ignoring case, so "Admins" and "ADMINS" count as the same group
            // on the current path.
            enclosingGroups = enclosingGroups ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using var groupPrincipal = GroupPrincipal.FindByIdentity(context, IdentityType.Name, groupName);
            // An unknown group name, or a name already on the current path (Add returns false),
            // skips the body and yields an empty list.
            if (groupPrincipal != null && enclosingGroups.Add(groupName))
            {
                // Binds through the server the context is already connected to, using the
                // distinguished name resolved above.
                using var foundGroup = new DirectoryEntry("LDAP://" + context.ConnectedServer + "/" + groupPrincipal.DistinguishedName);
                var members = foundGroup.Invoke("Members", null);

                foundGroup.UsePropertyCache = true;

                LoggerHelper.Logger.LogInfo(String.Format(" --> Load group:{0}", groupName));

                // Members that throw are logged in the catch below and skipped, so one unreadable
                // member does not abort the rest of the group.
                foreach (var member in (System.Collections.IEnumerable)members)
                {
                    try
                    {
                        using var memberEntry = new DirectoryEntry(member);
                        // Members whose schema class is neither user nor group match no case and
                        // are silently ignored.
                        switch (memberEntry.SchemaClassName)
                        {
                            case "user":
                                var mail = memberEntry.Properties["mail"].Value;

                                var name = memberEntry.Properties["name"].Value;
                                
                                // Guid and Sid are built from the raw byte arrays, with the SID
                                // read from offset 0, while LastLogon is never set here.
                                list.Add(new LightUserPrincipal
                                {
                                    Guid = new Guid((byte[])(memberEntry.Properties["objectGuid"].Value)),
                                    Name = name == null ? null : name.ToString(),
                                    Sid = new SecurityIdentifier((byte[]) memberEntry.Properties["objectSid"].Value, 0),
                                    EmailAddress = mail == null ? null : mail.ToString(),
                                });
                                break;
                            case "group":
                                // The same set is passed down, so this group's name stays visible
                                // to the nested expansion.
                                list.AddRange(GetAllMembers(context, memberEntry.Properties["cn"].Value.ToString(), enclosingGroups));
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.Logger.LogInfo(ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine + member);
                    }
                }
                // Removing the name after its members are processed blocks only groups on the
                // current path, not groups expanded earlier in sibling branches.
                enclosingGroups.Remove(groupName);
            }
            return list;
        }
    }
}
