/*
 * Tests the updater's window look, fetching the list of updates, a failed fetch, installing only
 * the chosen entries, and skipping a cancelled one. Apart from the look test, each test goes
 * through Fetch, which sets the versions on a new form and runs netupdater.FetchUpdates on the
 * calling thread. Results are read back from the static Core.state and Core.updatelist and from
 * the form's status label. The tests work on files such as clients.xml and apps.xml in the
 * program's folder.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using controls;
using tibia_gui;
using updater;
using Xunit;


// The updater's jobs against the stand-in update server (UPDATE_PATH), in the updater's own
// folder: this program's, as tests.exe runs beside updater.exe.
public class UpdaterTests
{
    /// <summary>
    /// FetchUpdates takes no arguments, so the versions must be set on the form before it runs.
    /// </summary>
    static MainUpdater Fetch(int clients, int apps, int engine)
    {
        MainUpdater form = new MainUpdater();
        form.version_clients = clients;
        form.version_apps = apps;
        form.version_engine = engine;
        netupdater.FetchUpdates();
        return form;
    }

    static string Status(Form form)
    {
        // The label is looked up by its name, "statuslbl". The indexer returns null for an unknown
        // name, and then .Text throws.
        return form.Controls["statuslbl"].Text;
    }

    [Fact]
    public void WindowAndBarsHaveTheTibiaLook()
    {
        MainUpdater form = new MainUpdater();
        Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
        Assert.Same(TGraphics.background, form.BackgroundImage);

        // The bar is 100 wide and drawn at 50 percent, so the fill is 50 pixels. Pixel 30
        // therefore lies in the blue part and pixel 70 in the empty track.
        Bitmap b = new Bitmap(100, 10);
        using (Graphics g = Graphics.FromImage(b))
            new TBar(100).Draw(g, 0, 0, 50);
        Assert.Equal(TGraphics.blue_bar.GetPixel(0, 0), b.GetPixel(30, 5));
        Assert.Equal(TGraphics.empty_bar.GetPixel(0, 0), b.GetPixel(70, 5));
    }

    [Fact]
    public void FetchListsNewerEntriesButNoneOutsideTheFolder()
    {
        MainUpdater form = Fetch(5, 2, 9);
        Assert.Equal(UpdateState.Waiting, Core.state);
        Assert.Equal("Fetched new updates.", Status(form));
        // The entries are sorted so the check does not depend on the order of the list.
        Assert.Equal(new[] { "Clients list", "Loader data", "Software list" }, Core.updatelist.Items.Select(i => i.name).OrderBy(n => n));
        Assert.Equal("Not installed (yet)", Core.updatelist.GetUpdateStatus(Core.updatelist.GetItem("Loader data")));

        // Versions 6 and 3 equal the ver values of the server's clients.xml and apps.xml, as the
        // download test shows. So nothing is listed and the status reports no new updates.
        form = Fetch(6, 3, 9);
        Assert.Empty(Core.updatelist.Items);
        Assert.Equal("No new updates.", Status(form));
    }

    [Fact]
    public void FailedFetchIsTold()
    {
        FieldInfo path = typeof(netupdater).GetField("update_path", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = path.GetValue(null);
        // Port 1 on the local machine is expected to refuse connections.
        path.SetValue(null, "https://localhost:1/update/ask.php");
        try
        {
            MainUpdater form = Fetch(5, 2, 9);
            Assert.Equal(UpdateState.FetchingError, Core.state);
            Assert.Equal("Fetching failed. Try again later.", Status(form));
        }
        finally
        {
            path.SetValue(null, saved);
        }
    }

    [Fact]
    public void DownloadInstallsTheChosenEntriesOnly()
    {
        string folder = Application.StartupPath;
        // Deleting loader_data.txt first lets its absence at the end show that the unchosen entry
        // was not installed.
        File.Delete(Path.Combine(folder, "loader_data.txt"));
        MainUpdater form = Fetch(5, 2, 9);
        Core.updatelist.GetItem("Loader data").wantit = false;
        // The loader has closed before the lists' reload is asked of it.
        Process loader = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false });
        loader.WaitForExit();
        form.changer_pid = loader.Id;

        netupdater.DownloadUpdates();

        Assert.Equal(UpdateState.Done, Core.state);
        Assert.Equal("Done.", Status(form));
        // These are the server's list versions, which shows that both chosen entries were
        // installed.
        Assert.Contains("ver=\"6\"", File.ReadAllText(Path.Combine(folder, "clients.xml")));
        Assert.Contains("ver=\"3\"", File.ReadAllText(Path.Combine(folder, "apps.xml")));
        Assert.Equal(InstallState.done, Core.updatelist.GetItem("Software list").install_state);
        Assert.False(File.Exists(Path.Combine(folder, "loader_data.txt")));
        // No updates folder may be left once installing is done.
        Assert.False(Directory.Exists(Path.Combine(folder, "updates")));
    }

    [Fact]
    public void CancelledDownloadIsNotInstalled()
    {
        Fetch(5, 2, 9);
        Core.updatelist.GetItem("Software list").wantit = false;
        Core.updatelist.GetItem("Loader data").wantit = false;
        // The download is cancelled before DownloadUpdates runs, and the other two entries are
        // unchosen, so nothing should be installed.
        Core.updatelist.GetItem("Clients list").CancelDownload();

        netupdater.DownloadUpdates();

        Assert.Equal(InstallState.none, Core.updatelist.GetItem("Clients list").install_state);
    }
}
