/*
 * Pairs an identity id with a read-only Guid reset token.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IPasswordResetToken
    {
        Guid IdentityId { get; }
        Guid Token { get; }
    }
}
