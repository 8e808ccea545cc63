/*
 * An installer class run by the setup tooling. After installation it rewrites an existing JSON
 * settings file using the installer's context parameters and writes a protected credentials file.
 * After uninstall it deletes the whole install root folder. Install, Commit and Rollback only call
 * the base class. Any failure after install is shown in a message box and rethrown as an
 * InstallException.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using lifelineweb_addons;
using System.Diagnostics;
using lifelineweb_addons_shared;

namespace InstallHelper
{
    /// <summary>
    /// RunInstaller(true) lets the setup tooling find this class and run it.
    /// </summary>
    [RunInstaller(true)]
    public class InstallHelper : Installer
    {
        public InstallHelper()
        {
            // Both handlers have empty bodies, so these subscriptions add no behaviour.
            this.Committed += new InstallEventHandler(InstallHelper_Committed);
            this.Committing += new InstallEventHandler(InstallHelper_Committing);
        }

        private void InstallHelper_Committing(object sender, InstallEventArgs e)
        {
        }

        private void InstallHelper_Committed(object sender, InstallEventArgs e)
        {
        }

        public override void Install(IDictionary savedState)
        {
            base.Install(savedState);
        }

        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
        }

        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            try
            {
                // If this file is absent, nothing is written and no error is raised.
                FileInfo fileInfo = new FileInfo(@"C:\lifelineweb\addons\appsettings.json");
                if (fileInfo.Exists)
                {
                    AppSettings appSettings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(fileInfo.FullName));

                    // The parameter path wins only if it is non-empty and the file exists.
                    // Otherwise the first candidate that exists is used. If no candidate exists,
                    // the value read from the JSON is kept.
                    if (!string.IsNullOrEmpty(Context.Parameters["WINWORDPATH"]) && File.Exists(Context.Parameters["WINWORDPATH"]))
                        appSettings.WinWordPath = Context.Parameters["WINWORDPATH"];
                    else
                    {
                        string[] possiblePaths =
                        {
                            @"C:\Program Files\Microsoft Office\root\Office16\WINWORD.EXE"
                        };
                        foreach (string possiblePath in possiblePaths)
                        {
                            if (File.Exists(possiblePath))
                            {
                                appSettings.WinWordPath = possiblePath;
                                break;
                            }
                        }
                    }
                    // Missing parameters come back as null. NullValueHandling.Ignore then drops
                    // those properties from the rewritten JSON. Scan must already be present in
                    // the file.
                    appSettings.LifelineWebUrl = Context.Parameters["LIFELINEWEBURL"];
                    appSettings.Scan.Type = Context.Parameters["SCANTYPE"];

                    File.WriteAllText(fileInfo.FullName, JsonConvert.SerializeObject(appSettings, Formatting.Indented, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));

                    try
                    {
                        // Both values are required. For example, "u" and "p" become "u:p", which
                        // is Base64-encoded and then passed to Protect before it is written.
                        if (!string.IsNullOrEmpty(Context.Parameters["LIFELINEUSERNAME"]) && !string.IsNullOrEmpty(Context.Parameters["LIFELINEPASSWORD"]))
                        {
                            string credentials = $"{Context.Parameters["LIFELINEUSERNAME"]}:{Context.Parameters["LIFELINEPASSWORD"]}".Base64Encode();
                            File.WriteAllText(@"C:\lifelineweb\addons\secure.store", SecureStoreUtils.Protect(credentials));
                        }
                        else
                            throw new Exception();
                    }
                    catch (Exception)
                    {
                        // Every failure in this block reaches the message box as this fixed text,
                        // not as its own message.
                        throw new Exception("Erreur lors de l'ajout des identifiants dans le gestionnaire d'identification.");
                    }
                }
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                if (!string.IsNullOrEmpty(ex.StackTrace))
                    message += "\n" + new StackTrace(ex, true).ToString();
                MessageBox.Show(message, "Erreur", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                // The stack trace is shown to the user, then the installer is told, so that it
                // rolls the installation back instead of committing it.
                throw new InstallException(ex.Message, ex);
            }
            // This line is reached only when no exception was thrown.
            base.OnAfterInstall(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            string directoryPath = @"C:\lifelineweb";
            if (Directory.Exists(directoryPath))
            {
                // The recursive delete also removes the settings file and the stored credentials.
                Directory.Delete(directoryPath, true);
            }
            base.OnAfterUninstall(savedState);
        }
    }
}
