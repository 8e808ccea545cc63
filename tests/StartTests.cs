using System.IO;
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
        public void WindowStateHidesUnlessShowIsTrue()
        {
            Assert.Equal(0, new AppSettings().GetWindowState());
            Assert.Equal(0, new AppSettings { Window = new Window { Show = false, Minimize = true } }.GetWindowState());
            Assert.Equal(1, new AppSettings { Window = new Window { Show = true } }.GetWindowState());
            Assert.Equal(6, new AppSettings { Window = new Window { Show = true, Minimize = true } }.GetWindowState());
        }
    }
}
