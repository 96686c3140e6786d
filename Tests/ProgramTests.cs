using System;
using System.Diagnostics;
using Authentication.Common;
using Xunit;

namespace Authentication.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Runs Authentication.exe as the README does, on its shipped configuration (port 8731,
        /// database "authentication").
        /// </summary>
        [Fact]
        public void ProgramStartsInConsoleModeAndReportsItsVersion()
        {
            var start = new ProcessStartInfo("mono", "Authentication.exe /console")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var program = Process.Start(start))
            {
                try
                {
                    string line;
                    while ((line = program.StandardOutput.ReadLine()) != null && !line.EndsWith("[INFO] Started."))
                    {
                    }
                    Assert.NotNull(line);

                    var version = ServiceFixture.Call<IAuthenticationService, string>("http://localhost:8731/Authentication", null, s => s.GetVersion());
                    Assert.Equal(typeof(Server).Assembly.GetName().Version.ToString(), version);
                }
                finally
                {
                    program.StandardInput.WriteLine();
                    if (!program.WaitForExit(20000))
                    {
                        program.Kill();
                    }
                }
                Assert.Contains("[INFO] Stopped.", program.StandardOutput.ReadToEnd());
            }
        }
    }
}
