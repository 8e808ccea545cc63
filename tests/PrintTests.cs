using System;
using System.Drawing.Printing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace lifelineweb_addons.Tests
{
    public class PrintTests
    {
        // The stand-in printer's queue file (stubs/printer/setup).
        private const string QueueFile = "/tmp/tray-printer.ps";

        private static int Print(string pdf)
        {
            Scratch.Start();
            Directory.CreateDirectory("lifelineweb/documents/2");
            // The server serves its "lifelineweb" folder, so this file is downloaded from
            // documents/2/pdf.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", pdf), "lifelineweb/documents/2/pdf");
            var url = Scratch.StartServer(out var server);
            try
            {
                Scratch.Install(url, "secret");
                Scratch.StartProgram();
                // The queue is emptied first, so a %%Pages line from an earlier job is not read.
                File.WriteAllText(QueueFile, "");

                // The command segment here holds escaped text; only documents/2/pdf after its
                // first slash is used as the path.
                Program.HandlePrintCommand(new[] { "lifelineweb-addons://print%C2%A4Ordonnance%20Dupont.pdf/documents/2/pdf" }, "Ordonnance Dupont.pdf");

                Assert.True(File.Exists(@"C:\lifelineweb\addons\impression/Ordonnance Dupont.pdf"));
                // The loop polls up to 60 times with 500 ms between tries, about 30 seconds,
                // because the printer writes the job after Print returns.
                for (var i = 0; i < 60; i++, Thread.Sleep(500))
                {
                    var pages = Regex.Match(File.ReadAllText(QueueFile), @"%%Pages: (\d+)");
                    if (pages.Success)
                        return int.Parse(pages.Groups[1].Value);
                }
                throw new TimeoutException("The stand-in printer wrote no job to " + QueueFile);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void PrintCommandPrintsEveryPage()
        {
            Assert.Equal(2, Print("two-pages.pdf"));
        }

        [Fact]
        public void ProtectedPdfOpensWithTheStoredPassword()
        {
            // The protected PDF opens only because the stored password, secret, is handed to
            // PasswordRequested.
            Assert.Equal(1, Print("protected.pdf"));
        }

        [Fact]
        public void TrayRulesMatch()
        {
            var tray1 = new PaperSource { SourceName = "Tray 1" };
            var tray2 = new PaperSource { SourceName = "Tray 2" };
            // The leading space and capitals still match "tray 2 ", since case and surrounding
            // spaces are ignored.
            var lastTray2 = new PaperSource { SourceName = " TRAY 2" };
            var sources = new PrinterSettings.PaperSourceCollection(new[] { tray1, tray2, lastTray2 });

            var contains = new TrayRule { TestFileName = "Contains", TestFileNameValue = "Dupont", SuccessTrayName = "tray 2 " };
            Assert.True(contains.RuleMatch("Ordonnance Dupont.pdf", sources));
            // The file-name test itself is case-sensitive, so lowercase dupont does not match.
            Assert.False(contains.RuleMatch("Ordonnance dupont.pdf", sources));
            // The last tray whose name matches, case and spaces aside, wins.
            Assert.Same(lastTray2, contains.PaperSourceSuccess);

            var startsWith = new TrayRule { TestFileName = "StartsWith", TestFileNameValue = "Ordonnance", SuccessTrayName = "Tray 1" };
            Assert.True(startsWith.RuleMatch("Ordonnance Dupont.pdf", sources));
            Assert.False(startsWith.RuleMatch("ordonnance Dupont.pdf", sources));
            // StartsWith needs the value at the very start of the name.
            Assert.False(startsWith.RuleMatch("Courrier Ordonnance.pdf", sources));

            // This Other rule with * matches Courrier.pdf.
            var any = new TrayRule { TestFileName = "Other", TestFileNameValue = "*", SuccessTrayName = "Tray 9", PaperSourceSuccess = tray1 };
            Assert.True(any.RuleMatch("Courrier.pdf", sources));
            // No tray of that name keeps the earlier one.
            Assert.Same(tray1, any.PaperSourceSuccess);
        }
    }
}
