/*
 * Organisation record holding a display name, an enabled flag, and logo bytes with content type
 * and revision number.
 */
using System;

namespace Velvelin.Authentication.Data
{
    public interface IOrganisation
    {
        Guid Id { get; set; }
        string DisplayName { get; set; }
        bool IsEnabled { get; set; }
        string LogoContentType { get; set; }
        byte[] LogoContent { get; set; }
        int LogoRevision { get; set; }
    }
}
