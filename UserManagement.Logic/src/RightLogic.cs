/*
 * Converts between right entities, whose details keep the operation and scope as enum names in
 * strings, and typed RightDetailLogic values. The Details getter parses the stored details into
 * new objects on every read, and the setter replaces the entity's detail list with converted
 * copies. Save passes that same entity to the right data manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;

namespace UserManagement.Logic
{
    /// <summary>
    /// One operation that a right allows, in a scope. The operation string names a Custom
    /// operation; for the others it is the operation's name.
    /// </summary>
    public class RightDetailLogic
    {
        public RightDetailLogic(EOperation operation, EObjectScope? objectScope, string operationString)
        {
            Operation = operation;
            ObjectScope = objectScope;
            // For example, (Read, null, null) gets "Read", and (Custom, Own, null) gets "Custom".
            OperationString = operationString ?? operation.ToString();
        }

        public EOperation Operation { get; private set; }
        public EObjectScope? ObjectScope { get; private set; }
        public string OperationString { get; private set; }
    }

    public class RightLogic
    {
        private readonly IDataManager _dataManager;

        internal RightLogic(Right right, IDataManager dataManager)
        {
            Entity = right;
            _dataManager = dataManager;
        }

        internal Right Entity { get; private set; }

        public string ObjectType
        {
            get { return Entity.ObjectType; }
        }

        public string ObjectId
        {
            get { return Entity.ObjectId; }
        }

        public IEnumerable<RightDetailLogic> Details
        {
            get
            {
                // Each read builds a new list, so editing the returned details changes nothing
                // stored; assign Details instead. Enum.Parse here is case-sensitive and throws
                // ArgumentException for a stored name that is not a member. A null stored scope
                // stays null.
                return Entity.Details.Select(d => new RightDetailLogic(
                    (EOperation)Enum.Parse(typeof(EOperation), d.Operation),
                    d.ObjectScope == null ? (EObjectScope?)null : (EObjectScope)Enum.Parse(typeof(EObjectScope), d.ObjectScope),
                    d.OperationString)).ToList();
            }
            set
            {
                // Stores the enum names that the getter parses back: EObjectScope.Own becomes
                // "Own", and a null scope stays null.
                Entity.Details = value.Select(d => new RightDetail
                {
                    Operation = d.Operation.ToString(),
                    ObjectScope = d.ObjectScope == null ? null : d.ObjectScope.ToString(),
                    OperationString = d.OperationString
                }).ToList();
            }
        }

        public void Save()
        {
            _dataManager.RightDataManager.Save(Entity);
        }
    }
}
