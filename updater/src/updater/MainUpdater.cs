/*
 * Runs an updater window that needs one command-line argument of four semicolon-separated integers
 * and refuses to work without it. The constructor parses that argument and publishes the form and
 * its update list through Core. Load then starts a background thread on netupdater.FetchUpdates,
 * and the download button starts another on netupdater.DownloadUpdates. SetStatus and
 * SetUpdateBtnEnabled let code on other threads change the label and button by marshalling onto
 * the UI thread.
 */
using System;
using System.Windows.Forms;
using tibia_gui;
using controls;
using System.Threading;

namespace updater
{
    public partial class MainUpdater : Form
    {
        TSystem tsystem;
        UpdateList ulist;
        UpdateEnityMenu emenu;

        private ContextMenu listmenu;
        public int version_clients;
        public int version_apps;
        public int version_engine;
        public int changer_pid;

        public UpdateState state;

        private bool badrun;

        public delegate void SetUpdateBtnEnabledDelegate(bool enabled);

        public delegate void SetStatusDelegate(string status);

        public MainUpdater()
        {
            InitializeComponent();
            TGraphics.Initalize();
            tsystem = new TSystem(this);
            emenu = new UpdateEnityMenu(listmenu);
            ulist = new UpdateList(updates);
            ulist.AddMenu(emenu);
            // Starts true so that a missing argument, a wrong field count or a non-numeric field
            // all lead Load to close the form.
            badrun = true;
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length >= 2)
            {
                // Index 0 is the program path, so the packed argument is at index 1; for example
                // "3;5;2;1234" gives versions 3, 5 and 2 and pid 1234.
                string[] args2 = Environment.GetCommandLineArgs()[1].Split(';');
                // Any field count other than four skips parsing, so badrun stays set.
                if(args2.Length == 4)
                {
                    try
                    {
                        version_clients = Convert.ToInt32(args2[0]);
                        version_apps    = Convert.ToInt32(args2[1]);
                        version_engine  = Convert.ToInt32(args2[2]);
                        changer_pid     = Convert.ToInt32(args2[3]);
                        badrun          = false;
                    }
                    catch (Exception)
                    {
                        // a field that is no number leaves badrun set
                    }
                }
            }
            Core.mainupdater = this;
            Core.updatelist = ulist;
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // A bad run shows the message and closes before any thread is started.
            if (badrun)
            {
                MessageBox.Show("You are not supposed to run updater manually.");
                Close();
                return;
            }
            SetUpdateBtnEnabled(false);
            Thread netthread = new Thread(netupdater.FetchUpdates);
            netthread.Start();
        }
 
        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        protected override void WndProc(ref Message m)
        {
            // Base handling runs first, then the same message is passed to the TSystem form.
            base.WndProc(ref m);
            tsystem.tform.TWndProc(ref m);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        public void SetUpdateBtnEnabled(bool enabled)
        {
            if (downloadbtn.InvokeRequired)
            {
                SetUpdateBtnEnabledDelegate btnDelegate = new SetUpdateBtnEnabledDelegate(SetUpdateBtnEnabled);
                // Invoke blocks the calling thread until the UI thread has run the delegate, which
                // re-enters this method where InvokeRequired is false.
                Invoke(btnDelegate, enabled);
                return;
            }
            downloadbtn.Enabled = enabled;
        }

        public void SetStatus(string status)
        {
            if (statuslbl.InvokeRequired)
            {
                SetStatusDelegate statusDelegate = new SetStatusDelegate(SetStatus);
                Invoke(statusDelegate, status);
                return;
            }
            statuslbl.Text = status;
        }

        private void downloadbtn_Click(object sender, EventArgs e)
        {
            // Each click starts a separate thread.
            Thread netthread = new Thread(netupdater.DownloadUpdates);
            netthread.Start();
        }
    }
}
