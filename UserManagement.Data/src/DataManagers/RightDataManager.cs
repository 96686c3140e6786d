/*
 * Stores rights and their details without keeping state of its own. GetAll loads every entity
 * again through EntityLoader and collects the rights attached to roles and groups. Save writes a
 * right and its details in one transaction. Delete removes the right row and then raises
 * RightDeleted with that right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using ProjectBase.Utils;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;

namespace UserManagement.DataManagement.DataManagers
{
    public class RightDataManager : IRightDataManager
    {
        private readonly UnitOfWorkFactory _unitOfWorkFactory;

        public RightDataManager(UnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        /// <summary>
        /// Starts with an empty handler, so raising the event in Delete needs no null check.
        /// </summary>
        public event EventHandler<EventArgs<Right>> RightDeleted = delegate { };

        public IEnumerable<Right> GetAll()
        {
            var entities = EntityLoader.Load(_unitOfWorkFactory);
            // EntityLoader attaches each right to exactly one owner, so each right appears once.
            // ToList builds the list while the loaded graph is at hand.
            return entities.Roles.SelectMany(r => r.Rights).Concat(entities.Groups.SelectMany(g => g.Rights)).ToList();
        }

        public Right Get(IRightsAssignable entity, string objectType, string objectId = null)
        {
            // Searches only the rights already attached to the entity in memory. A null objectId
            // matches only type-wide rights, whose ObjectId is null.
            return entity.Rights.FirstOrDefault(r => r.ObjectType == objectType && r.ObjectId == objectId);
        }

        /// <summary>
        /// Inserts a right that was never saved for its owner, and replaces the details.
        /// </summary>
        public void Save(Right right)
        {
            using (var connection = _unitOfWorkFactory.Open())
            using (var transaction = connection.BeginTransaction())
            {
                // RightId 0 marks an unsaved right. The insert fills role_id or group_id according
                // to the owner's type, leaves the other null, and writes the returned id back to
                // the right.
                if (right.RightId == 0)
                {
                    right.RightId = connection.Read(
                        "INSERT INTO rights (role_id, group_id, object_type, object_id) VALUES (@p0, @p1, @p2, @p3) RETURNING right_id",
                        r => r.GetInt32(0),
                        right.Owner is Role ? (object)right.Owner.Id : null,
                        right.Owner is Group ? (object)right.Owner.Id : null,
                        right.ObjectType,
                        right.ObjectId).Single();
                }
                else
                {
                    // For an existing right only the details are replaced; its owner, type and
                    // object id are not updated.
                    connection.Execute("DELETE FROM right_details WHERE right_id = @p0", right.RightId);
                }

                // The details are inserted in the same transaction as the delete, so a failure
                // here keeps the old details.
                foreach (var detail in right.Details)
                {
                    connection.Execute(
                        "INSERT INTO right_details (right_id, operation, object_scope, operation_string) VALUES (@p0, @p1, @p2, @p3)",
                        right.RightId, detail.Operation, detail.ObjectScope, detail.OperationString);
                }
                // Without Commit, the transaction is rolled back when it is disposed.
                transaction.Commit();
            }
        }

        public void Delete(Right right)
        {
            _unitOfWorkFactory.Execute("DELETE FROM rights WHERE right_id = @p0", right.RightId);
            RightDeleted(this, new EventArgs<Right>(right));
        }

        public void DeleteAllRightsForObjectType(string objectType)
        {
            // Removes the rights of every owner and raises no RightDeleted event.
            _unitOfWorkFactory.Execute("DELETE FROM rights WHERE object_type = @p0", objectType);
        }

        public void DeleteAllRightsForObject(string objectType, string objectId)
        {
            _unitOfWorkFactory.Execute("DELETE FROM rights WHERE object_type = @p0 AND object_id = @p1", objectType, objectId);
        }
    }
}
