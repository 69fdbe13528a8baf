/*
 * Represents one downloadable client build and installs it into apps\name\ under the current
 * directory. Download starts a background thread that fetches webpath into download.zip and
 * unpacks it. Along the way it moves install_state through connecting, downloading and unpacking
 * back to none, while updating download_percent and download_speed. Changes are reported through
 * the refresher callback. CancelDownload only raises a flag that the download loop checks between
 * reads.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace controls
{
    public class SoftwareApp
    {
        public string displayname;
        public string name;
        public string webpath;
        public string desc;
        public string path;

        public int download_percent;
        public DownloadError download_error;
        public InstallState install_state;
        public int download_speed;
        /// <summary>
        /// Set from the UI thread and polled by the worker; the worker resets it when it finishes.
        /// </summary>
        bool force_stop;

        public Thread downloadthread;

        public delegate void RefreshWindow(SoftwareApp app, bool force);
        public RefreshWindow refresher;

        public SoftwareApp(string _name)
        {
            name = _name;
            displayname = _name;
            path = Environment.CurrentDirectory + "\\apps\\" + name + "\\";
            download_percent = 0;
            install_state = InstallState.none;
            desc = "";

            force_stop = false;
        }

        public bool IsDownloaded()
        {
            // Installed means all three client files exist in path, whatever install_state says.
            if (File.Exists(path + "tibia.exe") && File.Exists(path + "tibia.spr") && File.Exists(path + "tibia.dat"))
                return true;

            return false;
        }

        public bool Remove()
        {
            Directory.Delete(path, true);
            return true;
        }

        public bool Download()
        {
            download_percent = 0;
            download_error = DownloadError.none;

            // A second call while the worker is alive returns false and starts nothing, though
            // download_percent and download_error are still reset.
            if (downloadthread == null || !downloadthread.IsAlive)
            {
                downloadthread = new Thread(DownloadWorker);
                downloadthread.Start();

                return true;
            }

            return false;
        }

        void DownloadWorker()
        {
            try
            {
                install_state = InstallState.connecting;
                WebClient wc = new WebClient();

                string url = webpath;
                if (url.ToLower().StartsWith("http://"))
                    url = "https://" + url.Substring("http://".Length);
                else if (!url.ToLower().StartsWith("https://"))
                    url = "https://" + url;

                Stream data = wc.OpenRead(url);

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                FileStream writer = new FileStream(path + "download.zip", FileMode.Create);

                // Without a Content-Length header this is 0, and the loop then runs until the
                // stream ends without updating the percentage.
                int toDownload = System.Convert.ToInt32(wc.ResponseHeaders["Content-Length"]);

                do
                {
                    int downloaded = 0;
                    byte[] buffer = new byte[18384];
                    install_state = InstallState.downloading;
                    int bytesRead = 0;

                    CallRefresh(true);
                    do
                    {
                        DateTime start = DateTime.Now;

                        bytesRead = data.Read(buffer, 0, buffer.Length);
                        writer.Write(buffer, 0, bytesRead);
                        downloaded += bytesRead;

                        // Bytes per millisecond is roughly kB/s, e.g. 18384 bytes in 20 ms gives
                        // 919.
                        if (DateTime.Now.Subtract(start).TotalMilliseconds > 0)
                            download_speed = (int)(bytesRead / DateTime.Now.Subtract(start).TotalMilliseconds);

                        // E.g. 5000 of 20000 bytes gives 25.
                        if (toDownload > 0)
                            download_percent = (int)(((double)downloaded / toDownload) * 100);  // for display

                        if (toDownload > 0 && downloaded >= toDownload)
                            break;

                        CallRefresh(false);
                    }
                    while (!force_stop && bytesRead > 0);
                    
                    writer.Close();
                    data.Close();

                } while (false);
            }
            catch (Exception e)
            {
                Tibialoader.TMessageBox.Show("Exception has occurred: " + e.Message, "HTTPS connection error");
                download_error = DownloadError.unknown;
                install_state = InstallState.error;
            }

            // Unpack the download.zip
            if (!force_stop && download_error == DownloadError.none)
            {
                // Unpacking is skipped after a cancel or a failed download, leaving download.zip
                // in place.
                install_state = InstallState.unpacking;
                CallRefresh(true);
                if (!Zip.Unzip(path + "download.zip", path))
                {
                    install_state = InstallState.error;
                    download_error = DownloadError.unknown;
                    force_stop = false;

                    CallRefresh(true);
                }
            }

            // Finish
            install_state = InstallState.none;
            // The line above returns install_state to none whatever happened before, so after a
            // failure only download_error keeps it. Clearing force_stop lets the next Download run
            // uncancelled.
            force_stop = false;
            CallRefresh(true);
        }

        void CallRefresh(bool force)
        {
            if (refresher != null)
                refresher(this, force);
        }

        public void CancelDownload()
        {
            force_stop = true;
        }
    }
}
