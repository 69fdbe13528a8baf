/*
 * Right-click menu for update rows that lets the user mark an entry to be downloaded or skipped.
 * OpenMenu remembers the clicked entry in lasten, and menuclick later sets that entry's wantit
 * flag and repaints the list. The list field must be assigned before either runs, which
 * UpdateList.AddMenu does.
 */
using System;

namespace controls
{
    using System.Windows.Forms;
    using updater;
    public class UpdateEnityMenu
    {

        ContextMenu menu;
        public UpdateList list;

        UpdateEnity lasten;

        public UpdateEnityMenu(ContextMenu m)
        {
            menu = m;
            menu = new ContextMenu();
            menu.MenuItems.Add("Download", new EventHandler(menuclick));
            menu.MenuItems.Add("Don't download", new EventHandler(menuclick));
        }


        public void OpenMenu(int index, MouseEventArgs e)
        {
            UpdateEnity ue = list.GetItem(index);
            if (ue == null) return;


            lasten = ue;

            // The choice can change only while the updater waits for the user, and then only the
            // option opposite to the current wantit is enabled.
            if (Core.state == UpdateState.Waiting)
            {
                if (!ue.wantit)
                {
                    menu.MenuItems[0].Enabled = true;
                    menu.MenuItems[1].Enabled = false;
                }
                else
                {
                    menu.MenuItems[0].Enabled = false;
                    menu.MenuItems[1].Enabled = true;
                }
            }
            else
            {
                menu.MenuItems[0].Enabled = false;
                menu.MenuItems[1].Enabled = false;
            }

            menu.Show(list.listbox, e.Location);
        }

        void menuclick(object sender, EventArgs e)
        {

            MenuItem item = (sender as MenuItem);
            // Items are told apart by their caption text, so these strings must match the ones
            // added in the constructor.
            if (item.Text == "Download")
            {
                lasten.wantit = true;
            }
            else if (item.Text == "Don't download")
            {
                lasten.wantit = false;
            }
            list.listbox.Refresh();
        }
    }
}
