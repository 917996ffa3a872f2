using System;
using System.Linq;
using System.Reflection;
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

            context.Control.References["REX_ParentCurrent"] = IntPtr.Zero;
            Assert.Equal(IntPtr.Zero, REXLibrary.GetMainWindowForParent(context).Handle);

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
                bool updated = false;
                form.Shown += (s, e) => { hook.Update(); updated = true; form.Close(); };
                form.ShowDialog();
                Assert.True(updated);
            }
        }

        [Fact]
        public void ROHTMLDocument_IsNullWithoutTheServer()
        {
            REXExtension extension = new REXExtension(null);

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
                extension.UI.SetupControl(extension.Layout.ConstOptions | (long)REXUI.SetupOptions.TabNote);
                extension.UI.LoadNoteUrl("file:///note.html");
                loader = (REXWebBrowser)typeof(REXUI).GetField("WB", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(extension.UI);
                loader.ThreadRef.Join();
                noteBrowser = UiScript.All(f).First(c => c.Name == "NoteContainer").Controls[0];
                UiScript.Click(f, "Cancel");
            }));

            Assert.Equal(Result.Cancelled, result);
            Assert.Same(noteBrowser, loader.WB);
        }
    }
}
