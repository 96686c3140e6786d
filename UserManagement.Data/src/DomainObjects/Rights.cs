using System.Collections.Generic;

namespace Authentication.Data.DomainObjects
{
    /// <summary>
    /// A role or a group: what rights are given to. Id is 0 until it is first saved.
    /// </summary>
    public interface IRightsAssignable
    {
        int Id { get; set; }
        string Name { get; set; }
        ICollection<User> Users { get; }
        ICollection<Right> Rights { get; }
    }

    public class Role : IRightsAssignable
    {
        public Role()
        {
            Users = new FixupCollection<User>();
            Rights = new FixupCollection<Right>();
        }

        public int Id { get; set; }
        public string RoleName { get; set; }
        public ICollection<User> Users { get; set; }
        public ICollection<Right> Rights { get; set; }

        string IRightsAssignable.Name
        {
            get { return RoleName; }
            set { RoleName = value; }
        }
    }

    public class Group : IRightsAssignable
    {
        public Group()
        {
            Users = new FixupCollection<User>();
            PreviousUsers = new HashSet<User>();
            Rights = new FixupCollection<Right>();
        }

        public int Id { get; set; }
        public string GroupName { get; set; }
        public ICollection<User> Users { get; set; }

        /// <summary>
        /// The members as they were loaded.
        /// </summary>
        public ICollection<User> PreviousUsers { get; set; }
        public ICollection<Right> Rights { get; set; }

        string IRightsAssignable.Name
        {
            get { return GroupName; }
            set { GroupName = value; }
        }
    }

    /// <summary>
    /// A right of its owner on an object type or, with ObjectId, on one object.
    /// </summary>
    public class Right
    {
        public Right()
        {
            Details = new FixupCollection<RightDetail>();
        }

        public int RightId { get; set; }
        public IRightsAssignable Owner { get; set; }
        public string ObjectType { get; set; }
        public string ObjectId { get; set; }
        public ICollection<RightDetail> Details { get; set; }
    }

    public class RightDetail
    {
        public string Operation { get; set; }
        public string ObjectScope { get; set; }
        public string OperationString { get; set; }
    }
}
