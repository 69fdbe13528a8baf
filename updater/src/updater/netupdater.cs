/*
 * Drives the update cycle. FetchUpdates sends the current client, app and engine versions to the
 * server and parses the XML reply into list entries. It then leaves the state at Waiting, or at
 * FetchingError if the request fails. DownloadUpdates downloads each wanted entry on the calling
 * thread into a staging updates folder. It may stop the process whose id is in changer_pid, then
 * moves the files into the startup folder. Finally it restarts that process or sends it a reload
 * message, and deletes the staging folder. Both methods report through SetStatus and Core.state.
 */
using System;
using System.Text;

namespace updater
{
    using System.IO;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.Net;
    using System.Threading;

    using communication;
    using controls;

	using System.Xml;

    class netupdater
    {
        /// <summary>
        /// The UPDATE_PATH environment variable overrides the built-in server address.
        /// </summary>
        static private string update_path = Environment.GetEnvironmentVariable("UPDATE_PATH") ?? "https://updates.example/update/ask.php";
        
        public static void FetchUpdates()
        {
            Core.state = UpdateState.Fetching;

			Core.mainupdater.SetStatus("Fetching updates...");


			// This query string is appended to update_path; the three version values come from the
			// main window.
			string api_get = "?cl=" + Core.mainupdater.version_clients + "&ap=" + Core.mainupdater.version_apps + "&en=" + Core.mainupdater.version_engine + "&t=d";

			byte[] answer = null;
			if (!GetFile(update_path + api_get, out answer))
			{
				Core.state = UpdateState.FetchingError;
				Core.mainupdater.SetStatus("Fetching failed. Try again later.");
				return;
			}

			String content = System.Text.Encoding.UTF8.GetString(answer);

			LoadXML(content);
            
            Core.state = UpdateState.Waiting;


			if (Core.updatelist.Items.Length > 0)
			{
				Core.mainupdater.SetUpdateBtnEnabled(true);
				Core.mainupdater.SetStatus("Fetched new updates.");
			}
			else
			{
				Core.mainupdater.SetStatus("No new updates.");
			}
        }


		static void LoadXML(string content)
		{
			var reader = new XmlTextReader(new StringReader(content));
			reader.XmlResolver = null;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					if (reader.Name == "updates")
					{
						// ReadSubtree confines each inner loop to the current element, so fields
						// are picked up only inside their own update.
						XmlReader nsreader = reader.ReadSubtree();
						while (nsreader.Read())
						{
							if (nsreader.NodeType == XmlNodeType.Element)
							{
								if (nsreader.Name == "update")
								{
									string name = "";
									string desc = "";
									string url = "";
									string path = "";
									bool reload = false;
									bool restart = false;

									XmlReader uReader = nsreader.ReadSubtree();
									while (uReader.Read())
									{
										if (uReader.NodeType == XmlNodeType.Element)
										{
											if (uReader.Name == "name")
											{
												name = uReader.ReadString();
											}
											else if (uReader.Name == "desc")
											{
												desc = uReader.ReadString();
											}
											else if (uReader.Name == "url")
											{
												url = uReader.ReadString();
											}
											else if (uReader.Name == "path")
											{
												path = uReader.ReadString();
											}
											else if (uReader.Name == "reload")
											{
												// Any nonzero integer means true; text that is not
												// an integer throws out of LoadXML and FetchUpdates.
												reload = (XmlConvert.ToInt32(uReader.ReadString()) != 0);
											}
											else if (uReader.Name == "restart")
											{
												restart = (XmlConvert.ToInt32(uReader.ReadString()) != 0);
											}
										}
									}
									// An entry is dropped if it lacks a name, url or path, or if
									// its path resolves outside the startup folder or its updates
									// subfolder, e.g. "..\x.dll".
									if (name != "" && url != "" && path != ""
										&& IsInsideFolder(Application.StartupPath, path)
										&& IsInsideFolder(Application.StartupPath + @"\updates", path))
									{
										UpdateEnity app = new UpdateEnity(name, desc, url, path);
										app.engine_reload = reload;
										app.engine_restart = restart;
										// Wiring the refresher lets the entry repaint the list
										// from its download code.
										app.refresher += Core.updatelist.CallRefresh;
										Core.updatelist.AddItem(app);
									}

								}
							}

						}
					}
				}
			}
			if(reader!=null)
				reader.Close();
		}

        public static void DownloadUpdates()
        {
			Core.state = UpdateState.Updating;

			Core.mainupdater.SetUpdateBtnEnabled(false);

			bool engine_restart = false;
			bool engine_reload = false;

            Core.mainupdater.SetStatus("Preparing to download...");

			if (!Directory.Exists(Application.StartupPath + @"\updates\"))
			{
				Directory.CreateDirectory(Application.StartupPath + @"\updates\");
			}


			// Downloads run one at a time on this thread, each followed by a one-second pause; a
			// failure shows a status message and the loop carries on.
			foreach (UpdateEnity app in Core.updatelist.Items)
            {
                if (app.wantit)
                {
                    Core.mainupdater.SetStatus("Downloading " + app.name + "...");
                    app.Download(false);
                    if (app.install_state != InstallState.downloaded)
                    {
                        Core.mainupdater.SetStatus("Downloading " + app.name + " failed...");
                        Thread.Sleep(1000);
                    }
					// Restart and reload flags are gathered from every wanted entry, including
					// those whose download failed.
					if (app.engine_restart)
						engine_restart = true;
					if (app.engine_reload)
						engine_reload = true;
                    
                    Thread.Sleep(1000);

                    app.CallRefresh();
                }
            }
            Core.mainupdater.SetStatus("Preparing to install...");

			// A restart first kills the process with that id; reload is then cleared, since the
			// process will be started again afterwards.
			if(engine_restart && Core.mainupdater.changer_pid!=0)
			{
				try
				{
					Process p = Process.GetProcessById(Core.mainupdater.changer_pid);
					string name = p.ProcessName;


					Core.mainupdater.SetStatus("Engine reload needed, closing TibiaLoader...");
					Thread.Sleep(500);
					p.Kill();

					engine_reload = false;

					// Polls every 500 ms until the id no longer resolves or now belongs to a
					// process with a different name.
					while (true)
					{
						try
						{
							Process pw = Process.GetProcessById(Core.mainupdater.changer_pid);

							if (pw.ProcessName != name)
							{
								break; //loader closed, pid probably taken by sometihng else
							}

						}
						catch
						{
							break;
						}
							Thread.Sleep(500);

					
							Core.mainupdater.SetStatus("Waiting for TibiaLoader to close...");
					}

				}
				catch (ArgumentException)
				{
					//loader already closed
				}
			}

			

			// Only entries still in the downloaded state are installed; an existing target is
			// deleted first because File.Move does not overwrite.
			foreach (UpdateEnity app in Core.updatelist.Items)
			{
				if (app.wantit && app.install_state == InstallState.downloaded)
				{
					Core.mainupdater.SetStatus("Installing " + app.name + "...");
					app.install_state = InstallState.installing;
					app.CallRefresh();
					try
					{
						string path = Application.StartupPath + @"\" + app.path;

						if (File.Exists(path))
						{
							File.Delete(path);
						}

						File.Move(Application.StartupPath + @"\updates\" + app.path, path);
					}
					catch (Exception ae)
					{
						// A failed move shows its message and leaves the entry in the installing
						// state.
						MessageBox.Show(ae.Message + " raised when moving " + app.path);
						continue;
					}
					
					app.install_state = InstallState.done;
					app.CallRefresh();
					Thread.Sleep(1000);
				}
			}

			if (engine_restart && Core.mainupdater.changer_pid != 0)
			{
				// Starts the executable from the startup folder again once the files are in place.
				Process.Start(Application.StartupPath + @"\tibialoader.exe");
			}

			// Sends "reloadxml" to the main window of the still-running process; a process that
			// has already exited is ignored.
			if (engine_reload && Core.mainupdater.changer_pid != 0)
			{
				try
				{
					Process p = Process.GetProcessById(Core.mainupdater.changer_pid);
					if (p != null)
					{
						Copydata.SendWMData(p.MainWindowHandle, "reloadxml");
					}
				}
				catch (ArgumentException)
				{
					//loader already closed
				}
			}


			// Removes the staging folder along with any leftovers, such as failed or unmoved
			// downloads.
			if (Directory.Exists(Application.StartupPath + @"\updates\"))
			{
				Directory.Delete(Application.StartupPath + @"\updates\", true);
			}
			Core.mainupdater.SetStatus("Done.");
			Core.state = UpdateState.Done;



        }


		/// <summary>
		/// Resolves both paths and compares prefixes case-insensitively; the trailing separator on
		/// root keeps "C:\app2\x" from passing for "C:\app". Example: base "C:\app" with "..\x.dll"
		/// resolves to "C:\x.dll", so the result is false. Any path error also gives false.
		/// </summary>
		static bool IsInsideFolder(string baseFolder, string relative)
		{
			try
			{
				string root = Path.GetFullPath(baseFolder.TrimEnd('\\') + @"\");
				string full = Path.GetFullPath(baseFolder + @"\" + relative);
				return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		static bool GetFile(string url, out byte[] output)
		{
			output = null;
			try
			{
				WebClient client = new WebClient();
				Stream stream = client.OpenRead(url);
				// A missing header converts to 0 and counts as failure, so the reply must declare
				// a nonzero length.
				int downloadsize = Convert.ToInt32(client.ResponseHeaders["Content-Length"]);
				if (downloadsize == 0)
					throw new Exception("Content-Length == 0 or no content length");

				byte[] d = new byte[downloadsize];
				int totalDownloaded = 0;
				byte[] buffer = new byte[1024];
				int downloaded = 0;
				do
				{
					downloaded = stream.Read(buffer, 0, buffer.Length);
					// The array is sized from Content-Length; a longer body makes Array.Copy
					// throw, and every exception ends in false.
					System.Array.Copy(buffer, 0, d, totalDownloaded, downloaded);
					totalDownloaded += downloaded;
				} while (downloaded > 0);

				stream.Close();
				output = d;
				return true;
			}
			catch (Exception)
			{

			}
			return false;
		}
    }
}
