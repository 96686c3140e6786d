/*
 * Organisation projection with only id, display name, and logo bytes plus content type.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IOrganisationLogo
    {
        Guid Id { get; set; }

        string DisplayName { get; set; }

        byte[] LogoContent { get; set; }

        string LogoContentType { get; set; }
    }
}
