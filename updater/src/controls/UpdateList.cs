/*
 * Wraps a WinForms ListBox that stores UpdateEnity objects and draws them itself as 60-pixel rows.
 * Each row shows the name, description, status text and a progress bar. Items can be added and the
 * list refreshed from any thread, because both calls marshal onto the UI thread when needed.
 * Right-clicking a row forwards its index to the attached UpdateEnityMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Drawing;


namespace controls
{
    public class UpdateList
    {

        public delegate void DelegateAddItem(UpdateEnity item);

        public ListBox listbox;
        private int lastindex = 0;
        private DateTime last_refresh = DateTime.Now;


        private Font bigfont;
        private Font smallfont;
        private SolidBrush forebrush;
        private SolidBrush darkbrush;
        private SolidBrush selectedbg;

        UpdateEnityMenu menu;

        public UpdateList(ListBox l)
        {
            listbox = l;
            SetListbox();

        }

        public void AddMenu(UpdateEnityMenu m)
        {
            menu = m;
            menu.list = this;
        }

        /// <summary>
        /// Returns a new array holding the listbox contents at the moment of the call.
        /// </summary>
        public UpdateEnity[] Items
        {
            get
            {
                List<UpdateEnity> base_items = new List<UpdateEnity>();
                foreach (UpdateEnity base_item in listbox.Items)
                {
                    base_items.Add(base_item);
                }
                return base_items.ToArray();
            }
        }

        /// <summary>
        /// No bounds check: an index outside the list throws, and an item that is not an
        /// UpdateEnity yields null.
        /// </summary>
        public UpdateEnity GetItem(int i)
        {
            return (listbox.Items[i] as UpdateEnity);
        }

        /// <summary>
        /// Linear search by name that returns the first match, or null.
        /// </summary>
        public UpdateEnity GetItem(String name)
        {
            foreach (UpdateEnity item in listbox.Items)
            {
                if (item.name == name)
                    return item;
            }
            return null;
        }

        public void AddItem(UpdateEnity item)
        {

            // A call from a worker thread re-enters this method on the UI thread through Invoke,
            // which blocks until the add is done.
            if (listbox.InvokeRequired)
            {
                DelegateAddItem w = new DelegateAddItem(this.AddItem);
                listbox.Invoke(w, item);
                return;
            }
            listbox.Items.Add(item);

        }

        private void SetListbox()
        {
            listbox.BorderStyle = System.Windows.Forms.BorderStyle.None;

            bigfont = new Font("Tahoma", 8, FontStyle.Bold);
            smallfont = new Font("Tahoma", 7, FontStyle.Bold);
            forebrush = new SolidBrush(Color.FromArgb(223, 223, 223));
            darkbrush = new SolidBrush(Color.FromArgb(200, 200, 200));
            selectedbg = new SolidBrush(Color.FromArgb(34, 34, 34));


            listbox.BackColor = Color.FromArgb(54, 54, 54);
            listbox.ForeColor = Color.FromArgb(223, 223, 223);

            // OwnerDrawVariable makes the control ask listbox_MeasureItem for row heights and
            // listbox_DrawItem for painting.
            listbox.DrawMode = DrawMode.OwnerDrawVariable;
            listbox.DrawItem += new DrawItemEventHandler(listbox_DrawItem);
            listbox.MeasureItem += new MeasureItemEventHandler(listbox_MeasureItem);
            listbox.SelectedIndexChanged +=new EventHandler(listbox_SelectedIndexChanged);
            listbox.MouseDown += new MouseEventHandler(listbox_MouseClick);
        }

        /// <summary>
        /// Matches the RefreshWindow delegate so entries can call it from download threads; it
        /// repaints the whole list, not just one row.
        /// </summary>
        public void CallRefresh(UpdateEnity app)
        {

            if (listbox.InvokeRequired)
            {
                listbox.Invoke(new MethodInvoker(delegate
                {
                    listbox.Refresh();
                }));
            }
            else
            {
                listbox.Refresh();
            }
            last_refresh = DateTime.Now;
        }

        private void listbox_SelectedIndexChanged(object sender, EventArgs e)
        {
            listbox.Invalidate();
            lastindex = listbox.SelectedIndex;
        }

        private void listbox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 60;
        }

        private void listbox_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Index -1 means there is no item to draw.
            if (e.Index == -1)
                return;


            UpdateEnity app = (listbox.Items[e.Index] as UpdateEnity);
            if (app == null)
                return;

            Graphics G = e.Graphics;

            G.DrawString(app.displayname, bigfont, forebrush, e.Bounds.Left + 5, e.Bounds.Top + 5);

            // The description sits 5 pixels below the measured height of the bold name line.
            G.DrawString(app.desc, smallfont, forebrush, e.Bounds.Left + 5, e.Bounds.Top + 10 + G.MeasureString(app.displayname, bigfont).Height);
            StringFormat sf = new StringFormat();
            sf.Alignment = StringAlignment.Far;

            // StringAlignment.Far makes the x coordinate the right edge of the status text.
            if (!app.wantit)
                G.DrawString("Will not be downloaded", smallfont, darkbrush, e.Bounds.Right - 5, e.Bounds.Top + 5, sf);
            else
                G.DrawString(GetUpdateStatus(app), smallfont, darkbrush, e.Bounds.Right - 5, e.Bounds.Top + 5, sf);

            // The bar spans the row width minus a 5-pixel margin on each side, sits 45 pixels
            // down, and shows the value from GetUpdateBarState.
            tibia_gui.TBar t = new tibia_gui.TBar(e.Bounds.Width - 10);
            t.Draw(G, e.Bounds.Left + 5, e.Bounds.Top + 45, GetUpdateBarState(app));
        }// painting

        /// <summary>
        /// Finished takes precedence over install_state; states without a case here, such as none,
        /// fall through to the default text.
        /// </summary>
        public string GetUpdateStatus(UpdateEnity en)
        {

            if (en.Finished)
            {
                return "Installed";
            }
            else
            {
                if (en.install_state == InstallState.downloading)
                {
                    return "Downloading (" + en.download_percent + "%, " + en.download_speed + "kB/s)";
                }
                else if (en.install_state == InstallState.downloaded)
                {
                    return "Downloaded";
                }
                else if (en.install_state == InstallState.installing)
                {
                    return "Installing";
                }
                else if (en.install_state == InstallState.error)
                {
                    return "Install error";
                }
                else if (en.install_state == InstallState.connecting)
                {
                    return "Connecting";
                }
                else if (en.install_state == InstallState.done)
                {
                    return "Installed";
                }
            }
            return "Not installed (yet)";
        }


        /// <summary>
        /// Returns 100 once Finished and 0 before any download attempt; otherwise it returns
        /// download_percent, which after an error still shows how far the download got.
        /// </summary>
        public int GetUpdateBarState(UpdateEnity en)
        {
            if (en.Finished)
            {
                return 100;
            }
            if (en.install_state == InstallState.none)
            {
                return 0;
            }
            else
            {
                return en.download_percent;
            }
        }

        private void listbox_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Only right clicks on an actual row open the menu; IndexFromPoint returns -1
                // below the last item.
                int index = listbox.IndexFromPoint(e.X, e.Y);

                if (index != -1 && menu != null)
                {
                    menu.OpenMenu(index, e);
                }
            }
        }
    }
}
