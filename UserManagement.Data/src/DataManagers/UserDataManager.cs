/*
 * Reads, stores and authenticates users. Each read loads all users again through EntityLoader, so
 * lookups by name or e-mail search a fresh list in memory. Create builds an unsaved user with a
 * new Guid and a salted PBKDF2 hash. Save then updates or inserts the row and rewrites the role
 * and group links by name, all in one transaction. Validate, ChangePassword and GetLastLoginDate
 * query the users table directly by the lowered user name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Authentication.Data.DomainObjects;
using Npgsql;
using UserManagement.Core.Data.DataManagement;
using UserManagement.Data;

namespace UserManagement.DataManagement.DataManagers
{
    /// <summary>
    /// Users of the database. Passwords are kept only as salted PBKDF2 hashes.
    /// </summary>
    public class UserDataManager : IUserDataManager
    {
        /// <summary>
        /// Iteration count for every hash. Changing it makes Validate reject every stored hash,
        /// because Validate recomputes with this constant.
        /// </summary>
        private const int HashIterations = 10000;
        private readonly UnitOfWorkFactory _unitOfWorkFactory;

        public UserDataManager(UnitOfWorkFactory unitOfWorkFactory)
        {
            _unitOfWorkFactory = unitOfWorkFactory;
        }

        public IEnumerable<User> GetAll()
        {
            return EntityLoader.Load(_unitOfWorkFactory).Users;
        }

        /// <summary>
        /// Every read comes from the database, so there is nothing to refresh.
        /// </summary>
        public void RefreshUsers()
        {
        }

        public User Get(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return null;
            // Compares with the stored lowered name, so "Alice" finds the user saved as "alice".
            return GetAll().FirstOrDefault(u => u.LoweredUserName == userName.ToLowerInvariant());
        }

        public User GetByEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            // Users without an e-mail have a null LoweredEmail. The null or empty check above
            // keeps them from matching.
            return GetAll().FirstOrDefault(u => u.Membership.LoweredEmail == email.ToLowerInvariant());
        }

        public User Create(string userName, string password)
        {
            var user = EntityFactory.CreateUser();
            user.UserName = userName;
            user.LoweredUserName = userName.ToLowerInvariant();
            user.LastActivityDate = DateTime.Now;
            // 16 random bytes are encoded in base64 as 24 characters; Hash decodes them back to
            // bytes.
            user.Membership.PasswordSalt = RandomText(16);
            user.Membership.PasswordHash = Hash(password, user.Membership.PasswordSalt);
            return user;
        }

        /// <summary>
        /// Inserts a user that was never saved, or updates its name and e-mail, then replaces its
        /// roles and groups.
        /// </summary>
        /// <exception cref="CreateException">The user name is taken.</exception>
        /// <exception cref="EmailAlreadyInUseException">The e-mail is taken.</exception>
        public void Save(User user)
        {
            // LoweredEmail is derived here on every save, so it always follows Email.
            user.Membership.LoweredEmail = user.Membership.Email == null ? null : user.Membership.Email.ToLowerInvariant();
            using (var connection = _unitOfWorkFactory.Open())
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    // Updates first and inserts only when no row changed, so one method both
                    // creates and updates. The password and activity date are written only on
                    // insert.
                    var updated = connection.Execute(
                        "UPDATE users SET user_name = @p1, lowered_user_name = @p2, email = @p3, lowered_email = @p4 WHERE user_id = @p0",
                        user.UserId, user.UserName, user.LoweredUserName, user.Membership.Email, user.Membership.LoweredEmail);
                    if (updated == 0)
                    {
                        // The user_id is the Guid set in Create, not one generated by the
                        // database.
                        connection.Execute(
                            "INSERT INTO users (user_id, user_name, lowered_user_name, email, lowered_email, password_hash, password_salt, last_activity_date) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                            user.UserId, user.UserName, user.LoweredUserName, user.Membership.Email, user.Membership.LoweredEmail,
                            user.Membership.PasswordHash, user.Membership.PasswordSalt, user.LastActivityDate);
                    }
                }
                catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.UniqueViolation)
                {
                    // Tells the two unique violations apart by constraint name; any other unique
                    // violation is reported as a taken user name.
                    if (e.ConstraintName == "users_lowered_email_key")
                    {
                        throw new EmailAlreadyInUseException(string.Format("The e-mail '{0}' is already in use.", user.Membership.Email));
                    }
                    throw new CreateException(string.Format("The user '{0}' already exists.", user.UserName), ECreationError.ObjectAlreadyExists);
                }

                // The links are replaced as a whole. A role or group name with no matching row
                // inserts nothing, because the INSERT selects from roles or groups.
                connection.Execute("DELETE FROM user_roles WHERE user_id = @p0", user.UserId);
                foreach (var role in user.Roles)
                {
                    connection.Execute("INSERT INTO user_roles (user_id, role_id) SELECT @p0, role_id FROM roles WHERE role_name = @p1", user.UserId, role.RoleName);
                }
                connection.Execute("DELETE FROM user_groups WHERE user_id = @p0", user.UserId);
                foreach (var group in user.Groups)
                {
                    connection.Execute("INSERT INTO user_groups (user_id, group_id) SELECT @p0, group_id FROM groups WHERE group_name = @p1", user.UserId, group.GroupName);
                }
                // The user row and its links persist only together; an exception before this point
                // rolls everything back on dispose.
                transaction.Commit();
            }
        }

        public void Delete(User user)
        {
            _unitOfWorkFactory.Execute("DELETE FROM users WHERE user_id = @p0", user.UserId);
        }

        /// <summary>
        /// A valid password also records the login.
        /// </summary>
        public bool Validate(string userName, string password)
        {
            // A null password is refused, but an empty one is hashed and checked.
            if (string.IsNullOrEmpty(userName) || password == null) return false;

            var stored = _unitOfWorkFactory.Read(
                "SELECT password_hash, password_salt FROM users WHERE lowered_user_name = @p0",
                r => new { Hash = r.GetString(0), Salt = r.GetString(1) },
                userName.ToLowerInvariant()).FirstOrDefault();
            // An unknown user and a wrong password both give false.
            if (stored == null || stored.Hash != Hash(password, stored.Salt))
            {
                return false;
            }

            // Stores the login in last_activity_date, the value that GetLastLoginDate reads.
            _unitOfWorkFactory.Execute("UPDATE users SET last_activity_date = @p1 WHERE lowered_user_name = @p0", userName.ToLowerInvariant(), DateTime.Now);
            return true;
        }

        public void ChangePassword(string userName, string password)
        {
            // Each change draws a new salt, so the same password gets a different hash. An unknown
            // user name updates no row and raises no error.
            var salt = RandomText(16);
            _unitOfWorkFactory.Execute(
                "UPDATE users SET password_hash = @p1, password_salt = @p2 WHERE lowered_user_name = @p0",
                userName.ToLowerInvariant(), Hash(password, salt), salt);
        }

        /// <summary>
        /// Gives the user a new random password and returns it.
        /// </summary>
        public string ResetPassword(string userName)
        {
            // 12 random bytes give a 16-character base64 password without padding.
            var password = RandomText(12);
            ChangePassword(userName, password);
            return password;
        }

        public void ChangeEmail(string userName, string email)
        {
            // Goes through Save, so the lowered e-mail is recomputed and a taken e-mail raises
            // EmailAlreadyInUseException. Save also rewrites the links from the loaded roles and
            // groups.
            var user = Get(userName);
            user.Membership.Email = email;
            Save(user);
        }

        public DateTime GetLastLoginDate(string userName)
        {
            // For an unknown user, FirstOrDefault gives default(DateTime), which is
            // DateTime.MinValue.
            return _unitOfWorkFactory.Read("SELECT last_activity_date FROM users WHERE lowered_user_name = @p0", r => r.GetDateTime(0), userName.ToLowerInvariant()).FirstOrDefault();
        }

        private static string Hash(string password, string salt)
        {
            // This Rfc2898DeriveBytes constructor derives with HMAC-SHA1. The salt is decoded from
            // base64, and the 32-byte key is returned as 44 base64 characters.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(salt), HashIterations))
            {
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        private static string RandomText(int count)
        {
            var bytes = new byte[count];
            // Fills the bytes from a cryptographic random number generator.
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
