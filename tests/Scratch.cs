using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lifelineweb_addons.Tests
{
    /// <summary>
    /// The program's C:\ paths are names in the working directory here, so each test starts in a
    /// new one holding the settings file that ships with the program.
    /// </summary>
    public static class Scratch
    {
        public static string Stubs { get; } = FindStubs(AppDomain.CurrentDomain.BaseDirectory);

        public static void Start()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lifelineweb-tests", Guid.NewGuid().ToString("N")));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"), Path.Combine(directory.FullName, @"C:\lifelineweb\addons\appsettings.json"));
            Directory.SetCurrentDirectory(directory.FullName);
        }

        public static void Install(string url, string password, string winWordPath = "")
        {
            InstallHost.Program.Main(new[] { "/WINWORDPATH=" + winWordPath, "/LIFELINEWEBURL=" + url, "/SCANTYPE=NAPS2", "/LIFELINEUSERNAME=ann", "/LIFELINEPASSWORD=" + password });
        }

        /// <summary>
        /// Starts the LifelineWeb stand-in on a free port, serving the folder "lifelineweb" of the
        /// working directory, and returns its address.
        /// </summary>
        public static string StartServer(out LifelineWebServer.Server server)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new LifelineWebServer.Server(port, Path.GetFullPath("lifelineweb"), "ann", "secret");
            server.Start();
            return $"http://127.0.0.1:{port}";
        }

        /// <summary>
        /// Gives the handlers a MainWindow, as Program.Main does, with the settings as they are now.
        /// Its handle lives on a thread of its own that pumps messages, so WriteLine's Invoke works.
        /// </summary>
        public static void StartProgram()
        {
            if (Program.MainWindow == null)
            {
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    Program.MainWindow = new MainWindow(new string[0], new AppSettings());
                    Program.MainWindow.Handle.ToString();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            Program.MainWindow.AppSettings = Program.ReadSettings();
        }

        private static string FindStubs(string directory)
        {
            var stubs = Path.Combine(directory, "stubs");
            return Directory.Exists(stubs) ? stubs : FindStubs(Path.GetDirectoryName(directory.TrimEnd('/', '\\')));
        }
    }
}
