/*
 * Pairs a database group with the Active Directory group whose Name equals its GroupName.
 */
using System.DirectoryServices.AccountManagement;
using Authentication.Data.DomainObjects;

namespace UserManagement.Data.ActiveDirectory.Model
{
    public class CompositeGroup
    {
        public Group DBGroup { get; set; }
        public GroupPrincipal ADGroup { get; set; }
    }
}
