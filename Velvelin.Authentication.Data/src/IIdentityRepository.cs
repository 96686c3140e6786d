/*
 * Contract for storing and querying user identities, looked up by email or by Guid id. Create
 * returns the new identity's id inside a RepositoryCreateResult. Most updates report their outcome
 * as a RepositoryResult. Existence and role checks return plain booleans.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
    public interface IIdentityRepository
    {
        RepositoryCreateResult Create(string email, string passwordHash, string displayName, IList<Guid> roleIds, Guid organisationId);
        string GetPasswordHashForUser(string email);
        IIdentity GetByEmail(string email);
        IIdentity GetById(Guid id);
        IIdentityAvatar GetAvatarById(Guid id);
        /// <summary>
        /// Listings return the lighter IIdentityEntry rather than full IIdentity records, so roles,
        /// organisation and lock state are not included.
        /// </summary>
        List<IIdentityEntry> GetAll();
        RepositoryResult Delete(Guid id);
        List<IIdentityEntry> GetAllUsersForOrganisation(Guid organisationId);
        bool IdentityExists(string email);
        RepositoryResult UpdateDisplayName(Guid id, string displayName);
        RepositoryResult UpdatePassword(Guid id, string passwordHash);
        RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled);
        RepositoryResult UpdateIsLocked(Guid id, bool isLockedOut);
        RepositoryResult ResetLockedOut(Guid id);
        RepositoryResult UpdateAvatar(Guid id, byte[] avatarContent, string avatarContentType);
        RepositoryResult ResetLockOutCount(Guid id);
        /// <summary>
        /// The lockout counter has separate increment and reset operations, distinct from setting
        /// the locked flag itself.
        /// </summary>
        RepositoryResult IncrementLockOutCount(Guid id);
        bool IdentityHasRole(Guid identityId, Guid roleId);
        RepositoryResult AssignRoleToIdentity(Guid identityId, Guid roleId);

        /// <summary>
        /// Unlike AssignRoleToIdentity, this reports its outcome as a bool rather than a
        /// RepositoryResult with status and message.
        /// </summary>
        bool RemoveRoleFromIdentity(Guid identityId, Guid roleId);
    }
}
