/*
 * Turns a ListBox into an owner-drawn list of SoftwareApp entries, each row showing name,
 * description, a status line and a progress bar. Apps come from an XML catalogue or from AddItem,
 * which hooks each app's refresher to a throttled repaint that download threads can call.
 * Right-clicks are passed to an attached SoftwareMenu. AddFromPath can fill an app's folder from a
 * local client installation whose file version matches an app name.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using tibia_gui;
using tools;

namespace controls
{
    public class SoftwareList
    {
        public ListBox listbox;

        int lastindex = 0;

        Font bigfont;
        Font smallfont;
        SolidBrush forebrush;
        SolidBrush darkbrush;
        SolidBrush selectedbg;

        SoftwareMenu menu;

        /// <summary>
        /// Taken from the ver attribute of the apps element in LoadXML; 0 until a catalogue is
        /// loaded.
        /// </summary>
        public int XMLVersion = 0;

        public SoftwareList(ListBox l)
        {
            listbox = l;
            SetListbox();
        }

        public void AddMenu(SoftwareMenu m)
        {
            menu = m;
            // The back-reference lets the menu look up the clicked app by index.
            menu.list = this;
        }

        public SoftwareApp GetItem(int i)
        {
            // Returns null when the item is not a SoftwareApp; an index outside the list throws.
            return listbox.Items[i] as SoftwareApp;
        }

        public SoftwareApp GetItem(string name)
        {
            foreach (SoftwareApp item in listbox.Items)
            {
                if (item.name == name)
                    return item;
            }

            return null;
        }

        public void AddItem(SoftwareApp item)
        {
            listbox.Items.Add(item);
            // Without this hook, download progress would never repaint the list.
            item.refresher = CallRefresh;
        }

        #region Listbox "Drawing"

        void SetListbox()
        {
            listbox.BorderStyle = BorderStyle.None;

            bigfont = new Font("Tahoma", 8, FontStyle.Bold);
            smallfont = new Font("Tahoma", 7, FontStyle.Bold);
            forebrush = new SolidBrush(Color.FromArgb(223, 223, 223));
            darkbrush = new SolidBrush(Color.FromArgb(200, 200, 200));
            selectedbg = new SolidBrush(Color.FromArgb(34, 34, 34));
            listbox.BackColor = Color.FromArgb(54, 54, 54);
            listbox.ForeColor = Color.FromArgb(223, 223, 223);
            // Variable draw mode makes the ListBox raise MeasureItem for row height and DrawItem
            // for every row.
            listbox.DrawMode = DrawMode.OwnerDrawVariable;

            listbox.DrawItem += new DrawItemEventHandler(listbox_DrawItem);
            listbox.MeasureItem += new MeasureItemEventHandler(listbox_MeasureItem);
            listbox.SelectedIndexChanged += new EventHandler(listbox_SelectedIndexChanged);
            listbox.MouseDown += new MouseEventHandler(listbox_MouseClick);
        }

        DateTime last_redraw = DateTime.Now;

        void CallRefresh(SoftwareApp app, bool force)
        {
            if (!force)
            {
                // Unforced refreshes within 700 ms of the last repaint are dropped, so progress
                // every 100 ms repaints about every seventh call; forced ones, used for state
                // changes, always repaint.
                if (DateTime.Now.Subtract(last_redraw).TotalMilliseconds < 700)
                    return;
            }

            // Download threads call this, so the repaint is marshalled to the UI thread, and
            // Invoke waits until it has run.
            if (listbox.InvokeRequired)
                listbox.Invoke(new RefreshDelegate(listbox.Refresh));
            else
                listbox.Refresh();

            last_redraw = DateTime.Now;
        }

        void listbox_SelectedIndexChanged(object sender, EventArgs e)
        {
            listbox.Invalidate();
            lastindex = listbox.SelectedIndex;
        }

        void listbox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // Every row is 60 pixels high, leaving room for the bar drawn 45 pixels below the top.
            e.ItemHeight = 60;
        }

        void listbox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // DrawItem can be raised with index -1, for example when the list is empty.
            if (e.Index == -1)
                return;

            // Get app from index
            SoftwareApp app = listbox.Items[e.Index] as SoftwareApp;

            if (app != null)
            {
                Graphics g = e.Graphics;

                g.DrawString(app.displayname, bigfont, forebrush, e.Bounds.Left + 5, e.Bounds.Top + 5);
                // The description sits 5 pixels below the name, whose height is measured in the
                // big font.
                g.DrawString(app.desc, smallfont, forebrush, e.Bounds.Left + 5, e.Bounds.Top + 10 + g.MeasureString(app.displayname, bigfont).Height);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Far;
                g.DrawString(GetAppStatus(app), smallfont, darkbrush, e.Bounds.Right - 5, e.Bounds.Top + 5, format);

                TBar bar = new TBar(e.Bounds.Width - 10);
                bar.Draw(g, e.Bounds.Left + 5, e.Bounds.Top + 45, GetAppBarState(app));
            }
        }

        public string GetAppStatus(SoftwareApp app)
        {
            // Installed files take precedence over any install_state, which is why this check
            // comes first.
            if (app.IsDownloaded())
                return "Installed";

            if (app.install_state == InstallState.downloading)
                return "Downloading (" + app.download_percent + "%, " + app.download_speed + "kB/s)";

            if (app.install_state == InstallState.unpacking)
                return "Unpacking";

            if (app.install_state == InstallState.error)
                return "Install error";

            if (app.install_state == InstallState.connecting)
                return "Connecting";

            return "Not installed";
        }

        public int GetAppBarState(SoftwareApp app)
        {
            // An app downloading at 40 percent shows a bar of 40, while an idle uninstalled one
            // shows 0.
            if (app.IsDownloaded()) return 100;
            if (app.install_state == InstallState.none) return 0;
            return app.download_percent;
        }
        #endregion

        #region Events

        delegate void RefreshDelegate();

        void listbox_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // IndexFromPoint returns -1 outside every row, so clicks on empty space open no
                // menu.
                int index = listbox.IndexFromPoint(e.X, e.Y);
                if(index != -1)
                    if(menu != null)
                        menu.OpenMenu(index, e);
            }
        }

        #endregion

        /// <summary>
        /// Replaces the list contents. An application element starts a new app, and the
        /// displayname, desc and webpath elements that follow fill the most recent one; any that
        /// appear before the first application are ignored. A missing ver gives 0, and read or
        /// parse errors propagate to the caller.
        /// </summary>
        public void LoadXML(string path)
        {
            listbox.Items.Clear();

            XmlTextReader reader = new XmlTextReader(path);
            reader.XmlResolver = null;
            SoftwareApp app = null;

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Version
                    if (reader.Name == "apps")
                    {
                        XMLVersion = Convert.ToInt32(reader.GetAttribute("ver"));
                    }
                    // Displayname
                    else if (reader.Name == "displayname")
                    {
                        if (app != null)
                            app.displayname = reader.ReadString();
                    }
                    // Description
                    else if (reader.Name == "desc")
                    {
                        if (app != null)
                            app.desc = reader.ReadString();
                    }
                    // Download link
                    else if (reader.Name == "webpath")
                    {
                        if (app != null)
                            app.webpath = reader.ReadString();
                    }
                    // Software name
                    else if (reader.Name == "application")
                    {
                        app = new SoftwareApp(reader.GetAttribute("name"));

                        AddItem(app);
                    }
                }
            }

            if (reader != null)
                reader.Close();
        }
        int GetVersionFromFV(string ver)
        {
            string result = "";
            string str = ver.Trim(new char[] { '0' });
            char c;
            for (int i = 0; i < str.Length; i++)
            {
                c = str[i];
                if (c != '.')
                    result += c;
            }

            if (result.Length == 1)
                result += "0";

            return Convert.ToInt32(result);
        }

        public DiscInstallError AddFromPath(string path)
        {
            // File exists?
            if (!File.Exists(path))
                return DiscInstallError.not_found;

            // Check other files
            string pathonly = System.IO.Path.GetDirectoryName(path);
            if (File.Exists(pathonly + "\\Tibia.dat") && File.Exists(pathonly + "\\Tibia.pic") && File.Exists(pathonly + "\\Tibia.spr"))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(path);
                if (info.FileVersion == null)
                    return DiscInstallError.wrong_version;
                // This local variable hides the lastindex field and holds the version number, e.g.
                // 860.
                int lastindex = GetVersionFromFV(info.FileVersion);

                // The version selects the catalogue entry, so 860 looks up tibia860; a version
                // with no entry reports wrong_version.
                string name = "tibia" + lastindex.ToString();

                Console.WriteLine("Installing " + name + " from path.");

                SoftwareApp app = GetItem(name);
                if (app != null)
                {
                    if (!app.IsDownloaded())
                    {
                        // The folder is copied only for apps not yet installed, and a forced
                        // refresh then shows the Installed status.
                        tools.io.copyDirectory(pathonly, app.path);
                        CallRefresh(app, true);
                        return DiscInstallError.none;
                    }
                    else
                        return DiscInstallError.already_installed;
                }
                else
                    return DiscInstallError.wrong_version;
            }
            else
                return DiscInstallError.not_found;
        }
    }
}
