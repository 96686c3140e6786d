// Stand-in for the Windows-only System.DirectoryServices.AccountManagement assembly, which Mono
// lacks: only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; private set; }

        public string Name { get; set; }

        public string DistinguishedName { get; internal set; }
    }

    public class GroupPrincipal : Principal
    {
        public GroupPrincipal(PrincipalContext context)
            : base(context)
        {
        }

        public static GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            return context.Groups().FirstOrDefault(g => string.Equals(g.Name, identityValue, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class PrincipalSearcher
    {
        private readonly Principal _queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            _queryFilter = queryFilter;
        }

        /// <summary>
        /// The groups whose name matches the filter's, where '*' stands for any run of characters.
        /// </summary>
        public IEnumerable<Principal> FindAll()
        {
            var pattern = "^" + Regex.Escape(_queryFilter.Name ?? "*").Replace("\\*", ".*") + "$";
            return _queryFilter.Context.Groups().Where(g => Regex.IsMatch(g.Name, pattern, RegexOptions.IgnoreCase)).ToList();
        }
    }
}
