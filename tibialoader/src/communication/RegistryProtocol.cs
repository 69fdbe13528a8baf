/*
 * Manages an otserv URL scheme under HKEY_CLASSES_ROOT, so that links of that form start this
 * executable with the link as its argument. It also parses such links into address, port and
 * version. UpdateProtocol re-registers when the stored command is missing or names another
 * executable path. Registry errors are caught and either ignored or reported as false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Forms;

namespace communication
{
    class RegistryProtocol
    {
        static public void RegisterProtocol()
        {
            try
            {
                RegistryKey key = Registry.ClassesRoot.CreateSubKey("OTSERV\\");
                key.SetValue("", "URL:Open Tibia Server");
                key.SetValue("EditFlags", 0x00000002);
                key.SetValue("Source Filter", "");
                // An empty URL Protocol value is what marks the key as a URL scheme for the shell.
                key.SetValue("URL Protocol", "");

                key = Registry.ClassesRoot.CreateSubKey("OTSERV\\shell\\open\\command");
                // The shell replaces %1 with the full link.
                key.SetValue("", Application.ExecutablePath + " %1");
            }
            catch { }
        }

        static public bool IsProtocolRegistered()
        {
            try
            {
                // Only the root key is checked, so a stale command path still counts as
                // registered.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("OTSERV\\");
                if (key != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        static public void UpdateProtocol()
        {
            bool reg = false;

            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("OTSERV\\shell\\open\\command");
                if (key != null)
                {
                    // Protocol registered
                    if ((string)key.GetValue("") != Application.ExecutablePath + " %1")
                    {
                        Console.WriteLine("Re-registering protocol.");
                        reg = true;
                    }
                }
                else
                    reg = true;
            }
            catch
            {
                return;
            }
            if (reg)
                RegisterProtocol();
        }


        static public void UnregisterProtocol()
        {
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree("OTSERV\\");
            }
            catch { }
        }

        static public bool GetData(string param, out ProtocolStuff s)
        {
            s = new ProtocolStuff();

            param = param.Remove(0, "otserv://".Length);

            string[] args = param.Split(new char[] { '/' });
            if (args.Length < 3)
                return false;

            // Parse
            try
            {
                s.ip = args[0];
                s.port = Convert.ToInt32(args[1]);
                s.ver = Convert.ToInt32(args[2]);
            }
            catch { return false; }

            return true;
        }
    }
}
