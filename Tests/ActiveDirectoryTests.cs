/*
 * Checks the directory data manager against the database one on the same factory. Database users
 * that hold the FormOnlyAuthentication role are found through the directory manager and validated
 * by password, while other database users are not returned.
 */
using System.Linq;
using System.DirectoryServices.AccountManagement;
using UserManagement.DataManagement.DataManagers;
using UserManagement.Logic;
using Xunit;
using ActiveDirectoryDataManager = UserManagement.DataManagement.ActiveDirectory.DataManagers.DataManager;

namespace Authentication.Tests
{
    public class ActiveDirectoryTests
    {
        /// <summary>
        /// On the directory stand-in (Directory.xml), as ADCastleConfig.xml joins the parts.
        /// </summary>
        [Fact]
        public void DatabaseUsersWithTheFormOnlyRoleLogIn()
        {
            var factory = TestDatabase.Factory();
            var database = new LogicService(new DataManager(factory));
            var formUser = database.CreateUser(TestDatabase.NewName("form"), "secret");
            formUser.Roles.Add(database.GetRole("FormOnlyAuthentication"));
            formUser.Save();
            var plainUser = database.CreateUser(TestDatabase.NewName("plain"), "secret");
            plainUser.Save();

            // Built on the same factory as the database service, so the users saved above are seen
            // here too.
            var directory = new LogicService(new ActiveDirectoryDataManager(factory, new PrincipalContext(ContextType.Domain, "example.local")));

            Assert.True(directory.GetUser(formUser.UserName).ValidateUser("secret"));
            Assert.False(directory.GetUser(formUser.UserName).ValidateUser("wrong"));
            Assert.Null(directory.GetUser(plainUser.UserName));
            // The directory roles include the administrator role that LoginTests also grants.
            Assert.Contains("TORBETOR Administrator", directory.GetRoles().Select(r => r.RoleName));
        }
    }
}
