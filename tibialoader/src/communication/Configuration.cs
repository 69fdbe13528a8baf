/*
 * Holds the loader's settings as static fields with built-in defaults, loads them from a flat XML
 * file and writes them back only when marked as changed. LoadFromXML matches every element by
 * name, so element order and nesting do not matter. Code that changes a setting must set dirty, or
 * SaveIfNeeded will not write config.xml. dllpath is neither loaded nor saved here.
 */
using System.Windows;
using System.Windows.Forms;
using System.IO;
using System.Xml;

namespace communication
{
    class Configuration
    {
        static public bool show_wizard = true;
        static public bool register_protocol = true;
        static public bool autoupdate = true;
        public static string tibia_arguments = "";
        public static bool multiclient = true;

        static public string dllpath = "";

        static public bool dirty = false;

        static public void LoadFromXML(string path)
        {
            // A non-numeric value makes XmlConvert throw; the empty catch then stops loading,
            // keeping the settings read so far and the defaults for the rest.
            try
            {
                XmlTextReader reader = new XmlTextReader(path);
                // With no resolver the reader does not fetch external DTDs or entities that the
                // file references.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "showwizard")
                        {
                            // A 0 turns showwizard off, but any other number leaves the current
                            // value, so loading can only clear this flag and the next two;
                            // multiclient instead takes both values.
                            if (XmlConvert.ToInt32(reader.ReadString()) == 0)
                                show_wizard = false;
                        }
                        else if (reader.Name == "register_protocol")
                        {
                            if (XmlConvert.ToInt32(reader.ReadString()) == 0)
                                register_protocol = false;
                        }
                        else if (reader.Name == "autoupdate")
                        {
                            if (XmlConvert.ToInt32(reader.ReadString()) == 0)
                                autoupdate = false;
                        }
                        else if (reader.Name == "tibia_arguments")
                            tibia_arguments = reader.ReadString();
                        else if (reader.Name == "multiclient")
                            multiclient = (XmlConvert.ToInt32(reader.ReadString()) != 0);
                    }
                }
                reader.Close();
            }
            catch
            {}
        }

        static void SaveToXML(string path)
        {
            using (var sfw = new SafeFileWriter(path))
            {
                // When SafeFileWriter exposes a WriterException, a message box names the file and
                // nothing is written.
                if (sfw.WriterException != null)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("Cannot write {0}: {1}", "config.xml", sfw.WriterException));
                    return;
                }

                StreamWriter writer = sfw.Writer;

                // The output is one config root with one line per setting, using the element names
                // LoadFromXML matches, e.g. <showwizard>1</showwizard>.
                writer.WriteLine("<config>");

                SaveVariable(writer, "showwizard", show_wizard);
                SaveVariable(writer, "register_protocol", register_protocol);
                SaveVariable(writer, "autoupdate", autoupdate);
                SaveVariable(writer, "tibia_arguments", tibia_arguments);
                SaveVariable(writer, "multiclient", multiclient);

                writer.WriteLine("</config>");
            }
        }

        static public void SaveIfNeeded()
        {
            if (dirty)
            {
                // The path is relative, so the file lands in the current working directory.
                SaveToXML("config.xml");
                dirty = false;
            }
        }

        #region Variables Saving

        static void SaveVariable(StreamWriter writer, string name, bool var)
        {
            // Booleans are stored as 1 or 0, matching the numeric parse in LoadFromXML.
            writer.Write( "<" + name + ">");
            if(var == true)
                writer.Write("1");
            else
                writer.Write("0");
            writer.WriteLine("</" + name + ">");
        }
        static void SaveVariable(StreamWriter writer, string name, int var)
        {
            writer.Write("<" + name + ">");
            writer.Write(var.ToString());
            writer.WriteLine("</" + name + ">");
        }
        static void SaveVariable(StreamWriter writer, string name, string var)
        {
            writer.Write("<" + name + ">");
            // Escaping turns characters such as < and & into entities, e.g. a<b is written as
            // a&lt;b, which ReadString decodes back on load.
            writer.Write(System.Security.SecurityElement.Escape(var));
            writer.WriteLine("</" + name + ">");
        }

        #endregion

    }
}
