/*
 * Plain data struct holding a name, IP, port, version number and default client settings and
 * minimap for one entry.
 */
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;
using communication;


namespace Tibialoader
{
    public struct FavItem
    {
        public string name;
        public string ip;
        public int port;
        public int ver;
        public string config; //default client settings
        public string automap; //default minimap
    }
} 
