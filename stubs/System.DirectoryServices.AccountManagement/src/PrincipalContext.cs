// Stand-in for the Windows-only System.DirectoryServices.AccountManagement assembly, which Mono
// lacks. The directory is a small XML file named by the appSetting "DirectoryFile":
// <directory><group name="..." /><user name="..." password="..." /></directory>
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public class PrincipalContext : IDisposable
    {
        private const string DirectoryFileSettingName = "DirectoryFile";
        private readonly string _name;

        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            _name = name;
        }

        public ContextType ContextType { get; private set; }

        public string ConnectedServer
        {
            get { return _name; }
        }

        public bool ValidateCredentials(string userName, string password)
        {
            return Load().Elements("user").Any(u =>
                string.Equals((string)u.Attribute("name"), userName, StringComparison.OrdinalIgnoreCase)
                && (string)u.Attribute("password") == password);
        }

        /// <summary>
        /// The directory file is read afresh on each call, so nothing is held open.
        /// </summary>
        public void Dispose()
        {
        }

        internal IEnumerable<GroupPrincipal> Groups()
        {
            var domain = string.IsNullOrEmpty(_name) ? string.Empty : string.Concat(_name.Split('.').Select(part => ",DC=" + part));
            return Load().Elements("group").Select(g => (string)g.Attribute("name")).Select(name =>
                new GroupPrincipal(this) { Name = name, DistinguishedName = "CN=" + name + domain });
        }

        private static XElement Load()
        {
            var path = ConfigurationManager.AppSettings[DirectoryFileSettingName];
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The setting '" + DirectoryFileSettingName + "' names no directory file.");
            }
            return XElement.Load(path);
        }
    }
}
