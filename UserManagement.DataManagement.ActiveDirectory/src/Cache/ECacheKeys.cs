/*
 * Keys naming the three directory lists: users, roles and groups.
 */
namespace UserManagement.DataManagement.ActiveDirectory.Cache
{
    enum ECacheKeys
    {
        ADUsers,
        ADRoles,
        ADGroups
    }
}
