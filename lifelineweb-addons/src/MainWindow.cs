using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;
using System.Linq;

namespace lifelineweb_addons
{
    public class MainWindow : Form
    {
        private TextBox logTextBox;
        private NotifyIcon TrayIcon;
        /// <summary>
        /// Set on the first Shown event so later Shown events return early and the command never
        /// runs twice in one process.
        /// </summary>
        private bool started;
        
        public AppSettings AppSettings { get; set; }


        public MainWindow(String[] args, AppSettings AppSettings)
        {
            this.AppSettings = AppSettings;
            InitializeComponent();        

            // The lambdas capture args so the handlers receive the launch arguments that the event
            // signatures lack.
            this.Shown += (sender, e) => MainWindow_Shown(sender, e, args);
            this.Resize += (sender, e) => MainWindow_Resize(sender, e, args);

            // Masquer la fenêtre au démarrage
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
            Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

            // Initialiser l'icône de la barre des tâches
            TrayIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath),
                ContextMenu = new ContextMenu(new MenuItem[]
                {
                    new MenuItem("Show", (sender, e) => ShowWindow()),
                    new MenuItem("Exit", (sender, e) => Exit())
                }),
                Visible = true
            };
        }

        public void ShowWindow()
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.ShowInTaskbar = true;
        }

        public void MainWindow_Shown(object sender, EventArgs e, String[] args)
        {
            // Mono raises Shown again when the window is shown or restored; the command runs once.
            if (started) return;
            started = true;

            // A stored window state of 0 keeps the form hidden in the tray; any other value brings
            // it up in the taskbar.
            if (this.AppSettings.GetWindowState() == 0) this.Hide(); else ShowWindow();

            // The command runs off the UI thread, so any UI access from here or from the handlers
            // must go through Write's Invoke.
            Task.Run(() =>
            {
                if (this.AppSettings.IsDebugMode())
                {
                    var dialogResult = MessageBox.Show("Appuyez pour continuer l'exécution", "DEBUG", MessageBoxButtons.OK);
                    if (dialogResult != DialogResult.OK) return;
                }

                try
                {

                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    switch (args.ElementAtOrDefault(0)?.Replace("lifelineweb-addons://", "").Split('/').ElementAtOrDefault(0))
                    {
                        case string c when c.StartsWith("print"):
                            // Only the print command carries a parameter inside its own segment:
                            // the segment is unescaped and its "print¤" prefix removed, and the
                            // remainder is passed along.
                            Program.HandlePrintCommand(args, Uri.UnescapeDataString(c).Replace("print¤", ""));
                            break;
                        case "word":
                            Program.HandleWordCommand(args);
                            break;
                        case "scan":
                            Program.HandleScanCommand(args);
                            break;
                        case "worklist":
                            Program.HandleWorklistCommand(args);
                            break;
                        default:
                            throw new Exception("Unknown addon command");
                    }
                }
                catch (Exception ex)
                {
                    this.WriteLine(ex.Message + "\n" + ex.StackTrace, true, MessageBoxIcon.Error, "[ADDON] Erreur lors de l'éxecution");
                }
                finally
                {
                    // Runs after success or failure alike. Because Write uses the blocking Invoke,
                    // an error box must be dismissed before the exit happens.
                    Exit();
                }
            });
        }

        public void MainWindow_Resize(object sender, EventArgs e, String[] args)
        {


            // Minimizing sends the window back to the tray instead of leaving it in the taskbar.
            if (this.WindowState == FormWindowState.Minimized)
            {
                this.ShowInTaskbar = false;
                this.Hide();
            }
        }

        public void Exit()
        {
            // The icon is hidden first so it does not linger in the notification area once the
            // process ends.
            TrayIcon.Visible = false;
            Application.Exit();
        }

        public void WriteLine(string Text, bool ShowMessageBox = false, MessageBoxIcon MessageBoxIcon = MessageBoxIcon.Information, string MessageBoxTitle = "Information")
        {
            Text += "\r\n";
            Write(Text, ShowMessageBox, MessageBoxIcon, MessageBoxTitle);
        }

        public void Write(string Text, bool ShowMessageBox = false, MessageBoxIcon MessageBoxIcon = MessageBoxIcon.Information, string MessageBoxTitle = "Information")
        {
            // Invoke blocks the calling thread until the UI thread has appended the text and any
            // message box has closed.
            this.Invoke(new Action(() =>
            {
                logTextBox.Text += Text;
                // The log file receives text only in debug mode; the text box always gets it.
                if (this.AppSettings.IsDebugMode()) File.AppendAllText(Program.LogFile.FullName, Text ?? "");

                if (ShowMessageBox)
                {
                    MessageBox.Show(Text, MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
            }));
        }

        private void InitializeComponent()
        {
            this.logTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // logTextBox
            // 
            this.logTextBox.AcceptsReturn = true;
            this.logTextBox.Location = new System.Drawing.Point(13, 13);
            this.logTextBox.Multiline = true;
            this.logTextBox.Name = "logTextBox";
            this.logTextBox.ReadOnly = true;
            this.logTextBox.Size = new System.Drawing.Size(541, 236);
            this.logTextBox.TabIndex = 0;
            // 
            // MainWindow
            // 
            this.ClientSize = new System.Drawing.Size(566, 261);
            this.Controls.Add(this.logTextBox);
            this.Name = "MainWindow";
            this.Text = "Lifeline Addons";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
