using System.Configuration;
using Npgsql;
using UserManagement.Data;

namespace Authentication.Tests
{
    /// <summary>
    /// The test database of App.config, emptied once for the test run; the first
    /// UnitOfWorkFactory creates its tables again.
    /// </summary>
    public static class TestDatabase
    {
        private static bool _reset;

        /// <summary>
        /// A name that no other test uses.
        /// </summary>
        public static string NewName(string prefix)
        {
            return prefix + System.Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        public static UnitOfWorkFactory Factory()
        {
            Reset();
            return new UnitOfWorkFactory();
        }

        private static void Reset()
        {
            lock (typeof(TestDatabase))
            {
                if (_reset)
                {
                    return;
                }
                using (var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Authentication"].ConnectionString))
                using (var command = new NpgsqlCommand("DROP SCHEMA public CASCADE; CREATE SCHEMA public;", connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                _reset = true;
            }
        }
    }
}
