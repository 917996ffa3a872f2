using System;
using System.Runtime.InteropServices;

namespace Win32
{
	/// <summary>
	/// The user32.dll calls used by FormHook and REXLibrary. MSG keeps the native layout, because
	/// FormHook reads and writes its fields by offset.
	/// </summary>
	public class User32
	{
		public static readonly IntPtr HWND_BOTTOM = new IntPtr(1);

		public enum HookType
		{
			WH_GETMESSAGE = 3
		}

		[Flags]
		public enum RedrawWindowFlags : uint
		{
			RDW_INVALIDATE = 0x0001,
			RDW_ALLCHILDREN = 0x0080,
			RDW_UPDATENOW = 0x0100
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct MSG
		{
			public IntPtr hwnd;
			public int Msg;
			public IntPtr wParam;
			public IntPtr lParam;
			public int time;
			public int ptX;
			public int ptY;
		}

		[DllImport("user32.dll")]
		public static extern bool IsWindow(IntPtr hWnd);

		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

		// IntPtr.Zero as the update rectangle redraws the whole window.
		[DllImport("user32.dll")]
		public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int IsDialogMessage(IntPtr hDlg, IntPtr lpMsg);

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);
	}
}
