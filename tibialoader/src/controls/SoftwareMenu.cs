/*
 * Builds the right-click menu for the software list and acts on the chosen entry for the app that
 * was clicked. OpenMenu remembers the app and enables entries from its current state. menuclick
 * then rechecks that state before downloading, cancelling, removing or launching through
 * d_launchapp, and repaints the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace controls
{
    public class SoftwareMenu
    {
        private ContextMenu menu;
        public SoftwareList list;

        SoftwareApp lastapp;

        public delegate void LaunchApp(string appname);
        public LaunchApp d_launchapp;

        public SoftwareMenu(ContextMenu m)
        {
            menu = m;

            // Items are added in the order of SoftwareMenuItem, whose values OpenMenu uses as
            // indices, so the two must change together.
            menu = new ContextMenu();
            menu.MenuItems.Add("Download", new System.EventHandler(menuclick));
            menu.MenuItems.Add("Cancel downloading", new System.EventHandler(menuclick));
            menu.MenuItems.Add("Launch", new System.EventHandler(menuclick));
            menu.MenuItems.Add("Remove", new System.EventHandler(menuclick));
        }

        public void OpenMenu(int index, MouseEventArgs e)
        {
            // Get app
            SoftwareApp app = list.GetItem(index);
            if (app == null)
                return;

            // menuclick acts on this app, so it must be set before the menu is shown.
            lastapp = app;

            // Default
            menu.MenuItems[(int)SoftwareMenuItem.Download].Enabled = true;
            menu.MenuItems[(int)SoftwareMenuItem.Cancel].Enabled = false;
            menu.MenuItems[(int)SoftwareMenuItem.Launch].Enabled = false;
            menu.MenuItems[(int)SoftwareMenuItem.Remove].Enabled = false;

            // Check options
            if (app.IsDownloaded())
            {
                menu.MenuItems[(int)SoftwareMenuItem.Download].Enabled = false;
                menu.MenuItems[(int)SoftwareMenuItem.Launch].Enabled = true;
                menu.MenuItems[(int)SoftwareMenuItem.Remove].Enabled = true;
            }
            // Connecting or unpacking leaves Download enabled, but menuclick starts a download
            // only in the none or error state, so clicking it then does nothing.
            if (app.install_state == InstallState.downloading)
            {
                menu.MenuItems[(int)SoftwareMenuItem.Download].Enabled = false;
                menu.MenuItems[(int)SoftwareMenuItem.Cancel].Enabled = true;
            }

            menu.Show(list.listbox, e.Location);
        }

        /// <summary>
        /// Entries are told apart by their text, so renaming a label in the constructor needs the
        /// matching comparison changed here.
        /// </summary>
        void menuclick(object sender, EventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            // Download
            if (mi.Text == "Download")
            {
                if (!lastapp.IsDownloaded())
                {
                    if ((lastapp.install_state == InstallState.none || lastapp.install_state == InstallState.error))
                        lastapp.Download();
                }
            }
            // Remove
            else if (mi.Text == "Remove")
            {
                if (lastapp.IsDownloaded())
                {
                    lastapp.Remove();
                }
            }
            // Cancel
            else if (mi.Text == "Cancel downloading")
            {
                if (lastapp.install_state == InstallState.downloading)
                {
                    lastapp.CancelDownload();
                }
            }
            // Launch
            else if (mi.Text == "Launch")
            {
                if (d_launchapp != null && lastapp.IsDownloaded())
                    d_launchapp(lastapp.name);
            }
            // Repaints at once so a removal or a started download shows without waiting for the
            // next refresh.
            list.listbox.Refresh();
        }
    }

    enum SoftwareMenuItem
    {
        Download = 0,
        Cancel = 1,
        Launch = 2,
        Remove = 3,
        Close = 4,
    }
}
