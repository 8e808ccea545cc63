/*
 * Holds the add-on's configuration as nullable flags, path strings and the nested Window, Scan and
 * Printer groups, and exposes getter methods that turn missing values into usable results. Folder
 * and program getters return the configured value or a fixed default location, while the external
 * program lookups probe the disk and may return null. GetCredentials reads a machine-protected
 * store file and splits it into a Credential. The getters tolerate a null Window or Scan group,
 * treating it like a group whose fields are unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using lifelineweb_addons_shared;

namespace lifelineweb_addons
{
    public class AppSettings
    {
        public bool? Debug { get; set; }
        public string EolysPath { get; set; }
        public string CardioSoftPath { get; set; }
        public string ImpressionDocumentPath { get; set; }
        public string LifelineWebUrl { get; set; }
        public string WinWordPath { get; set; }
        public string WordDocumentPath { get; set; }
        public string WorklistPath { get; set; }
        public Window Window { get; set; }
        public Scan Scan { get; set; }
        public Printer Printer { get; set; }

        /// <summary>
        /// Unwraps the store in two layers: SecureStoreUtils.Unprotect (Base64 plus machine-scope
        /// DPAPI), then a second Base64 decode into "username:password". Returns null when the file
        /// is absent or has no colon; decode or decryption failures are thrown, not caught.
        /// </summary>
        public Credential GetCredentials()
        {
            var credentialsPath = @"C:\lifelineweb\addons\secure.store";

            if (File.Exists(credentialsPath))
            {
                var secureStore = File.ReadAllText(credentialsPath);
                var unprotected = SecureStoreUtils.Unprotect(secureStore);
                var data = unprotected.Base64Decode();
                // Only the first colon splits, so the username cannot contain one but the password
                // can: "op:pa:ss" gives username "op" and password "pa:ss".
                var separatorIndex = data.IndexOf(':');
                if (separatorIndex < 0)
                {
                    return null;
                }
                var username = data.Substring(0, separatorIndex);
                var password = data.Substring(separatorIndex + 1);

                return new Credential()
                {
                    Username = username,
                    Password = password
                };
            }
            return null;
        }

        /// <summary>
        /// These configured-path getters fall back to a fixed default when the setting is null or
        /// empty, and return that default without checking it exists.
        /// </summary>
        public string GetWinWordPath()
        {
            if (!string.IsNullOrEmpty(WinWordPath))
                return WinWordPath;

            return @"C:\Program Files\Microsoft Office\root\Office16\WINWORD.exe";
        }

        public string GetWordDocumentPath()
        {
            if (!string.IsNullOrEmpty(WordDocumentPath))
                return WordDocumentPath;

            return @"C:\lifelineweb\addons\word";
        }

        public string GetImpressionDocumentPath()
        {
            if (!string.IsNullOrEmpty(ImpressionDocumentPath))
                return ImpressionDocumentPath;

            return @"C:\lifelineweb\addons\impression";
        }

        public string GetWorklistPath()
        {
            if (!string.IsNullOrEmpty(WorklistPath))
                return WorklistPath;

            return @"C:\lifelineweb\addons\worklist";
        }

        public string GetEolysPath()
        {
            // The fixed install location wins whenever that file exists; EolysPath is consulted
            // only when it is missing, and accepted only if its own file exists.
            var defaultEolysPath = @"C:\Program Files (x86)\M4Medical\M-TracePC\mtrace-pc.exe";
            if (File.Exists(defaultEolysPath))
                return defaultEolysPath;

            if (!string.IsNullOrEmpty(EolysPath) && File.Exists(EolysPath))
                return EolysPath;

            return null;
        }

        public string GetCardioSoftPath()
        {
            // Candidates are probed in list order and then CardioSoftPath; null means none exists
            // on disk.
            var possiblePaths = new List<string>
            {
                @"C:\CARDIO\CARDIO.exe",
                @"C:\Program Files (x86)\GE Healthcare\CARDIO\Cardio.exe"
            };
            foreach (var possiblePath in possiblePaths)
            {
                if (File.Exists(possiblePath))
                    return possiblePath;
            }
            if (!string.IsNullOrEmpty(CardioSoftPath) && File.Exists(CardioSoftPath))
                return CardioSoftPath;
            
            return null;
        }

        public string GetLifelineWebUrl()
        {
            if (!string.IsNullOrEmpty(LifelineWebUrl))
                return LifelineWebUrl;

            return null;
        }

        /// <summary>
        /// Show must be true for the window to appear, and Minimize is checked only after that.
        /// Example: Show=true, Minimize=null returns 1; Show=null, Minimize=true returns 0.
        /// </summary>
        public int GetWindowState()
        {
            var show = Window?.Show;
            var minimize = Window?.Minimize;
            if (!(show ?? false))
            {
                return 0; // SW_HIDE
            }
            if (minimize ?? false)
            {
                return 6; // SW_MINIMIZE
            }
            return 1; // SW_SHOWNORMAL
        }

        public bool IsDebugMode()
        {
            return Debug ?? false;
        }

        public string GetScanType()
        {
            return Scan?.Type;
        }

        /// <summary>
        /// A configured path is returned as is; otherwise the (x86) install is used if present, and
        /// the other location is returned unchecked.
        /// </summary>
        public string GetNapsConsolePath()
        {
            var napsConsolePath = Scan?.NapsConsolePath;
            if (!string.IsNullOrEmpty(napsConsolePath))
                return napsConsolePath;

            if (File.Exists(@"C:\Program Files (x86)\NAPS2\NAPS2.Console.exe"))
                return @"C:\Program Files (x86)\NAPS2\NAPS2.Console.exe";

            return @"C:\Program Files\NAPS2\NAPS2.Console.exe";
        }

        public string GetScanPath()
        {
            return Scan?.Path;
        }

        public bool IsBatchScan()
        {
            return Scan?.BatchScan ?? false;
        }
    }

    public class Credential
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class Scan
    {
        /// <summary>
        /// Defaults of "" make GetScanType and GetScanPath return "" for a Scan group lacking these
        /// values, but null when Scan itself is absent.
        /// </summary>
        public string Type { get; set; } = "";
        public string Path { get; set; } = "";
        public bool? BatchScan { get; set; }
        public string NapsConsolePath { get; set; }
    }

    public class Printer
    {
        public bool? DefaultSettings { get; set; }
        public bool? ShowPrinterSelectionWindow { get; set; }
        public TrayRule[] TrayRules { get; set; }
    }

    public class Window
    {
        public bool? Show { get; set; }
        public bool? Minimize { get; set; }
    }
}
