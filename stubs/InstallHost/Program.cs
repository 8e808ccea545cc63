// Stand-in for the host of InstallHelper's custom action (Windows Installer, which Mono's installutil
// can't replace: it drops /NAME=value parameters). Example use:
//   mono InstallHost.exe /WINWORDPATH=… /LIFELINEWEBURL=… /SCANTYPE=… /LIFELINEUSERNAME=… /LIFELINEPASSWORD=…
//   mono InstallHost.exe /u
using System;
using System.Collections;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

namespace InstallHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Mono's InstallContext(logFile, args) keeps the "/" in each name and lowers each value,
            // so the parameters are set here the way Windows Installer hands them on.
            var installer = new InstallHelper.InstallHelper { Context = new InstallContext() };
            foreach (var arg in args.Where(arg => arg.StartsWith("/") && arg.Contains("=")))
                installer.Context.Parameters[arg.Substring(1, arg.IndexOf('=') - 1)] = arg.Substring(arg.IndexOf('=') + 1);
            var savedState = new Hashtable();
            if (args.Contains("/u"))
            {
                installer.Uninstall(savedState);
                RaiseOnMono(installer, "OnAfterUninstall", savedState);
                return;
            }
            try
            {
                installer.Install(savedState);
                RaiseOnMono(installer, "OnAfterInstall", savedState);
            }
            catch (Exception)
            {
                installer.Rollback(savedState);
                throw;
            }
            installer.Commit(savedState);
        }

        /// <summary>
        /// Mono's Installer.Install and Uninstall are empty; .NET Framework's raise this step themselves.
        /// </summary>
        private static void RaiseOnMono(Installer installer, string step, IDictionary savedState)
        {
            if (Type.GetType("Mono.Runtime") != null)
                typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { savedState });
        }
    }
}
