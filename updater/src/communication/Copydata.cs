/*
 * Sends a string to another window as an ANSI buffer wrapped in a COPYDATA struct, passed by
 * pointer through SendMessage.
 */
using System;
using System.Runtime.InteropServices;

namespace communication
{

	internal class Copydata
	{

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, int wParam, IntPtr lParam);

		public struct COPYDATA
		{
			public UInt32 dwData;
			public UInt32 cbData;
			public IntPtr lpData;
		}

		public static void SendWMData(IntPtr hwnd, string argData)
		{
			COPYDATA cds = new COPYDATA();
			cds.dwData = 0;
			// One byte per character plus the terminator, so "reloadxml" gives 10.
			cds.cbData = ((uint)argData.Length + 1);
			cds.lpData = Marshal.StringToHGlobalAnsi(argData);

			IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
			Marshal.StructureToPtr(cds, data, true);
			SendMessage(hwnd, 0x4A, 0, data);
			// Both buffers are freed only after SendMessage returns, because the receiver reads
			// them during the call.
			Marshal.FreeHGlobal(data);
			Marshal.FreeHGlobal(cds.lpData);
		}

	}
}
