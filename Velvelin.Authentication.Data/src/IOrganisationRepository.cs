/*
 * Contract for organisation storage. Unlike identity creation, Create takes the new id from the
 * caller. The logo is fetched through a separate, narrower projection.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
    public interface IOrganisationRepository
    {
        RepositoryCreateResult Create(Guid id, string displayName);
        IOrganisation GetById(Guid id);
        IOrganisation GetByName(string displayName);
        IOrganisationLogo GetLogoById(Guid id);
        /// <summary>
        /// Returns full organisation records, not a lighter entry type as the identity listings do.
        /// </summary>
        IList<IOrganisation> GetAll();
        RepositoryResult Delete(Guid id);
        RepositoryResult UpdateDisplayName(Guid id, string displayName);
        RepositoryResult UpdateIsEnabled(Guid id, bool isEnabled);
        RepositoryResult UpdateLogo(Guid id, byte[] logoContent, string logoContentType);
    }
}
