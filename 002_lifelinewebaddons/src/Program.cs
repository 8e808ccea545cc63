using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;

namespace lifelineweb_addons
{
    public static class Program
    {
        public static FileInfo LogFile { get; } = new FileInfo(@"C:\lifelineweb\addons\lifelineweb-addons.log");

        public static MainWindow MainWindow { get; set; }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            MainWindow = new MainWindow(args, ReadSettings());
            Application.Run(MainWindow);
        }

        /// <summary>
        /// The file that InstallHelper writes; a missing file gives empty settings.
        /// </summary>
        public static AppSettings ReadSettings()
        {
            var settingsFile = new FileInfo(@"C:\lifelineweb\addons\appsettings.json");
            if (!settingsFile.Exists)
                return new AppSettings();

            return JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(settingsFile.FullName));
        }

        public static void HandlePrintCommand(string[] args, string fileName)
        {
            throw new NotImplementedException();
        }

        public static void HandleWordCommand(string[] args)
        {
            throw new NotImplementedException();
        }

        public static void HandleScanCommand(string[] args)
        {
            throw new NotImplementedException();
        }

        public static void HandleWorklistCommand(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
