/*
 * Pairs a database role with the Active Directory group whose Name equals its RoleName.
 */
using System.DirectoryServices.AccountManagement;
using Authentication.Data.DomainObjects;

namespace UserManagement.Data.ActiveDirectory.Model
{
    public class CompositeRole
    {
        public Role DBRole { get; set; }
        public GroupPrincipal ADGroup { get; set; }
    }
}
