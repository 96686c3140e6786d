/*
 * Identity projection carrying only id, display name and avatar bytes with content type.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IIdentityAvatar
    {
        Guid Id { get; set; }
        string DisplayName { get; set; }
        byte[] AvatarContent { get; set; }
        string AvatarContentType { get; set; }
    }
}
