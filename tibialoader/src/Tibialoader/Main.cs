/*
 * Runs the loader's main window. On load it reads config.xml and the client and software lists,
 * and brings the otserv protocol registration in line with the setting. It also starts a
 * background update check, may offer a disc install once, and opens a link passed as the first
 * command-line argument. Clients are started through LaunchApp, which is reached from the software
 * menu and from links. The updater can have the lists reloaded by sending WM_COPYDATA with the
 * text "reloadxml", and a changed configuration is saved when the window closes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using communication;
using controls;
using tibia_gui;
using Tibialoader.Core;

namespace Tibialoader
{
    // The loader's main window: the client software list, install from disc and Exit.
    public class Main : Form
    {
        /// <summary>
        /// This is the Windows message that passes a block of data from one window to another.
        /// </summary>
        const int WM_COPYDATA = 0x4A;

        TSystem tsystem;
        SoftwareList slist;
        SoftwareMenu smenu;

        private ListBox softlist;
        private Button discbtn;
        private Button exitbtn;

        public Main()
        {
            // TGraphics must be loaded before TSystem, because TForm takes the background image.
            // TSystem must come after InitializeComponent, because it wraps the buttons already in
            // Controls.
            InitializeComponent();
            TGraphics.Initalize();
            tsystem = new TSystem(this);
            slist = new SoftwareList(softlist);
            smenu = new SoftwareMenu(new ContextMenu());
            slist.AddMenu(smenu);
            smenu.d_launchapp = LaunchApp;
            // This makes the list reachable through softwareform by code outside this form.
            softwareform.slist = slist;
        }

        private void InitializeComponent()
        {
            softlist = new ListBox();
            discbtn = new Button();
            exitbtn = new Button();
            SuspendLayout();
            softlist.Location = new System.Drawing.Point(12, 33);
            softlist.Size = new System.Drawing.Size(335, 238);
            discbtn.Location = new System.Drawing.Point(12, 290);
            discbtn.Size = new System.Drawing.Size(237, 23);
            discbtn.Text = "Install a client from disc";
            discbtn.Click += new EventHandler(discbtn_Click);
            exitbtn.Location = new System.Drawing.Point(255, 290);
            exitbtn.Size = new System.Drawing.Size(92, 23);
            exitbtn.Text = "Exit";
            exitbtn.Click += new EventHandler(exitbtn_Click);
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(359, 327);
            Controls.Add(softlist);
            Controls.Add(discbtn);
            Controls.Add(exitbtn);
            Text = "Tibialoader";
            Load += new EventHandler(Main_Load);
            FormClosed += new FormClosedEventHandler(Main_FormClosed);
            ResumeLayout(false);
        }

        private void Main_Load(object sender, EventArgs e)
        {
            // All three files are named relative to the current directory.
            Configuration.LoadFromXML("config.xml");
            LoadXMLs();

            // When register_protocol is set, the registration is rewritten on every start. When it
            // is not set, the registration is removed only if it is present.
            if (Configuration.register_protocol)
                RegistryProtocol.UpdateProtocol();
            else if (RegistryProtocol.IsProtocolRegistered())
                RegistryProtocol.UnregisterProtocol();

            // The window is set before the thread starts, so the check can reach it. The check
            // runs on its own thread so the window can show while it waits on the server.
            Autoupdater.mainform = this;
            if (Configuration.autoupdate)
                new Thread(Autoupdater.CheckForUpdates).Start();

            if (Configuration.show_wizard)
            {
                InstallFromDisc();
                // The wizard is offered once: even if the dialog was cancelled, the flag is
                // cleared and marked dirty so that closing saves it.
                Configuration.show_wizard = false;
                Configuration.dirty = true;
            }

            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program itself. args[1] is the link that the registered command
            // passes as %1.
            if (args.Length >= 2)
                OpenLink(args[1]);
        }

        private void Main_FormClosed(object sender, FormClosedEventArgs e)
        {
            Configuration.SaveIfNeeded();
        }

        void LoadXMLs()
        {
            ipchanger.LoadXML("clients.xml");
            slist.LoadXML("apps.xml");
        }

        // A link otserv://ip/port/ver launches the installed client of that version.
        void OpenLink(string link)
        {
            ProtocolStuff s;
            // The prefix test ignores case. GetData must then split out ip, port and ver.
            if (!link.StartsWith("otserv://", StringComparison.OrdinalIgnoreCase) || !RegistryProtocol.GetData(link, out s))
            {
                TMessageBox.Show("The link " + link + " is not valid.", "Link");
                return;
            }
            // The version picks the list entry, so ver 860 gives "tibia860".
            string name = "tibia" + s.ver;
            SoftwareApp app = slist.GetItem(name);
            // app is null when the list has no entry of that name.
            if (app != null && app.IsDownloaded())
                LaunchApp(name);
            else
                TMessageBox.Show("Client " + name + " is not installed.", "Link");
        }

        void LaunchApp(string appname)
        {
            SoftwareApp app = slist.GetItem(appname);
            // The path is joined by plain concatenation, so app.path must end with a separator.
            // The configured arguments are passed unchanged.
            ProcessStartInfo info = new ProcessStartInfo(app.path + "tibia.exe", Configuration.tibia_arguments);
            // GetFullPath gives the platform's separators: Mono can't start a process in a folder
            // written with backslashes.
            info.WorkingDirectory = System.IO.Path.GetFullPath(app.path);
            Process.Start(info);
        }

        void InstallFromDisc()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Choose the client's Tibia.exe";
            dialog.Filter = "Tibia.exe|Tibia.exe|All files|*.*";
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            // Each outcome shows its own message. A value not listed here shows nothing.
            switch (slist.AddFromPath(dialog.FileName))
            {
                case DiscInstallError.none:
                    TMessageBox.Show("The client is installed.", "Install from disc");
                    break;
                case DiscInstallError.not_found:
                    TMessageBox.Show("Tibia.exe, Tibia.dat, Tibia.pic and Tibia.spr were not found there.", "Install from disc");
                    break;
                case DiscInstallError.wrong_version:
                    TMessageBox.Show("This client version is not on the list.", "Install from disc");
                    break;
                case DiscInstallError.already_installed:
                    TMessageBox.Show("This client is already installed.", "Install from disc");
                    break;
            }
        }

        private void discbtn_Click(object sender, EventArgs e)
        {
            InstallFromDisc();
        }

        private void exitbtn_Click(object sender, EventArgs e)
        {
            Close();
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // The updater sends "reloadxml" when it has installed new lists.
            if (m.Msg == WM_COPYDATA)
            {
                // LParam points at a COPYDATA structure whose lpData holds the text as ANSI bytes.
                Copydata.COPYDATA cd = (Copydata.COPYDATA)Marshal.PtrToStructure(m.LParam, typeof(Copydata.COPYDATA));
                if (Marshal.PtrToStringAnsi(cd.lpData) == "reloadxml")
                    LoadXMLs();
            }
            // base.WndProc runs first, so TWndProc sees the hit-test Result that the default
            // handling set.
            base.WndProc(ref m);
            tsystem.tform.TWndProc(ref m);
        }
    }

    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Tibialoader.Main());
        }
    }
}
