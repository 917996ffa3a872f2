using System;
using System.Runtime.InteropServices;

namespace Win32
{
	/// <summary>
	/// A Windows hook of one type on the calling thread. HookInvoked is raised for every call of
	/// the hook; the delegate handed to Windows is kept alive while the hook is installed.
	/// </summary>
	public class LocalWindowsHook
	{
		public class HookEventArgs : EventArgs
		{
			public int HookCode;
			public IntPtr wParam;
			public IntPtr lParam;
		}

		public delegate void HookEventHandler(object sender, HookEventArgs e);
		public event HookEventHandler HookInvoked;

		private delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SetWindowsHookEx(User32.HookType idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

		[DllImport("user32.dll")]
		private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		private static extern bool UnhookWindowsHookEx(IntPtr hhk);

		private User32.HookType HookTypeVal;
		private HookProc HookProcRef;
		private IntPtr HookHandle = IntPtr.Zero;

		public LocalWindowsHook(User32.HookType hook)
		{
			HookTypeVal = hook;
			HookProcRef = new HookProc(CoreHookProc);
		}

		public void Install()
		{
			if (HookHandle == IntPtr.Zero)
				HookHandle = SetWindowsHookEx(HookTypeVal, HookProcRef, IntPtr.Zero, AppDomain.GetCurrentThreadId());
		}

		public void Uninstall()
		{
			if (HookHandle != IntPtr.Zero)
			{
				UnhookWindowsHookEx(HookHandle);
				HookHandle = IntPtr.Zero;
			}
		}

		private IntPtr CoreHookProc(int code, IntPtr wParam, IntPtr lParam)
		{
			if (HookInvoked != null)
				HookInvoked(this, new HookEventArgs { HookCode = code, wParam = wParam, lParam = lParam });

			return CallNextHookEx(HookHandle, code, wParam, lParam);
		}
	}
}
