using System;
using System.Collections.Generic;
using Authentication.Data.DomainObjects;
using UserManagement.Data;

namespace UserManagement.DataManagement.Cache
{
    /// <summary>
    /// The roles and groups of the database, with their rights and members. Each read is fresh, so
    /// the directory cache that is built from them sees every saved change.
    /// </summary>
    public class CacheManager : IDisposable
    {
        private readonly UnitOfWorkFactory _unitOfWorkFactory;

        public CacheManager(UnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        public List<Role> Roles
        {
            get { return EntityLoader.Load(_unitOfWorkFactory).Roles; }
        }

        public List<Group> Groups
        {
            get { return EntityLoader.Load(_unitOfWorkFactory).Groups; }
        }

        /// <summary>
        /// Nothing is held between reads.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
