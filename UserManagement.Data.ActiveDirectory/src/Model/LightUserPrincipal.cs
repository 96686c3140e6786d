/*
 * Holds the few user attributes read from the directory. GetAllMembers fills every property except
 * LastLogon, which stays null.
 */
using System;
using System.Security.Principal;

namespace UserManagement.Data.ActiveDirectory.Model
{
    public class LightUserPrincipal
    {
        public Guid? Guid { get; set; }
        public string Name { get; set; }
        public SecurityIdentifier Sid { get; set; }
        public DateTime? LastLogon { get; set; }
        public string EmailAddress { get; set; }
    }
}
