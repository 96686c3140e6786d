/*
 * Role storage contract: Create and RoleExists take a name, while lookup, use counting and removal
 * take a Guid id.
 */
using System;
using System.Collections.Generic;

namespace Velvelin.Authentication.Data
{
    public interface IRoleRepository
    {
        bool Create(string name);
        IRole Get(Guid id);
        IList<IRole> GetAll();
        int RoleUseCount(Guid id);
        RepositoryResult Remove(Guid id);

        bool RoleExists(string name);
    }
}
