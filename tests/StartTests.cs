/*
 * Tests that the installer writes settings and credentials that ReadSettings reads back, and that
 * an install without a password fails and rolls back. Also checks which window state each Show and
 * Minimize combination gives.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace lifelineweb_addons.Tests
{
    public class StartTests
    {
        [Fact]
        public void InstallWritesSettingsAndCredentialsThatTheProgramReads()
        {
            Scratch.Start();
            var winWord = Path.Combine(Scratch.Stubs, "WINWORD.EXE");

            // The password holds a colon so the test can check how user and password are split.
            Scratch.Install("http://127.0.0.1:8085", "se:cret", winWord);

            var settings = Program.ReadSettings();
            Assert.Equal(winWord, settings.GetWinWordPath());
            Assert.Equal("http://127.0.0.1:8085", settings.GetLifelineWebUrl());
            Assert.Equal("NAPS2", settings.GetScanType());
            // Only the first colon splits user and password.
            var credentials = settings.GetCredentials();
            Assert.Equal("ann", credentials.Username);
            Assert.Equal("se:cret", credentials.Password);
        }

        [Fact]
        public void InstallWithoutPasswordFailsSoTheInstallerRollsBack()
        {
            // No /LIFELINEPASSWORD is passed, so the install is expected to throw.
            Scratch.Start();
            // Closes the error box that InstallHelper shows before it fails.
            using (new System.Threading.Timer(_ => Application.OpenForms.Cast<Form>().Where(form => form.Text == "Erreur").ToList().ForEach(form => form.BeginInvoke(new Action(form.Close))), null, 1000, 500))
                Assert.ThrowsAny<Exception>(() => InstallHost.Program.Main(new[] { "/LIFELINEWEBURL=http://127.0.0.1:8085", "/LIFELINEUSERNAME=ann" }));
        }

        [Fact]
        public void WindowStateHidesUnlessShowIsTrue()
        {
            // Show false gives 0 even with Minimize, Show true gives 1, and Show true with
            // Minimize gives 6.
            Assert.Equal(0, new AppSettings().GetWindowState());
            Assert.Equal(0, new AppSettings { Window = new Window { Show = false, Minimize = true } }.GetWindowState());
            Assert.Equal(1, new AppSettings { Window = new Window { Show = true } }.GetWindowState());
            Assert.Equal(6, new AppSettings { Window = new Window { Show = true, Minimize = true } }.GetWindowState());
        }
    }
}
