/*
 * Passes every rights operation straight to the right manager of a default data manager, which
 * each instance builds from the given unit-of-work factory. It also re-raises that manager's
 * RightDeleted events as its own, with the same sender and arguments.
 */
using System;
using System.Collections.Generic;
using Authentication.Data.DomainObjects;
using ProjectBase.Utils;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;
using UserManagement.DataManagement.DataManagers;

namespace UserManagement.DataManagement.ActiveDirectory.DataManagers
{
    public class RightDataManager : IRightDataManager
    {
        private readonly IDataManager _factory;

        internal RightDataManager(UnitOfWorkFactory unitOfWorkFactory)
        {
            _factory = new DataManagement.DataManagers.DataManager(unitOfWorkFactory);
            // The lambda reads the event at each raise, so handlers added after construction are
            // reached too.
            _factory.RightDataManager.RightDeleted += (sender, args) => RightDeleted(sender, args) ;
        }        
        public IEnumerable<Right> GetAll()
        {
            return _factory.RightDataManager.GetAll();
        }
        public void Save(Right right)
        {
            _factory.RightDataManager.Save(right);
        }
        public void Delete(Right right)
        {
            _factory.RightDataManager.Delete(right);
        }
        public Right Get(IRightsAssignable entity, string objectType, string objectId = null)
        {
            return _factory.RightDataManager.Get(entity, objectType, objectId);
        }
        public void DeleteAllRightsForObjectType(string objectType)
        {
            _factory.RightDataManager.DeleteAllRightsForObjectType(objectType);
        }
        public void DeleteAllRightsForObject(string objectType, string objectId)
        {
            _factory.RightDataManager.DeleteAllRightsForObject(objectType, objectId);
        }

        /// <summary>
        /// Starting with an empty delegate means raising the event never meets a null handler list.
        /// </summary>
        public event EventHandler<EventArgs<Right>> RightDeleted = delegate { };
    }
}
