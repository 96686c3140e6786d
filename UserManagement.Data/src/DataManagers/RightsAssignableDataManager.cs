/*
 * Holds the save, delete and rename logic that roles and groups share. Table and column names come
 * from the lowered type name: for Role, Kind is "role", which gives the table roles and the
 * columns role_id and role_name. Subclasses supply GetAll. The rights are written through
 * RightManager. PostgreSQL unique-name violations are turned into the project's CreateException or
 * DeleteException.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using Npgsql;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.Cache;

namespace UserManagement.DataManagement.DataManagers
{
    /// <summary>
    /// What roles and groups share: their rows, named after the type (roles.role_id,
    /// roles.role_name, rights.role_id; likewise for groups), and their rights.
    /// </summary>
    public abstract class RightsAssignableDataManager<T> where T : class, IRightsAssignable
    {
        /// <summary>
        /// Computed once for each closed generic type; Group gives "group", and the SQL appends "s"
        /// to form the table groups.
        /// </summary>
        private static readonly string Kind = typeof(T).Name.ToLowerInvariant();

        protected RightsAssignableDataManager(UnitOfWorkFactory unitOfWorkFactory, CacheManager cache, IRightDataManager rightManager)
        {
            UnitOfWorkFactory = unitOfWorkFactory;
            Cache = cache;
            RightManager = rightManager;
        }

        protected UnitOfWorkFactory UnitOfWorkFactory { get; private set; }
        protected CacheManager Cache { get; private set; }
        protected IRightDataManager RightManager { get; private set; }

        public abstract IEnumerable<T> GetAll();

        /// <summary>
        /// Inserts an entity that was never saved, then saves its rights and deletes the rights it
        /// no longer holds.
        /// </summary>
        /// <exception cref="CreateException">The name is taken.</exception>
        protected void SaveEntity(T entity)
        {
            // Id 0 means the entity was never saved. The generated id is set on the entity before
            // its rights are saved, because they use it as their owner id.
            if (entity.Id == 0)
            {
                try
                {
                    entity.Id = UnitOfWorkFactory.Read(
                        "INSERT INTO " + Kind + "s (" + Kind + "_name) VALUES (@p0) RETURNING " + Kind + "_id", r => r.GetInt32(0), entity.Name).Single();
                }
                catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.UniqueViolation)
                {
                    // Only a unique violation becomes ObjectAlreadyExists; any other database
                    // error passes through unchanged.
                    throw new CreateException(string.Format("The {0} '{1}' already exists.", Kind, entity.Name), ECreationError.ObjectAlreadyExists);
                }
            }

            // Reloads all rights and selects those stored for this entity whose RightId is missing
            // from its in-memory Rights. A new right with RightId 0 never matches a stored one.
            // Each delete raises RightDeleted.
            var removed = RightManager.GetAll().Where(r => r.Owner is T && r.Owner.Id == entity.Id && entity.Rights.All(kept => kept.RightId != r.RightId));
            foreach (var right in removed)
            {
                RightManager.Delete(right);
            }
            foreach (var right in entity.Rights)
            {
                // Owner must be set before Save, because Save chooses role_id or group_id from the
                // owner's type and Id.
                right.Owner = entity;
                RightManager.Save(right);
            }
        }

        /// <exception cref="DeleteException">Users still hold the entity.</exception>
        protected void DeleteEntity(T entity)
        {
            // Checks the Users collection as it was loaded into memory, not the database.
            if (entity.Users.Any())
            {
                throw new DeleteException(string.Format("The {0} '{1}' is still given to users.", Kind, entity.Name));
            }
            UnitOfWorkFactory.Execute("DELETE FROM " + Kind + "s WHERE " + Kind + "_id = @p0", entity.Id);
        }

        /// <exception cref="DeleteException">The new name is taken.</exception>
        protected void RenameEntity(T entity, string newName)
        {
            try
            {
                // @p0 is the id and @p1 the new name. An unknown id updates no row and raises no
                // error.
                UnitOfWorkFactory.Execute("UPDATE " + Kind + "s SET " + Kind + "_name = @p1 WHERE " + Kind + "_id = @p0", entity.Id, newName);
            }
            catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.UniqueViolation)
            {
                throw new DeleteException(string.Format("The {0} cannot be renamed: '{1}' already exists.", Kind, newName));
            }
            // The in-memory name changes only after the update has succeeded.
            entity.Name = newName;
        }
    }
}
