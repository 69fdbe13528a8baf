using System.IO;

namespace tools
{
    public static class io
    {
        // Copies a folder with its files and subfolders, overwriting what is there.
        public static void copyDirectory(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                copyDirectory(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
