/*
 * Every operation is keyed by identity id, not by the token value.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IPasswordResetTokenRepository
    {
        IPasswordResetToken Create(Guid identityId);
        IPasswordResetToken Get(Guid identityId);
        bool Remove(Guid identityId);
        bool TokenExists(Guid identityId);
    }
}
