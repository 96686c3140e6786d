using System;
using UserManagement.Data;

namespace ProfileManagement.Data
{
    public class KeyNotFoundException : Exception
    {
        public KeyNotFoundException(string key)
            : base(string.Format("The profile has no key '{0}'.", key))
        {
        }
    }

    /// <summary>
    /// The values that one owner keeps under keys, in the database.
    /// </summary>
    public class Profile
    {
        private readonly UnitOfWorkFactory _unitOfWorkFactory;
        private readonly string _owner;

        public Profile(UnitOfWorkFactory unitOfWorkFactory, string owner)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
            _owner = owner;
        }

        /// <exception cref="KeyNotFoundException">Get of a key that the profile does not hold.</exception>
        public string this[string key]
        {
            get
            {
                var values = _unitOfWorkFactory.Read("SELECT profile_value FROM profiles WHERE owner = @p0 AND profile_key = @p1", r => r.Text(0), _owner, key);
                if (values.Count == 0)
                {
                    throw new KeyNotFoundException(key);
                }
                return values[0];
            }
            set
            {
                _unitOfWorkFactory.Execute(
                    "INSERT INTO profiles (owner, profile_key, profile_value) VALUES (@p0, @p1, @p2) ON CONFLICT (owner, profile_key) DO UPDATE SET profile_value = EXCLUDED.profile_value",
                    _owner, key, value);
            }
        }

        /// <exception cref="KeyNotFoundException">The profile does not hold the key.</exception>
        public void Delete(string key)
        {
            if (_unitOfWorkFactory.Execute("DELETE FROM profiles WHERE owner = @p0 AND profile_key = @p1", _owner, key) == 0)
            {
                throw new KeyNotFoundException(key);
            }
        }
    }

    /// <summary>
    /// Profiles of database users, kept under the user's id.
    /// </summary>
    public static class ProfileFactory
    {
        public static Profile GetUserProfile(string userName)
        {
            var factory = new UnitOfWorkFactory();
            var userId = factory.Read("SELECT user_id FROM users WHERE lowered_user_name = @p0", r => r.GetGuid(0).ToString(), userName.ToLowerInvariant());
            if (userId.Count == 0)
            {
                throw new ArgumentException(string.Format("The user '{0}' does not exist.", userName), "userName");
            }
            return new Profile(factory, userId[0]);
        }
    }
}

namespace ProfileManagement.Data.ActiveDirectory
{
    using UserManagement.Data;

    /// <summary>
    /// Profiles of directory accounts, which have no user row: kept under the lowered user name.
    /// </summary>
    public static class ProfileFactory
    {
        public static Profile GetUserProfile(string userName)
        {
            return new Profile(new UnitOfWorkFactory(), userName.ToLowerInvariant());
        }
    }
}
