using System.IO;
using Xunit;

namespace lifelineweb_addons.Tests
{
    public class WorklistTests
    {
        [Fact]
        public void WorklistCommandWritesThePatientsGdtAndStartsTheExamProgram()
        {
            Scratch.Start();
            Directory.CreateDirectory("lifelineweb/patients/42");
            File.WriteAllText("lifelineweb/patients/42/gdt", "01380006301\r\n0123000123\r\n");
            var url = Scratch.StartServer(out var server);
            try
            {
                Scratch.Install(url, "secret");
                Scratch.StartProgram();
                // This is set after StartProgram, because StartProgram reloads the settings from
                // the file.
                Program.MainWindow.AppSettings.EolysPath = Path.Combine(Scratch.Stubs, "exam-program");

                Program.HandleWorklistCommand(new[] { "lifelineweb-addons://worklist/patients/42/gdt" });

                // Patient number 123 from field 3000 names the file.
                Assert.Equal("01380006301\r\n0123000123\r\n", File.ReadAllText(@"C:\lifelineweb\addons\worklist/123.gdt"));
                // The handler does not wait for the exam program, so this polls up to 20 times at
                // 250 ms, about 5 seconds.
                for (var i = 0; i < 20 && !File.Exists("exam-program.log"); i++)
                    System.Threading.Thread.Sleep(250);
                Assert.True(File.Exists("exam-program.log"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void GdtFieldValueRules()
        {
            Assert.Equal("123", GdtUtils.GetFieldValue("01380006301\r\n0123000123\r\n", "3000"));
            Assert.Equal("123", GdtUtils.GetFieldValue("01380006301\n0123000123", "3000"));
            // CRLF, LF and lone CR all end a line.
            Assert.Equal("123", GdtUtils.GetFieldValue("01380006301\r0123000123\r", "3000"));
            // The first 3000 line wins, so 456 is ignored.
            Assert.Equal("123", GdtUtils.GetFieldValue("0123000123\n0123000456", "3000"));
            // A line holding only the field number gives an empty value.
            Assert.Equal("", GdtUtils.GetFieldValue("0073000\n0123000123", "3000"));
            // A line too short to hold the field number is skipped.
            Assert.Equal("123", GdtUtils.GetFieldValue("012300\n0123000123", "3000"));
            // No 3000 line gives null, which the handler turns into an exception.
            Assert.Null(GdtUtils.GetFieldValue("01380006301\n0163101Dupont", "3000"));
        }
    }
}
