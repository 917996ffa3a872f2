using System;
using System.Windows.Forms;
using Autodesk.REX.Framework;

namespace REX.Common
{
    //! \class REXLibrary REXLibrary.cs "REX.Common.REXLibrary.cs"
    //! \brief Class with common system like function
    internal static class REXLibrary
    {
        //! \brief Return Process Architecture
        public static REXEnums.ProcessArchitecture GetProcessArchitectureByEnum()
        {
            // Pointer size identifies the process bitness: 4 bytes is x86, 8 bytes is x64.
            if (IntPtr.Size == 4)
                return REXEnums.ProcessArchitecture.x86;

            if (IntPtr.Size == 8)
                return REXEnums.ProcessArchitecture.x64;

            return REXEnums.ProcessArchitecture.Other;
        }

        //! \brief Return Process Architecture
        public static string GetProcessArchitecture()
        {
            REXEnums.ProcessArchitecture oPA = GetProcessArchitectureByEnum();

            if (oPA == REXEnums.ProcessArchitecture.Other)
                return "";

            if (oPA == REXEnums.ProcessArchitecture.x64)
                return "x64";

            if (oPA == REXEnums.ProcessArchitecture.x86)
                return "x86";

            return "";
        }

        //! \brief Show main window of current application
        //! \param Redraw True to redraw main window
		public static void ActivateMainWindow(bool Redraw)
		{
            System.IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            Win32.User32.SetForegroundWindow(handle);

            if (Redraw)
                RedrawMainWindow();
		}

        //! \brief Redraw main window of current application
        public static void RedrawMainWindow()
        {
            System.IntPtr handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            // No update rectangle and no region: the whole client area is invalidated, with
            // all-children, update-now and invalidate flags.
            Win32.User32.RedrawWindow(handle, IntPtr.Zero, IntPtr.Zero, (uint)Win32.User32.RedrawWindowFlags.RDW_ALLCHILDREN | (uint)Win32.User32.RedrawWindowFlags.RDW_UPDATENOW | (uint)Win32.User32.RedrawWindowFlags.RDW_INVALIDATE);
        }

        //! \brief Modal loop to short semaphore by current application
        //! \param Semaphore External variable to control the locker
        //! \param SleepTime Sleep time for cycles
        //! \param CriticalTime Critical time before exit from cycle
        //! \remarks External variable "Semaphore" should change from outside by some event to break a locker
        //! \retval Return False when exceed the critical time, otherwise returns True.
        public static bool ModalLoop(ref bool Semaphore, int SleepTime, long CriticalTime)
        {
            // Pumps the message loop until the Semaphore flag is set elsewhere. It returns false
            // after CriticalTime milliseconds; zero or less waits with no limit.
            bool bResult = true;
            System.Diagnostics.Stopwatch watch = null;

            if (CriticalTime > 0)
            {
                watch = new System.Diagnostics.Stopwatch();
                watch.Start();
            }

            while (!Semaphore)
            {
                // DoEvents lets UI events flip Semaphore, but it also re-enters other handlers.
                Application.DoEvents();

                if (SleepTime > 0)
                    System.Threading.Thread.Sleep(SleepTime);

                if (CriticalTime > 0)
                {
                    if (watch.ElapsedMilliseconds > CriticalTime)
                    {
                        bResult = false;
                        break;
                    }
                }
            }

            if ((CriticalTime > 0) && (watch != null))
                watch.Stop();

            return bResult;
        }

        //! \brief Modal loop to short semaphore by current application
        //! \param Semaphore External variable to control the locker
        //! \remarks External variable "Semaphore" should change from outside by some event to break a locker
        public static void ModalLoop(ref bool Semaphore)
        {
            // Polls every 100 ms and gives up after 20 s; the timeout result is discarded.
            ModalLoop(ref Semaphore, 100, 20000);
        }

        //! \brief Return parent window for current session
        public static System.Windows.Forms.IWin32Window GetMainWindowForParent()
        {
            return GetMainWindowForParent(null);
        }

        //! \brief Return parent window for specific session
        public static System.Windows.Forms.IWin32Window GetMainWindowForParent(REXContext Context)
        {
            // track down the main window
            System.IntPtr handle = IntPtr.Zero;

            // Parent order: REX_ParentCurrent, then REX_Parent, then Context.Control.Parent. A
            // reference that is an IWin32Window returns immediately without the IsWindow check.
            if (Context != null)
            {
                object Ref = null;

                Context.Control.References.TryGetValue("REX_ParentCurrent", out Ref);

                if (Ref != null)
                {
                    if (Ref is System.Windows.Forms.IWin32Window)
                        return (System.Windows.Forms.IWin32Window)Ref;

                    if (Ref is System.IntPtr)
                        handle = (IntPtr)Ref;
                }

                // A stale or zero handle moves the search to the next source.
                if ((handle == IntPtr.Zero) || (!Win32.User32.IsWindow(handle)))
                {
                    Context.Control.References.TryGetValue("REX_Parent", out Ref);

                    if (Ref != null)
                    {
                        if (Ref is System.Windows.Forms.IWin32Window)
                            return (System.Windows.Forms.IWin32Window)Ref;

                        if (Ref is System.IntPtr)
                            handle = (IntPtr)Ref;
                    }
                }

                if (Context.Control.Parent != null)
                {
                    if ((handle == IntPtr.Zero) || (!Win32.User32.IsWindow(handle)))
                        if (Context.Control.Parent is System.Windows.Forms.IWin32Window)
                            handle = ((System.Windows.Forms.IWin32Window)Context.Control.Parent).Handle;
                }
            }

            // An invalid handle becomes zero, so HWnd wraps no owner rather than a dead window.
            if ((handle == IntPtr.Zero) || (!Win32.User32.IsWindow(handle)))
                handle = IntPtr.Zero;

            return new HWnd(handle);
        }

        // internal delegate
        private delegate void EmptyDelegate();
	}
}
