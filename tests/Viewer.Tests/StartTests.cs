/*
 * Runs the built player in a separate mono process with its own data folder. From its output it
 * checks that the licence is refused, that the player quits and ends with exit code 0, that the
 * web licence is never closed, and that no exception is logged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Viewer.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The player's path comes from the test assembly's "PlayerExe" metadata; First throws if
        /// it is missing.
        /// </summary>
        static readonly string Exe = typeof(StartTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "PlayerExe").Value;

        // The README's start (mono Player.exe, here with a data folder of its own): the licence is refused and the viewer quits.
        [Fact]
        public async Task StartEndsAtTheRefusedLicence()
        {
            // A new folder per run, set as XDG_DATA_HOME and deleted afterwards, so data from
            // other runs cannot change the start.
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "viewer_start_" + Guid.NewGuid().ToString("N"))).FullName;
            var info = new ProcessStartInfo("mono", "\"" + Path.GetFullPath(Exe) + "\"")
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(Exe)),
            };
            info.EnvironmentVariables["XDG_DATA_HOME"] = data;
            try
            {
                using (var p = Process.Start(info))
                {
                    // Both streams are read asynchronously before waiting, so a full pipe cannot
                    // block the player while the test waits for it to exit.
                    var outputRead = p.StandardOutput.ReadToEndAsync();
                    var errorRead = p.StandardError.ReadToEndAsync();
                    // After 60 s the player is killed and the test fails.
                    if (!p.WaitForExit(60000)) { p.Kill(); Assert.Fail("the player did not end"); }
                    var output = await outputRead;
                    var error = await errorRead;
                    // The combined output is the failure message, so a bad exit shows what the
                    // player printed.
                    Assert.True(p.ExitCode == 0, output + error);
                    Assert.Contains("Player: quit requested; cover up, tool mode Invisible, 0 exception(s) logged", output);
                    Assert.Contains("Player: ended", output);
                    Assert.Contains("CustomerMan: SV_InitWebLicense -> 0 (refused)", error);
                    Assert.DoesNotContain("SV_TermWebLicense", error);
                    Assert.DoesNotContain("Exception", output + error);
                }
            }
            finally { Directory.Delete(data, true); }
        }
    }
}
