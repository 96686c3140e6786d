/*
 * Loads every group principal in the context through a query-by-example search with Name set to
 * the wildcard "*". The results are copied into a list before the search result, the searcher and
 * the example principal are disposed. The returned GroupPrincipal objects themselves are not
 * disposed here and are used later by the repository's joins and by GetAllMembers.
 */
using System.DirectoryServices.AccountManagement;
using System.Collections.Generic;
using System.Linq;
using Authentication.Utils;

namespace UserManagement.Data.ActiveDirectory.Repositories
{
    public class GroupRepository
    {
        private readonly PrincipalContext _principalContext;

        public GroupRepository(PrincipalContext context)
        {
            _principalContext = context;
        }

        public List<GroupPrincipal> GetGroups()
        {
            LoggerHelper.Logger.LogInfo("Loading all groups...");

            using var groupPrincipal = new GroupPrincipal(_principalContext) { Name = "*" };
            using var principalSearcher = new PrincipalSearcher(groupPrincipal);
            using var searchResult = principalSearcher.FindAll();
            return searchResult.OfType<GroupPrincipal>().ToList();
        }
    }
}
