using DevExpress.Pdf;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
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

            // A file whose whole content is the JSON literal null deserializes to null here, not
            // to empty settings.
            return JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(settingsFile.FullName));
        }

        public static void HandlePrintCommand(string[] args, string fileName)
        {
            var path = GetLinkPath(args);
            // CreateDirectory returns the existing folder when it is already there, so repeated
            // prints reuse it, and WriteAllBytes overwrites an earlier file of the same name.
            var folder = Directory.CreateDirectory(MainWindow.AppSettings.GetImpressionDocumentPath());
            var document = Path.Combine(folder.FullName, fileName);

            MainWindow.WriteLine($"Téléchargement du document {fileName}");
            File.WriteAllBytes(document, Download(path));

            var printerSettings = new PrinterSettings();
            var printer = MainWindow.AppSettings.Printer;
            // With no Printer section, or the flag false, the printer stays the default one that a
            // new PrinterSettings starts with.
            if (printer?.ShowPrinterSelectionWindow ?? false)
            {
                string selectedPrinter = null;
                // Invoke runs the dialog on the window's UI thread and blocks until it closes, so
                // selectedPrinter is final when it is tested below.
                MainWindow.Invoke(new Action(() =>
                {
                    var printers = PrinterSettings.InstalledPrinters.Cast<string>().ToList();
                    // The default printer's name is passed in as the item chosen first.
                    using (var selectionForm = new SelectionForm(printers, "Choisissez une imprimante", printerSettings.PrinterName))
                        if (selectionForm.ShowDialog() == DialogResult.OK)
                            selectedPrinter = selectionForm.SelectedItem;
                }));
                // Cancelling or closing the dialog leaves null, and the downloaded PDF stays in
                // the folder without being printed.
                if (selectedPrinter == null)
                {
                    MainWindow.WriteLine("Impression annulée : aucune imprimante choisie");
                    return;
                }
                printerSettings.PrinterName = selectedPrinter;
            }

            PaperSource paperSource = null;
            // A missing Printer section also gets here, but then TrayRules is null and no tray is
            // set. Otherwise the first rule in list order that matches and has a tray wins.
            // RuleMatch can set PaperSourceSuccess itself, so that property is only read after the
            // call.
            if (!(printer?.DefaultSettings ?? false))
                paperSource = printer?.TrayRules?.FirstOrDefault(rule => rule.RuleMatch(fileName, printerSettings.PaperSources) && rule.PaperSourceSuccess != null)?.PaperSourceSuccess;

            var processor = new PdfDocumentProcessor();
            // The stored LifelineWeb password also opens encrypted PDFs; with no credentials it is
            // null.
            var password = MainWindow.AppSettings.GetCredentials()?.Password;
            // Both handlers are attached before LoadDocument, because the password is asked for
            // while the document loads.
            processor.PasswordRequested += (sender, e) => DevExpressUtils.PdfDocumentProcessor_PasswordRequested(sender, e, password);
            if (paperSource != null)
                processor.QueryPageSettings += (sender, e) => DevExpressUtils.OnQueryPageSettings(sender, e, paperSource);
            processor.LoadDocument(document);

            MainWindow.WriteLine($"Impression sur {printerSettings.PrinterName}, bac : {paperSource?.SourceName ?? "par défaut"}");
            processor.Print(new PdfPrinterSettings(printerSettings));
            MainWindow.WriteLine("Impression terminée");
        }

        public static void HandleWordCommand(string[] args)
        {
            var path = GetLinkPath(args);
            var folder = Directory.CreateDirectory(MainWindow.AppSettings.GetWordDocumentPath());
            // The local name is the path's last segment, for example documents/1/courrier.docx
            // gives courrier.docx.
            var document = new FileInfo(Path.Combine(folder.FullName, path.Split('/').Last()));

            MainWindow.WriteLine($"Téléchargement du document {path}");
            File.WriteAllBytes(document.FullName, Download(path));

            MainWindow.WriteLine($"Ouverture de {document.Name} dans Word");
            // Process.Start can return null when no new process is started, and the null check
            // then skips the wait.
            Process.Start(MainWindow.AppSettings.GetWinWordPath(), $"\"{document.FullName}\"")?.WaitForExit();
            // A Word that was already running keeps the document open after the started process ends.
            while (Utils.IsFileLocked(document))
                Thread.Sleep(1000);

            MainWindow.WriteLine($"Envoi du document {document.Name} à LifelineWeb");
            // The edited file goes back by PUT to the same path it was downloaded from.
            Upload(path, document.FullName);
            MainWindow.WriteLine("Document enregistré");
        }

        /// <summary>
        /// In lifelineweb-addons://command/path, the path on LifelineWeb that follows the command's
        /// segment, a trailing slash dropped.
        /// </summary>
        private static string GetLinkPath(string[] args)
        {
            var link = args[0].Replace("lifelineweb-addons://", "").TrimEnd('/');
            // Everything after the first slash is kept, giving documents/1/courrier.docx. With no
            // slash, IndexOf gives -1 and the whole link is returned.
            return link.Substring(link.IndexOf('/') + 1);
        }

        public static byte[] Download(string path)
        {
            using (var client = CreateLifelineWebClient())
                return client.DownloadData(path);
        }

        public static void Upload(string path, string fileName)
        {
            using (var client = CreateLifelineWebClient())
                client.UploadData(path, "PUT", File.ReadAllBytes(fileName));
        }

        private static WebClient CreateLifelineWebClient()
        {
            // A missing URL fails here, before any download or upload.
            var url = MainWindow.AppSettings.GetLifelineWebUrl() ?? throw new Exception("L'adresse de LifelineWeb (LifelineWebUrl) n'est pas renseignée dans les paramètres.");
            var credentials = MainWindow.AppSettings.GetCredentials();
            return new WebClient
            {
                BaseAddress = url.TrimEnd('/') + "/",
                Credentials = new NetworkCredential(credentials?.Username, credentials?.Password)
            };
        }

        public static void HandleScanCommand(string[] args)
        {
            var path = GetLinkPath(args);
            var settings = MainWindow.AppSettings;
            var folder = Directory.CreateDirectory(settings.GetScanPath());

            switch (settings.GetScanType())
            {
                case "NAPS2":
                    // The name is stamped to the second, so two scans started within the same
                    // second get the same name.
                    var scan = Path.Combine(folder.FullName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".pdf");
                    MainWindow.WriteLine("Numérisation avec NAPS2");
                    // Batch scans add --split to the NAPS2 console arguments.
                    var naps = new ProcessStartInfo(settings.GetNapsConsolePath(), $"-o \"{scan}\"" + (settings.IsBatchScan() ? " --split" : ""))
                    {
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };
                    Process.Start(naps).WaitForExit();
                    break;
                case "ScanSnap":
                    MainWindow.WriteLine("Numérisation avec ScanSnap");
                    if (UtilsScanSnap.ThreadScan() == null)
                        throw new Exception("ScanSnap Manager est introuvable.");
                    // ScanSnap Manager saves into the scan folder; wait until it has written every file.
                    while (!folder.GetFiles().Any() || folder.GetFiles().Any(Utils.IsFileLocked))
                        Thread.Sleep(1000);
                    break;
                default:
                    // An unknown type throws before any scanner starts or any file is uploaded.
                    throw new Exception($"Type de numérisation inconnu : \"{settings.GetScanType()}\" (NAPS2 ou ScanSnap).");
            }

            // Every file in the folder is sent, including ones left from earlier runs, under the
            // link's path. Each file is deleted only after its upload succeeds, so a failing
            // upload leaves it and the later files in place.
            foreach (var file in folder.GetFiles())
            {
                MainWindow.WriteLine($"Envoi de {file.Name} à LifelineWeb");
                Upload($"{path}/{file.Name}", file.FullName);
                file.Delete();
            }
            MainWindow.WriteLine("Numérisation terminée");
        }

        public static void HandleWorklistCommand(string[] args)
        {
            var path = GetLinkPath(args);
            var settings = MainWindow.AppSettings;

            MainWindow.WriteLine($"Téléchargement de la fiche GDT {path}");
            var gdt = Download(path);
            var patient = GdtUtils.GetFieldValue(Encoding.UTF8.GetString(gdt), "3000") ?? throw new Exception("La fiche GDT ne contient pas de numéro de patient (champ 3000).");
            var folder = Directory.CreateDirectory(settings.GetWorklistPath());
            // The file is named after the patient, so 123 gives 123.gdt, replacing an earlier file
            // for that patient.
            File.WriteAllBytes(Path.Combine(folder.FullName, patient + ".gdt"), gdt);
            MainWindow.WriteLine($"Patient {patient} ajouté à la liste de travail");

            // When both paths are set, Eolys is started rather than CardioSoft.
            var examProgram = settings.GetEolysPath() ?? settings.GetCardioSoftPath() ?? throw new Exception("Aucun programme d'examen (Eolys ou CardioSoft) n'est installé.");
            // The exam program is started without waiting for it to finish.
            Process.Start(examProgram);
            MainWindow.WriteLine($"Démarrage de {examProgram}");
        }
    }
}
