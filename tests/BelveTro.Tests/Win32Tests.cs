/*
 * Tests of the Win32-facing parts of the framework that run without user32: the choice of parent
 * window, the key hook on a modal form, the HTML document server and the browser that loads the
 * note. Private members are reached by reflection where the behaviour has no public entry. Because
 * user32 calls throw here, a passing test also shows that its path made no such call.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using Autodesk.Revit.UI;
using REX.Common;
using Win32;
using Xunit;

namespace BelveTro.Tests
{
    // user32 has no entry points here: a call into it throws EntryPointNotFoundException.
    public class Win32Tests
    {
        [Fact]
        public void ParentWindow_TakesAReferenceFirst_AndWrapsAZeroHandleWithoutUser32()
        {
            REXContext context = new REXContext();
            HWnd parent = new HWnd(new IntPtr(7)), current = new HWnd(new IntPtr(8));

            // With only a zero handle as the current parent, a zero-handle window is returned
            // without calling user32.
            context.Control.References["REX_ParentCurrent"] = IntPtr.Zero;
            Assert.Equal(IntPtr.Zero, REXLibrary.GetMainWindowForParent(context).Handle);

            // A non-zero current parent wins over REX_Parent, and REX_Parent wins over a zero
            // current handle.
            context.Control.References["REX_Parent"] = parent;
            Assert.Same(parent, REXLibrary.GetMainWindowForParent(context));

            context.Control.References["REX_ParentCurrent"] = current;
            Assert.Same(current, REXLibrary.GetMainWindowForParent(context));
        }

        [Fact]
        public void ModalForm_IsNeverHooked()
        {
            using (Form form = new Form())
            {
                FormHook hook = new FormHook(form);

                // The hook's handler as Windows calls it for one press of Enter and one of Escape
                // (key-down, character and key-up): each press clicks its button once.
                Button accept = new Button(), cancel = new Button();
                form.Controls.AddRange(new Control[] { accept, cancel });
                form.AcceptButton = accept;
                form.CancelButton = cancel;
                int accepted = 0, cancelled = 0;
                accept.Click += (s, e) => accepted++;
                cancel.Click += (s, e) => cancelled++;
                // The handler is private and is called directly with wParam 1. lParam points at an
                // unmanaged MSG that is rewritten before each call.
                MethodInfo invoked = typeof(FormHook).GetMethod("HookRef_HookInvoked", BindingFlags.NonPublic | BindingFlags.Instance);
                IntPtr msg = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(User32.MSG)));
                form.Shown += (s, e) =>
                {
                    // 13 and 27 are Enter and Escape. Each is sent as key-down (256), character
                    // (258) and key-up (257), and only one of the three may click.
                    foreach (int key in new[] { 13, 27 })
                        foreach (int message in new[] { 256, 258, 257 })
                        {
                            Marshal.StructureToPtr(new User32.MSG { Msg = message, wParam = new IntPtr(key) }, msg, false);
                            invoked.Invoke(hook, new object[] { null, new LocalWindowsHook.HookEventArgs { wParam = new IntPtr(1), lParam = msg } });
                        }
                };
                bool updated = false;
                // This handler is added after the one that sends the keys, so it runs after them.
                // It updates the hook and closes the form, which ends ShowDialog before the MSG
                // memory is freed.
                form.Shown += (s, e) => { hook.Update(); updated = true; form.Close(); };
                form.ShowDialog();
                Marshal.FreeHGlobal(msg);
                Assert.True(updated);
                Assert.Equal(new[] { 1, 1 }, new[] { accepted, cancelled });
            }
        }

        [Fact]
        public void ROHTMLDocument_IsNullWithoutTheServer()
        {
            REXExtension extension = new REXExtension(null);

            // Asked twice, and released with no document open, without throwing.
            Assert.Null(extension.ROHTMLDocument());
            Assert.Null(extension.ROHTMLDocument());
            extension.ROHTMLReleaseDocument();
        }

        [Fact]
        public void NoteUrl_GoesToTheBrowserInTheNoteContainer()
        {
            TestHost host = new TestHost();
            Control noteBrowser = null;
            REXWebBrowser loader = null;

            Result result = host.Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                REXExtension extension = ((REXExtensionForm)f).REXExtension;
                // Adding TabNote to the layout's options creates the note container before the URL
                // is loaded.
                extension.UI.SetupControl(extension.Layout.ConstOptions | (long)REXUI.SetupOptions.TabNote);
                extension.UI.LoadNoteUrl("file:///note.html");
                loader = (REXWebBrowser)typeof(REXUI).GetField("WB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(extension.UI);
                // The browser is made on its own thread. Joining that thread makes sure it exists
                // before the container's first child is compared with it.
                loader.ThreadRef.Join();
                noteBrowser = UiScript.All(f).First(c => c.Name == "NoteContainer").Controls[0];
                UiScript.Click(f, "Cancel");
            }));

            Assert.Equal(Result.Cancelled, result);
            Assert.Same(noteBrowser, loader.WB);
        }
    }
}
