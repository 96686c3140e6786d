/*
 * Builds the whole object graph from the database over one connection. It first reads users, roles
 * and groups into dictionaries keyed by id. It then uses those dictionaries to turn the link
 * tables, rights and right details into object references. The order matters, because each step
 * looks up objects read before it. Each call creates new objects, so changes to one loaded graph
 * are not seen in another.
 */
using System.Collections.Generic;
using System.Linq;
using Authentication.Data.DomainObjects;

namespace UserManagement.Data
{
    /// <summary>
    /// Reads the users, roles and groups with their rights, and links them to each other.
    /// </summary>
    public class EntityLoader
    {
        public List<User> Users { get; private set; }
        public List<Role> Roles { get; private set; }
        public List<Group> Groups { get; private set; }

        public static EntityLoader Load(UnitOfWorkFactory factory)
        {
            using (var connection = factory.Open())
            {
                // The e-mail columns may be NULL, hence Text. Password hash and salt are not read,
                // so loaded users carry no password data.
                var users = connection.Read(
                    "SELECT user_id, user_name, lowered_user_name, email, lowered_email, last_activity_date FROM users ORDER BY user_name",
                    r => new User
                    {
                        UserId = r.GetGuid(0),
                        UserName = r.GetString(1),
                        LoweredUserName = r.GetString(2),
                        Membership = new Membership { Email = r.Text(3), LoweredEmail = r.Text(4) },
                        LastActivityDate = r.GetDateTime(5)
                    }).ToDictionary(u => u.UserId);
                var roles = connection.Read("SELECT role_id, role_name FROM roles ORDER BY role_name", r => new Role { Id = r.GetInt32(0), RoleName = r.GetString(1) }).ToDictionary(x => x.Id);
                var groups = connection.Read("SELECT group_id, group_name FROM groups ORDER BY group_name", r => new Group { Id = r.GetInt32(0), GroupName = r.GetString(1) }).ToDictionary(x => x.Id);

                // A link to an id not read above throws KeyNotFoundException from the dictionary
                // lookup.
                foreach (var link in connection.Read("SELECT user_id, role_id FROM user_roles", r => new { User = users[r.GetGuid(0)], Role = roles[r.GetInt32(1)] }))
                {
                    link.User.Roles.Add(link.Role);
                    link.Role.Users.Add(link.User);
                }
                foreach (var link in connection.Read("SELECT user_id, group_id FROM user_groups", r => new { User = users[r.GetGuid(0)], Group = groups[r.GetInt32(1)] }))
                {
                    link.User.Groups.Add(link.Group);
                    link.Group.Users.Add(link.User);
                    // PreviousUsers receives the same members as Users, but as a separate set.
                    link.Group.PreviousUsers.Add(link.User);
                }

                // A NULL role_id is read as a right owned by the group in group_id.
                var rights = connection.Read(
                    "SELECT right_id, role_id, group_id, object_type, object_id FROM rights ORDER BY right_id",
                    r => new Right
                    {
                        RightId = r.GetInt32(0),
                        Owner = r.IsDBNull(1) ? (IRightsAssignable)groups[r.GetInt32(2)] : roles[r.GetInt32(1)],
                        ObjectType = r.GetString(3),
                        ObjectId = r.Text(4)
                    }).ToDictionary(x => x.RightId);
                foreach (var right in rights.Values)
                {
                    // Fills the Rights collection of each role and group from the owner resolved
                    // above.
                    right.Owner.Rights.Add(right);
                }
                foreach (var detail in connection.Read(
                    "SELECT right_id, operation, object_scope, operation_string FROM right_details",
                    r => new { Right = rights[r.GetInt32(0)], Detail = new RightDetail { Operation = r.GetString(1), ObjectScope = r.Text(2), OperationString = r.Text(3) } }))
                {
                    // Each detail is attached to the right whose id it carries.
                    detail.Right.Details.Add(detail.Detail);
                }

                return new EntityLoader { Users = users.Values.ToList(), Roles = roles.Values.ToList(), Groups = groups.Values.ToList() };
            }
        }
    }
}
