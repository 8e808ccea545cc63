using System;
using System.IO;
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

        public static string Start()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lifelineweb-tests", Guid.NewGuid().ToString("N")));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json"), Path.Combine(directory.FullName, @"C:\lifelineweb\addons\appsettings.json"));
            Directory.SetCurrentDirectory(directory.FullName);
            return directory.FullName;
        }

        public static void Install(string url, string password, string winWordPath = "")
        {
            InstallHost.Program.Main(new[] { "/WINWORDPATH=" + winWordPath, "/LIFELINEWEBURL=" + url, "/SCANTYPE=NAPS2", "/LIFELINEUSERNAME=ann", "/LIFELINEPASSWORD=" + password });
        }

        private static string FindStubs(string directory)
        {
            var stubs = Path.Combine(directory, "stubs");
            return Directory.Exists(stubs) ? stubs : FindStubs(Path.GetDirectoryName(directory.TrimEnd('/', '\\')));
        }
    }
}
