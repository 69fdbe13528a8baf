/*
 * Holds one downloadable update and saves its file into the updates subfolder of the startup
 * directory, either on the calling thread or on a new worker thread. DownloadWorker moves
 * install_state through connecting and downloading to downloaded. It ends at none after a
 * cancellation, or at error on any exception. While reading it updates download_percent and
 * download_speed. Progress reaches the UI only through the refresher delegate, which CallRefresh
 * invokes when it is set. CancelDownload sets a flag that the read loop checks after each chunk.
 */
using System;

using System.Threading;
using System.Net;
using System.IO;

namespace controls
{
	public enum UpdateType { }

	public class UpdateEnity
	{
		public string displayname;
		public string name;
		public string desc;
		public string path;
		public string webpath;
		public int download_percent;
		public DownloadError download_error;
		public InstallState install_state;
		public int download_speed;
		bool force_stop;

		public Thread downloadthread;

		public delegate void RefreshWindow(UpdateEnity app);
		public RefreshWindow refresher;

		public bool wantit;
		public bool Finished;

		public UpdateType type;

		public bool engine_reload;
		public bool engine_restart = true;


		public UpdateEnity(string _name, string _desc, string _url, string _path)
		{
			name = _name;
			displayname = _name;
			desc = _desc;
			webpath = _url;
			path = _path;
			download_percent = 0;
			install_state = InstallState.none;
			force_stop = false;
			wantit = true;

		}

		public bool Remove()
		{
			System.IO.Directory.Delete(path, true);
			return true;
		}

		/// <summary>
		/// Progress is reset first; in threaded mode nothing starts and false is returned while a
		/// previous worker thread is still alive.
		/// </summary>
		public bool Download(bool threaded)
		{
			download_percent = 0;
			download_error = DownloadError.none;
			if (threaded)
			{
				if (downloadthread == null || !downloadthread.IsAlive)
				{
					downloadthread = new Thread(DownloadWorker);
					downloadthread.Start();
					return true;
				}
				return false;
			}
			else
			{
				DownloadWorker();
				return true;
			}
		}

		void DownloadWorker()
		{


			try
			{
				Console.WriteLine(name + " connecting");
				install_state = InstallState.connecting;
				WebClient client = new WebClient();
				string url = this.webpath;
				if (url.ToLower().StartsWith("http://"))
				{
					url = "https://" + url.Substring("http://".Length);
				}
				else if (!url.ToLower().StartsWith("https://"))
				{
					url = "https://" + url;
				}
				Stream stream = client.OpenRead(url);


				FileStream writestream = new FileStream(System.Windows.Forms.Application.StartupPath + @"\updates\" + this.path, FileMode.Create);
				DateTime timestamp = DateTime.Now;
				
				int downloadsize = Convert.ToInt32(client.ResponseHeaders["Content-Length"]);
				
				int downloaded = 0;
				byte[] buffer = new byte[1000*10];
				this.install_state = InstallState.downloading;
				int dlbuffer = 0;
				do
				{ 
					dlbuffer = stream.Read(buffer, 0, buffer.Length);
					writestream.Write(buffer, 0, dlbuffer);
					downloaded += dlbuffer;

					DateTime now = DateTime.Now;
					TimeSpan diff = now.Subtract(timestamp);
					if (diff.TotalSeconds >= 1.0)
					{
						// Average kB/s since the start, with the seconds truncated to whole
						// numbers: 250000 bytes after 2.4 seconds gives 250000 / 2 / 1000 = 125.
						download_speed = downloaded / (int)System.DateTime.Now.Subtract(timestamp).TotalSeconds / 1000;
						CallRefresh();
					}
					// A missing Content-Length converts to 0, so the percent stays 0 and the loop
					// runs until a read returns 0 bytes; the long product keeps downloaded*100
					// from overflowing int.
					if (downloadsize > 0)
						download_percent = (int)((long)downloaded * 100 / downloadsize);
				} while ((downloadsize == 0 || downloaded < downloadsize) && !force_stop && dlbuffer>0);
				writestream.Close();
				stream.Close();
			}
			catch (Exception)
			{
				this.download_error = DownloadError.unknown;
				install_state = InstallState.error;
				return;
			}
			this.install_state = force_stop ? InstallState.none : InstallState.downloaded;
			force_stop = false;
			CallRefresh();
		}

		public void CallRefresh()
		{
			if(refresher!=null)
				refresher(this);
		}

		public void CancelDownload()
		{
			force_stop = true;
		}
	}
}
