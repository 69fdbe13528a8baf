using System;
using System.IO;
using System.IO.Compression;

class Zip
{
    //unzips a zipped file (string) and copies the result to given path (string)
    //returns true if operation succeeded
    public static bool Unzip(string filename, string path)
    {
        if (!File.Exists(filename))
            return false;

        try
        {
            // Fails if any entry already exists under path; every exception is logged and returned
            // as false.
            ZipFile.ExtractToDirectory(filename, path);
            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine("Exception during file extract: {0}", e);
            return false;
        }
    }
}
