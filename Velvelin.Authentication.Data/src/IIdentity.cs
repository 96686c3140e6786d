/*
 * Describes a user account record: enabled and locked flags with a lockout counter, assigned
 * roles, owning organisation, and avatar bytes tagged with content type and revision.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
    public interface IIdentity
    {
        Guid Id { get; set; }
        string Email { get; set; }
        string DisplayName { get; set; }
        bool IsEnabled { get; set; }
        bool IsLocked { get; set; }
        int LockoutCount { get; set; }
        IList<IRole> Roles { get; set; }
        IOrganisation Organisation { get; set; }
        byte[] AvatarContent { get; set; }
        string AvatarContentType { get; set; }
        int AvatarRevision { get; set; }
    }
}
