using System;
using System.IO;
using Xunit;

namespace lifelineweb_addons.Tests
{
    public class ScanTests
    {
        private static LifelineWebServer.Server StartScan(string scanType)
        {
            Scratch.Start();
            Scratch.Install(Scratch.StartServer(out var server), "secret");
            Scratch.StartProgram();
            // These changes come after StartProgram, because StartProgram reloads the settings
            // from the file and would undo them.
            Program.MainWindow.AppSettings.Scan.Type = scanType;
            Program.MainWindow.AppSettings.Scan.NapsConsolePath = Path.Combine(Scratch.Stubs, "NAPS2.Console.exe");
            return server;
        }

        [Fact]
        public void ScanCommandSendsTheScanAndEmptiesTheScanFolder()
        {
            var server = StartScan("NAPS2");
            try
            {
                Program.HandleScanCommand(new[] { "lifelineweb-addons://scan/patients/42/scans" });

                // Exactly one PDF arrives under the link's path.
                var scan = Assert.Single(Directory.GetFiles("lifelineweb/patients/42/scans"));
                Assert.StartsWith("%PDF", File.ReadAllText(scan));
                // The scan folder is empty because each file is deleted after its upload.
                Assert.Empty(Directory.GetFiles(@"C:\lifelineweb\addons\scan"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void UnknownScanTypeFails()
        {
            var server = StartScan("Fax");
            try
            {
                // The exception comes from the switch's default case, before anything is scanned
                // or uploaded.
                var error = Assert.Throws<Exception>(() => Program.HandleScanCommand(new[] { "lifelineweb-addons://scan/patients/42/scans" }));

                Assert.Contains("Type de numérisation inconnu", error.Message);
            }
            finally { server.Stop(); }
        }
    }
}
