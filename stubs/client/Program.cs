// Stand-in for the game client, which can't be had here. Started, it records its arguments
// and working folder in launch.log in that folder, so that a launch by the loader can be seen.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(Environment.CurrentDirectory, "launch.log"),
            "args: " + string.Join(" ", args) + Environment.NewLine + "folder: " + Environment.CurrentDirectory + Environment.NewLine);
    }
}
