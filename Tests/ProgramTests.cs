/*
 * Starts the built program as its own mono process in console mode and talks to it over HTTP. The
 * first test runs it in the test output folder and checks that the version it reports equals the
 * version of the Server assembly. The second test copies that folder to a temporary directory and
 * switches the mode in the config to ActiveDirectory. There it creates the recovery user, logs in
 * with the password the program wrote, and reads the roles. RunProgram handles the process from
 * start to end: it waits for the startup line, runs the checks, sends a blank line and expects the
 * stop line.
 */
using System;
using System.Diagnostics;
using System.IO;
using Authentication.Common;
using UserManagement.Common;
using Xunit;

namespace Authentication.Tests
{
    /// <summary>
    /// Runs Authentication.exe as the README does, on its shipped configuration (port 8731,
    /// database "authentication").
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// The fixture listens on 8739, so this port is not the fixture's.
        /// </summary>
        private const string Address = "http://localhost:8731/";

        [Fact]
        public void ProgramStartsInConsoleModeAndReportsItsVersion()
        {
            RunProgram(AppDomain.CurrentDomain.BaseDirectory, () =>
            {
                var version = ServiceFixture.Call<IAuthenticationService, string>(Address + "Authentication", null, s => s.GetVersion());
                Assert.Equal(typeof(Server).Assembly.GetName().Version.ToString(), version);
            });
        }

        [Fact]
        public void ProgramStartsInActiveDirectoryModeAndTheRecoveryUserLogsIn()
        {
            // A new GUID-named folder for each run, so the config edit never touches the build
            // output.
            var directory = Path.Combine(Path.GetTempPath(), "authentication-ad-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
            }
            var config = Path.Combine(directory, "Authentication.exe.config");
            // A plain text replace. If the config has no value="Normal", the program starts in its
            // shipped mode and the mode assertion below fails.
            File.WriteAllText(config, File.ReadAllText(config).Replace("value=\"Normal\"", "value=\"ActiveDirectory\""));

            try
            {
                RunProgram(directory, () =>
                {
                    Assert.Equal(EAuthenticationMode.ActiveDirectory, ServiceFixture.Call<IAuthenticationService, EAuthenticationMode>(Address + "Authentication", null, s => s.GetAuthenticationMode()));
                    // Called without a token. The program writes the recovery file under the
                    // working directory, and RecoveryPassword reads it from there on the next
                    // line.
                    ServiceFixture.Call<IUserManagementService, object>(Address + "UserManagement", null, s => { s.CreateRecoveryUser(new[] { "TORBETOR Administrator" }); return null; });
                    var token = ServiceFixture.Call<IAuthenticationService, string>(Address + "Authentication", null, s => s.Authenticate("RecoveryUser", ServiceFixture.RecoveryPassword(directory)));
                    Assert.Contains("TORBETOR Administrator", ServiceFixture.Call<IUserManagementService, string[]>(Address + "UserManagement", token, s => s.GetAllRoles()));
                });
            }
            finally
            {
                // The recursive delete also removes the RecoveryUser folder that the program wrote
                // into the copy.
                Directory.Delete(directory, true);
            }
        }

        private static void RunProgram(string directory, Action whileRunning)
        {
            // Needs mono on the PATH. Standard input is redirected so the test can send the line
            // that stops the program, and standard output so it can watch the log.
            var start = new ProcessStartInfo("mono", "Authentication.exe /console")
            {
                WorkingDirectory = directory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var program = Process.Start(start))
            {
                try
                {
                    string line;
                    // Reads until a line ends with the startup message or the stream ends. A null
                    // line means the process quit before starting, and the assertion below fails.
                    while ((line = program.StandardOutput.ReadLine()) != null && !line.EndsWith("[INFO] Started."))
                    {
                    }
                    Assert.NotNull(line);
                    whileRunning();
                }
                finally
                {
                    // The blank line is how the test asks the console program to stop. If it has
                    // not exited after 20 seconds it is killed, so a hung program cannot block the
                    // run.
                    program.StandardInput.WriteLine();
                    if (!program.WaitForExit(20000))
                    {
                        program.Kill();
                    }
                }
                // ReadToEnd collects the output left after exit, which must contain the stop
                // message.
                Assert.Contains("[INFO] Stopped.", program.StandardOutput.ReadToEnd());
            }
        }
    }
}
