/*
 * Base for role and group wrappers. The constructor wraps each entity right in a RightLogic,
 * callers edit Rights, and Save copies Rights back into the entity before the subclass hands the
 * entity to its own data manager. RoleLogic and GroupLogic differ only in their data manager and
 * name property. Delete and Rename go to the manager directly and do not write Rights.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;
using UserManagement.Core.Data.DataManagement;

namespace UserManagement.Logic
{
    /// <summary>
    /// A role or a group, whose rights are saved with it.
    /// </summary>
    public interface IRightsAssignableLogic
    {
        ICollection<RightLogic> Rights { get; }
        void Save();
    }

    public abstract class RightsAssignableLogic<T> : IRightsAssignableLogic where T : IRightsAssignable
    {
        internal RightsAssignableLogic(T entity, IDataManager dataManager)
        {
            Entity = entity;
            DataManager = dataManager;
            // Built once: rights added to the entity later do not show up in Rights, and Rights is
            // what Save writes back.
            Rights = entity.Rights.Select(r => new RightLogic(r, dataManager)).ToList();
        }

        internal T Entity { get; private set; }
        protected IDataManager DataManager { get; private set; }
        public ICollection<RightLogic> Rights { get; private set; }

        public void Save()
        {
            // Clearing and re-adding makes the entity's rights exactly Rights. If the entity holds
            // rights A and B and B is removed from Rights, the entity keeps only A after Save.
            Entity.Rights.Clear();
            foreach (var right in Rights)
            {
                Entity.Rights.Add(right.Entity);
            }
            // Calls the protected abstract overload, so each subclass picks the data manager that
            // stores its entity.
            Save(Entity);
        }

        protected abstract void Save(T entity);
    }

    public class RoleLogic : RightsAssignableLogic<Role>
    {
        internal RoleLogic(Role role, IDataManager dataManager)
            : base(role, dataManager)
        {
        }

        public string RoleName
        {
            get { return Entity.RoleName; }
        }

        public void Delete()
        {
            DataManager.RoleDataManager.Delete(Entity);
        }

        public void Rename(string newRoleName)
        {
            // RoleName reads Entity.RoleName, so it shows the new name only if the manager updates
            // this entity.
            DataManager.RoleDataManager.Rename(Entity, newRoleName);
        }

        protected override void Save(Role entity)
        {
            DataManager.RoleDataManager.Save(entity);
        }
    }

    public class GroupLogic : RightsAssignableLogic<Group>
    {
        internal GroupLogic(Group group, IDataManager dataManager)
            : base(group, dataManager)
        {
        }

        public string GroupName
        {
            get { return Entity.GroupName; }
        }

        public void Delete()
        {
            DataManager.GroupDataManager.Delete(Entity);
        }

        public void Rename(string newGroupName)
        {
            DataManager.GroupDataManager.Rename(Entity, newGroupName);
        }

        protected override void Save(Group entity)
        {
            DataManager.GroupDataManager.Save(entity);
        }
    }
}
