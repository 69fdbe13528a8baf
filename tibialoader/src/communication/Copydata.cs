/*
 * Sends a string to another window as a WM_COPYDATA message, copying the text into unmanaged ANSI
 * memory and marshalling the descriptor struct for the call.
 */
using System;
using System.Runtime.InteropServices;

namespace communication
{
    class Copydata
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam);
        public struct COPYDATA
        {
	        public uint dwData;
	        public uint cbData;
	        public IntPtr lpData;
        }
	
        public static void SendWMData(IntPtr hwnd, string argData)
        {
            COPYDATA cd = new COPYDATA();

            cd.dwData = 0;
            // The extra byte counts the terminating null that StringToHGlobalAnsi appends.
            cd.cbData = (uint)(argData.Length + 1);
            cd.lpData = Marshal.StringToHGlobalAnsi(argData);

            // SENDING THE STRUCT
            IntPtr ip = Marshal.AllocHGlobal(Marshal.SizeOf(cd));
            Marshal.StructureToPtr(cd, ip, true );
            const uint WM_COPYDATA =0x4A;
            SendMessage(hwnd, WM_COPYDATA, 0, ip);
            // SendMessage returns only after the target window has handled the message, so both
            // unmanaged blocks can be freed here.
            Marshal.FreeHGlobal(ip);
            Marshal.FreeHGlobal(cd.lpData);
        }
    }
}
