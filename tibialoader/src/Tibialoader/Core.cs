using System;
using System.Xml;
using controls;

namespace Tibialoader.Core
{
    // The client list (clients.xml): only its version is read here.
    public static class ipchanger
    {
        public static int XMLVersion = 0;

        public static void LoadXML(string path)
        {
            XmlTextReader reader = new XmlTextReader(path);
            reader.XmlResolver = null;
            reader.MoveToContent();
            XMLVersion = Convert.ToInt32(reader.GetAttribute("ver"));
            reader.Close();
        }
    }

    // The software list of the main window.
    public static class softwareform
    {
        public static SoftwareList slist;
    }
}
