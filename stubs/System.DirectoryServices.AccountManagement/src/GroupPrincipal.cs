// Stand-in for the Windows-only System.DirectoryServices.AccountManagement assembly, which Mono
// lacks: only the members this project calls.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.DirectoryServices.AccountManagement
{
    public abstract class Principal : IDisposable
    {
        protected Principal(PrincipalContext context)
        {
            Context = context;
        }

        public PrincipalContext Context { get; private set; }

        public string Name { get; set; }

        public string DistinguishedName { get; internal set; }

        /// <summary>
        /// A principal of the directory file holds nothing open.
        /// </summary>
        public void Dispose()
        {
        }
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

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal _queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            _queryFilter = queryFilter;
        }

        /// <summary>
        /// The groups whose name matches the filter's, where '*' stands for any run of characters.
        /// </summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            var pattern = "^" + Regex.Escape(_queryFilter.Name ?? "*").Replace("\\*", ".*") + "$";
            return new PrincipalSearchResult<Principal>(_queryFilter.Context.Groups().Where(g => Regex.IsMatch(g.Name, pattern, RegexOptions.IgnoreCase)));
        }

        /// <summary>
        /// The search reads the directory file at once, so nothing stays open.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The principals that one search found, read in full when the search runs.
    /// </summary>
    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> _found;

        internal PrincipalSearchResult(IEnumerable<T> found)
        {
            _found = found.ToList();
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _found.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
