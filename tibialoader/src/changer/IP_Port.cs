/*
 * Plain struct pairing two IntPtr values named ip and port.
 */
using System;
using System.Windows.Forms;

using Tibialoader;

namespace changer
{
    public struct IP_Port
    {
        public IntPtr ip;
        public IntPtr port;
    }
}
