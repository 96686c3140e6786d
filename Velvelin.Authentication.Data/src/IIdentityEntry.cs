/*
 * Same members as the avatar projection; the repository returns these for identity listings.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IIdentityEntry
    {
        Guid Id { get; set; }
        string DisplayName { get; set; }
        byte[] AvatarContent { get; set; }
        string AvatarContentType { get; set; }
    }
}
