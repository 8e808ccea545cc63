using System.IO;
using System.Net;
using Xunit;

namespace lifelineweb_addons.Tests
{
    public class WordTests
    {
        private static LifelineWebServer.Server StartWord(string password)
        {
            Scratch.Start();
            Directory.CreateDirectory(@"lifelineweb/documents/1");
            File.WriteAllText(@"lifelineweb/documents/1/courrier.docx", "Courrier\n");
            Scratch.Install(Scratch.StartServer(out var server), password, Path.Combine(Scratch.Stubs, "WINWORD.EXE"));
            Scratch.StartProgram();
            return server;
        }

        [Fact]
        public void WordCommandSendsTheEditedDocumentBack()
        {
            var server = StartWord("secret");
            try
            {
                // GetLinkPath drops the trailing slash, so the path is still
                // documents/1/courrier.docx.
                Program.HandleWordCommand(new[] { "lifelineweb-addons://word/documents/1/courrier.docx/" });

                // The server's copy now holds the appended line, which proves the edited file was
                // uploaded by PUT.
                Assert.Equal("Courrier\nModifié par le stand-in Word\n", File.ReadAllText(@"lifelineweb/documents/1/courrier.docx"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void WrongPasswordFailsWithTheServersUnauthorized()
        {
            // The server expects secret, so the download gets 401 and WebClient throws a
            // WebException carrying that response.
            var server = StartWord("wrong");
            try
            {
                var error = Assert.Throws<WebException>(() => Program.HandleWordCommand(new[] { "lifelineweb-addons://word/documents/1/courrier.docx" }));

                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)error.Response).StatusCode);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void FileIsLockedWhileAnotherHandleIsOpen()
        {
            Scratch.Start();
            var file = new FileInfo("document.docx");
            // The stream returned by Create keeps the file open, so it counts as locked until
            // disposed.
            using (file.Create())
                Assert.True(Utils.IsFileLocked(file));

            Assert.False(Utils.IsFileLocked(file));
        }
    }
}
