/*
 * Runs the program once as Android and once with no platform, and checks the text output of its
 * commands. On the phone the unlock button is shown and its purchase fails; on the desktop it is
 * inactive.
 */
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
    }
}
