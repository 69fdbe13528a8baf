/*
 * Tests the loader's update check, configuration file, otserv protocol registration, link parsing,
 * client download and disc install, all through the loader's own static classes and against the
 * server named by UPDATE_PATH. Where a test changes update_path or the current directory, a
 * finally block puts the old value back, so later tests are not affected. Started finds a launched
 * program by scanning the command lines under /proc, so the process checks need a /proc file
 * system. TempFolder gives each test a fresh folder, and LoadList writes an apps.xml with one
 * client entry into such a folder.
 */
extern alias loader;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using loader::communication;
using loader::controls;
using loader::Tibialoader.Core;
using Xunit;

// The loader's jobs through its own classes, against the stand-in update server (UPDATE_PATH).
public class LoaderTests
{
    /// <summary>
    /// This program's folder, from which the tests take updater.exe and tibia.exe.
    /// </summary>
    static readonly string Folder = Application.StartupPath;
    static readonly string Server = new Uri(Environment.GetEnvironmentVariable("UPDATE_PATH")).GetLeftPart(UriPartial.Authority);

    // The process whose command line holds argument, waited for up to ten seconds.
    static Process Started(string argument, int seconds = 10)
    {
        // The loop polls five times a second: seconds * 5 passes of 200 ms each, so the default of
        // 10 gives 50 tries.
        for (int i = 0; i < seconds * 5; i++)
        {
            // Each numeric folder under /proc is one process. Names such as "self" fail the
            // TryParse below and are skipped.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                string[] cmdline;
                // cmdline holds the arguments separated by NUL bytes. A process that ends between
                // the listing and the read makes the read throw, and it is skipped.
                try { cmdline = File.ReadAllText(dir + "/cmdline").Split('\0'); } catch { continue; }
                // Contains compares whole arguments, so the argument must reach the process as a
                // single word, such as "5;2;9;1234".
                if (int.TryParse(Path.GetFileName(dir), out pid) && cmdline.Contains(argument))
                    return Process.GetProcessById(pid);
            }
            Thread.Sleep(200);
        }
        // null means that no such process appeared within the time.
        return null;
    }

    /// <summary>
    /// Sets the versions the loader reports (5 for the clients list, 2 for the software list) and
    /// runs the update check on this thread. It then returns the argument the updater should get:
    /// those versions, 9, and this process's id.
    /// </summary>
    static string CheckForUpdates()
    {
        ipchanger.XMLVersion = 5;
        // The list must exist before its XMLVersion can be set. An unshown ListBox serves as its
        // view.
        softwareform.slist = new SoftwareList(new ListBox());
        softwareform.slist.XMLVersion = 2;
        Autoupdater.CheckForUpdates();
        return "5;2;9;" + Process.GetCurrentProcess().Id;
    }

    static string TempFolder()
    {
        // The GUID in "N" form gives a new folder on each call. Nothing removes these folders
        // afterwards.
        string dir = Path.Combine(Path.GetTempPath(), "loadertest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void UpdateCheckStartsTheUpdaterWithTheLoadersVersions()
    {
        string args = CheckForUpdates();
        // The test passes only if the check started a process with exactly that argument. The
        // process is then killed so it does not stay open.
        Process updater = Started(args);
        Assert.NotNull(updater);
        updater.Kill();
    }

    [Fact]
    public void UpdateCheckDownloadsANewerUpdaterFirst()
    {
        string path = Path.Combine(Folder, "updater.exe");
        File.Move(path, path + ".old");
        try
        {
            string args = CheckForUpdates();
            Assert.True(File.Exists(path));
            Process updater = Started(args);
            Assert.NotNull(updater);
            updater.Kill();
        }
        finally
        {
            // This runs even when an assertion failed. File.Delete does not throw if the download
            // never happened, so the original is always moved back.
            File.Delete(path);
            File.Move(path + ".old", path);
        }
    }

    [Fact]
    public void UpdateCheckWithTheServerDownStartsNothing()
    {
        // update_path is private and static, so it is reached by reflection. If the field is
        // renamed, GetField returns null and SetValue throws.
        FieldInfo path = typeof(Autoupdater).GetField("update_path", BindingFlags.NonPublic | BindingFlags.Static);
        object saved = path.GetValue(null);
        // Port 1 on the local machine is expected to refuse connections, so the check cannot reach
        // a server.
        path.SetValue(null, "https://localhost:1/update/ask.php");
        try
        {
            // Two seconds are enough, because any start of the updater would already have happened
            // before CheckForUpdates returned.
            Assert.Null(Started(CheckForUpdates(), 2));
        }
        finally
        {
            path.SetValue(null, saved);
        }
    }

    [Fact]
    public void ConfigurationIsSavedAndReadBack()
    {
        string saved = Environment.CurrentDirectory;
        // Configuration uses the relative name config.xml, so the test works in an empty folder
        // and restores the old directory in finally.
        Environment.CurrentDirectory = TempFolder();
        try
        {
            Configuration.show_wizard = false;
            Configuration.autoupdate = false;
            Configuration.tibia_arguments = "-console";
            // The save is requested through dirty, and afterwards the flag must be cleared.
            Configuration.dirty = true;
            Configuration.SaveIfNeeded();
            Assert.False(Configuration.dirty);

            // These are the opposites of the saved values, so the checks below prove that
            // LoadFromXML took the values from the file.
            Configuration.show_wizard = true;
            Configuration.autoupdate = true;
            Configuration.tibia_arguments = "";
            Configuration.LoadFromXML("config.xml");
            Assert.False(Configuration.show_wizard);
            Assert.False(Configuration.autoupdate);
            Assert.Equal("-console", Configuration.tibia_arguments);

            // Elements with no whitespace between them.
            File.WriteAllText("config.xml", "<config><showwizard>1</showwizard><autoupdate>0</autoupdate></config>");
            // The file written above has no tibia_arguments element, and only autoupdate is
            // checked.
            Configuration.autoupdate = true;
            Configuration.LoadFromXML("config.xml");
            Assert.False(Configuration.autoupdate);
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    [Fact]
    public void ProtocolIsRegisteredKeptInLineAndUnregistered()
    {
        // The open command must be this program's path followed by %1, the placeholder that
        // receives the link.
        string command = Application.ExecutablePath + " %1";
        // Starting unregistered keeps the test independent of earlier runs.
        RegistryProtocol.UnregisterProtocol();
        Assert.False(RegistryProtocol.IsProtocolRegistered());

        RegistryProtocol.UpdateProtocol();
        // The command is the default value ("") of OTSERV\shell\open\command under
        // HKEY_CLASSES_ROOT.
        Assert.Equal(command, Registry.ClassesRoot.OpenSubKey("OTSERV\\shell\\open\\command").GetValue(""));

        // A command for another program is written directly, so UpdateProtocol must replace an
        // existing wrong value, not only fill in a missing key.
        Registry.ClassesRoot.CreateSubKey("OTSERV\\shell\\open\\command").SetValue("", "elsewhere.exe %1");
        RegistryProtocol.UpdateProtocol();
        Assert.Equal(command, Registry.ClassesRoot.OpenSubKey("OTSERV\\shell\\open\\command").GetValue(""));

        RegistryProtocol.UnregisterProtocol();
        Assert.False(RegistryProtocol.IsProtocolRegistered());
    }

    [Fact]
    public void LinksAreParsed()
    {
        ProtocolStuff s;
        Assert.True(RegistryProtocol.GetData("otserv://127.0.0.1/7171/860", out s));
        Assert.Equal("127.0.0.1", s.ip);
        Assert.Equal(7171, s.port);
        Assert.Equal(860, s.ver);
        // A link with too few parts returns false, and so does one whose port is not a number.
        Assert.False(RegistryProtocol.GetData("otserv://x", out s));
        Assert.False(RegistryProtocol.GetData("otserv://127.0.0.1/port/860", out s));
    }

    /// <summary>
    /// Builds a list from an apps.xml with ver 3 and one entry, tibia860, whose webpath is the
    /// server's tibia860.zip. It leaves the current directory in the new folder, so callers must
    /// restore it.
    /// </summary>
    static SoftwareList LoadList()
    {
        string dir = TempFolder();
        Environment.CurrentDirectory = dir;
        File.WriteAllText(Path.Combine(dir, "apps.xml"),
            "<apps ver=\"3\"><application name=\"tibia860\"><desc>Client 8.60</desc><webpath>" + Server + "/files/tibia860.zip</webpath></application></apps>");
        SoftwareList list = new SoftwareList(new ListBox());
        list.LoadXML(Path.Combine(dir, "apps.xml"));
        return list;
    }

    [Fact]
    public void ClientIsDownloadedUnpackedAndRemoved()
    {
        string saved = Environment.CurrentDirectory;
        try
        {
            SoftwareList list = LoadList();
            Assert.Equal(3, list.XMLVersion);
            SoftwareApp app = list.GetItem("tibia860");
            Assert.Equal(Server + "/files/tibia860.zip", app.webpath);
            Assert.Equal("Not installed", list.GetAppStatus(app));

            app.Download();
            // Download runs on downloadthread. Join waits for it so the checks below see the
            // finished files.
            app.downloadthread.Join();
            Assert.True(app.IsDownloaded());
            Assert.Equal("Installed", list.GetAppStatus(app));

            // Remove is checked right away, so it must be done by the time it returns.
            app.Remove();
            Assert.False(app.IsDownloaded());
            Assert.Equal("Not installed", list.GetAppStatus(app));

            // A server that sends no Content-Length.
            app.webpath += "?nolength";
            // A second download of the same entry must also work after Remove.
            app.Download();
            app.downloadthread.Join();
            Assert.True(app.IsDownloaded());
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    [Fact]
    public void ClientIsInstalledFromDisc()
    {
        string saved = Environment.CurrentDirectory;
        try
        {
            SoftwareList list = LoadList();
            string disc = TempFolder();
            // An empty folder gives not_found.
            Assert.Equal(DiscInstallError.not_found, list.AddFromPath(Path.Combine(disc, "Tibia.exe")));

            File.Copy(Path.Combine(Folder, "tibia.exe"), Path.Combine(disc, "Tibia.exe"));
            // Tibia.exe alone is still not_found, because the .dat, .pic and .spr files must lie
            // beside it.
            Assert.Equal(DiscInstallError.not_found, list.AddFromPath(Path.Combine(disc, "Tibia.exe")));

            // Both spellings: AddFromPath looks for Tibia.*, SoftwareApp.IsDownloaded for tibia.*.
            foreach (string name in new[] { "Tibia.dat", "Tibia.pic", "Tibia.spr", "tibia.dat", "tibia.spr" })
                File.WriteAllText(Path.Combine(disc, name), name);
            File.Copy(Path.Combine(Folder, "tibia.exe"), Path.Combine(disc, "tibia.exe"));
            // With all files present, the version of the copied tibia.exe matches tibia860 on the
            // list, so the install succeeds.
            Assert.Equal(DiscInstallError.none, list.AddFromPath(Path.Combine(disc, "Tibia.exe")));
            Assert.True(list.GetItem("tibia860").IsDownloaded());
            // Adding the same client a second time is refused with already_installed.
            Assert.Equal(DiscInstallError.already_installed, list.AddFromPath(Path.Combine(disc, "Tibia.exe")));

            // updater.exe's version, 1.0.0.0, is no client on the list.
            File.Copy(Path.Combine(Folder, "updater.exe"), Path.Combine(disc, "Tibia.exe"), true);
            // Tibia.exe now holds updater.exe while the other files still match, so only the
            // version check fails.
            Assert.Equal(DiscInstallError.wrong_version, list.AddFromPath(Path.Combine(disc, "Tibia.exe")));
        }
        finally
        {
            Environment.CurrentDirectory = saved;
        }
    }

    [Fact]
    public void UnzipOfAMissingFileFails()
    {
        // Both folders are new and empty, so missing.zip does not exist. Unzip must return false
        // in that case rather than throw.
        Assert.False(loader::Zip.Unzip(Path.Combine(TempFolder(), "missing.zip"), TempFolder()));
    }
}
