/*
 * Holds the user entity, its membership data, a factory for new users and the collection type used
 * for entity links. User creates its role and group collections, but Membership stays null unless
 * it is set. EntityFactory.CreateUser sets Membership together with a fresh Guid, and
 * UserDataManager.Create relies on both.
 */
using System;
using System.Collections.Generic;

namespace Authentication.Data.DomainObjects
{
    public class User
    {
        public User()
        {
            Roles = new FixupCollection<Role>();
            Groups = new FixupCollection<Group>();
        }

        public Guid UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The data managers fill this with ToLowerInvariant of the name and search by it for
        /// case-insensitive lookups.
        /// </summary>
        public string LoweredUserName { get; set; }
        public DateTime LastActivityDate { get; set; }
        public Membership Membership { get; set; }
        public ICollection<Role> Roles { get; set; }
        public ICollection<Group> Groups { get; set; }
    }

    /// <summary>
    /// The e-mail of a user, and the salted hash of the password it is created with.
    /// </summary>
    public class Membership
    {
        public string Email { get; set; }
        public string LoweredEmail { get; set; }
        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }
    }

    public static class EntityFactory
    {
        public static User CreateUser()
        {
            return new User { UserId = Guid.NewGuid(), Membership = new Membership() };
        }
    }

    /// <summary>
    /// Adds nothing to Collection&lt;T&gt;.
    /// </summary>
    public class FixupCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
    }
}
