/*
 * Asks an update server whether newer components exist and, if so, hands over to a separate
 * updater program. CheckForUpdates first fills four static version numbers: the one reported by
 * ipchanger, the software catalogue's XMLVersion, this program's version, and the version of
 * updater.exe on disk. It then sends them as a query string. A reply of "upd" launches the updater
 * directly, while "new:" followed by a URL first replaces updater.exe with the downloaded file.
 * Any exception during the query ends the check quietly, and nothing is launched.
 */
using System;
using System.Text;

using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Tibialoader;
using Tibialoader.Core;

namespace communication
{
    class Autoupdater
    {
        delegate void DV();
        public static int current_version = 0;
        public static Main mainform = null;

        static int last_clients = 0;
        static int last_apps = 0;
        static int last_engine = 0;
        static int last_updater = 0;

        /// <summary>
        /// Read once when the type is initialised; setting UPDATE_PATH before start sends the check
        /// to another server, otherwise the built-in address is used.
        /// </summary>
        static string update_path = Environment.GetEnvironmentVariable("UPDATE_PATH") ?? "https://loader.updates.example/update/ask.php";

        public static void GetVersions()
        {
            // Clients
            last_clients = ipchanger.XMLVersion;

            // Apps
            last_apps = softwareform.slist.XMLVersion;

            // Updater
            string urpath = Application.StartupPath + "\\updater.exe";
            if (File.Exists(urpath))
            {
                FileVersionInfo info = FileVersionInfo.GetVersionInfo(urpath);
                if (info != null && info.FileVersion != null)
                    last_updater = System.Convert.ToInt32(info.FileVersion.Replace(".", string.Empty));
                else
                    last_updater = 0;
            }
            else
                last_updater = 0;

            // Engine
            last_engine = System.Convert.ToInt32(Application.ProductVersion.Replace(".", string.Empty));
        }

        static public void CheckForUpdates()
        {
            // GetVersions must run first because GetUpdateInfo only reads the static fields it
            // fills.
            GetVersions();
            GetUpdateInfo();
        }

        #region Private Functions

        static private void GetUpdateInfo()
        {
            bool updateask = false;
            bool rec = false;
            string result = "";

            // With clients 5, apps 3, engine 1234 and no updater this yields
            // ?cl=5&ap=3&en=1234&up=0&t=a.
            string get = "?cl=" + last_clients + "&ap=" + last_apps + "&en=" + last_engine + "&up=" + last_updater + "&t=a";
            string getask = update_path + get;

            try
            {
                WebClient wc = new WebClient();
                Stream data = wc.OpenRead(getask);

                // The whole reply is buffered in an array sized from the Content-Length header,
                // then decoded as ASCII and compared as one string.
                int toDownload = System.Convert.ToInt32(wc.ResponseHeaders["Content-Length"]);
                byte[] final = new byte[toDownload];

                int downloaded = 0;
                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                do
                {
                    bytesRead = data.Read(buffer, 0, buffer.Length);
                    Array.Copy(buffer, 0, final, downloaded, bytesRead);
                    downloaded += bytesRead;
                } while (bytesRead > 0);

                data.Close();

                result = System.Text.Encoding.ASCII.GetString(final);


                if (result == "upd")
                    updateask = true;
                // Requiring more than four characters means at least one character of URL follows
                // the prefix.
                if (result.Length > 4 && result.Substring(0, 4) == "new:")
                {
                    rec = true;
                    updateask = true;
                }
            }
            catch (Exception)
            {
                return;
            }

            if (rec)
            {
                // Overwrites updater.exe in the startup folder; if this download fails the launch
                // below is cancelled.
                if (!GetFile("updater.exe", result.Substring(4, result.Length - 4)))
                    updateask = false;
            }
            if (updateask)
            {
                // The updater receives the client, app and engine versions plus this process id,
                // joined by semicolons, e.g. 5;3;1234;4120.
                string argstr = last_clients + ";" + last_apps + ";" + last_engine + ";" + Process.GetCurrentProcess().Id;
                Process.Start(Application.StartupPath + "\\updater.exe", argstr);
            }
        }

        /// <summary>
        /// Streams the reply at url into a file called name in the startup folder, replacing any
        /// existing file; any exception shows a message box and returns false.
        /// </summary>
        static private bool GetFile(string name, string url)
        {
            try
            {
                WebClient wc = new WebClient();
                Stream data = wc.OpenRead(url);

                int toDownload = System.Convert.ToInt32(wc.ResponseHeaders["Content-Length"]);

                FileStream writer = new FileStream(Application.StartupPath + "\\" + name, FileMode.Create);
                if (writer == null)
                    return false;

                int downloaded = 0;
                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                do
                {
                    bytesRead = data.Read(buffer, 0, buffer.Length);
                    writer.Write(buffer, 0, bytesRead);
                    downloaded += bytesRead;
                } while (bytesRead > 0);

                data.Close();
                writer.Close();
            }
            catch (Exception e)
            {
                Tibialoader.TMessageBox.Show("Exception has occurred: " + e.Message, "Update (" + name + ") downloading error");
                return false;
            }

            return true;
        }

        #endregion
    }
}
