using System.Diagnostics;
using Host;
using Xunit;

namespace Tests
{
    public class PhoneStartTests : World
    {
        [Fact]
        public void PhoneStart_ShowsTheUnlock_WhichTheStoreRefuses_TheDesktopStartShowsNone()
        {
            string phone = RunTheProgram("Android", "frames 120", "click UnlockFullGameButton", "frames 2", "show UnlockFullGameButton", "quit");
            Assert.Contains("Warning: Unity Purchase Failed. PurchasingUnavailable", phone);
            Assert.Contains("UnlockFullGameButton\n", phone);

            string desktop = RunTheProgram(null, "frames 120", "show UnlockFullGameButton", "quit");
            Assert.Contains("UnlockFullGameButton (inactive)\n", desktop);
        }

        /// <summary>The program as the user starts it, on this test's data, with the platform setting or without.</summary>
        private static string RunTheProgram(string platform, params string[] lines)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + typeof(Start).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment.Remove(Platform.Variable);
            if (platform != null)
            {
                start.Environment[Platform.Variable] = platform;
            }
            using (Process program = Process.Start(start))
            {
                foreach (string line in lines)
                {
                    program.StandardInput.WriteLine(line);
                }
                program.StandardInput.Close();
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return output;
            }
        }
    }
}
