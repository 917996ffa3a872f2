/*
 * Tests of the main window's commands, driven through queued UiScript steps: the error box on OK,
 * About and Help, saving and opening data files, and layouts with the status bar's progress. Each
 * step waits for a matching form. Because a PerformClick that opens a dialog blocks until the
 * dialog closes, the steps use Ready to wait until only the main window is open before acting
 * again. Two nested classes stand in for another extension so that its commands and a refused
 * layout can be checked.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using REX.BelveTro.Resources.Dialogs;
using REX.BelveTro.Resources.Strings;
using REX.Common;
using Xunit;
using ToolboxItem = REX.Controls.Forms.CREXToolbox.Toolbox.Item;

namespace BelveTro.Tests
{
    public class WindowTests
    {
        [Fact]
        public void Ok_WithAnInvalidValue_ShowsTheErrorBox_AndKeepsTheWindow()
        {
            TestHost host = new TestHost();
            string title = null, text = null;

            // An extra plain TextBox in the extension's control makes OK show the error box. After
            // that box closes, the main window is still open, so the third step cancels it and the
            // run ends Cancelled.
            Result result = host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => { Ext(f).GetControl().Controls.Add(new TextBox()); UiScript.Click(f, "OK"); })
                .On(UiScript.IsMessageBox, f => { title = f.Text; text = UiScript.MessageText(f); UiScript.Click(f, "OK"); })
                .On(UiScript.IsMainForm, f => UiScript.Click(f, "Cancel")));

            Assert.Equal(Texts.REX_ErrorMessageTitle, title);
            Assert.Equal(Texts.REX_ErrorMessageText, text);
            Assert.Equal(Result.Cancelled, result);
        }

        [Fact]
        public void AboutAndHelp_ReachTheEngine_AboutOnlyWithItsProductData()
        {
            TestHost host = new TestHost();
            bool aboutHidden = false, aboutAndCalcHidden = false;
            // In the first run, without product data, both About and Calculate are hidden.
            host.Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                aboutAndCalcHidden = !Item(f, "ToolMenu", "ToolStripMenuItemAbout").Available && !Item(f, "ToolBar", "ToolStripButtonCalc").Available;
                UiScript.Click(f, "Cancel");
            }));
            Assert.True(aboutAndCalcHidden);

            // The registry data written here is read by the next run, so About is shown there.
            new REXEnvironment("").SetRegistryData("REX_ProductSupportAbout", "1");
            string about = null, help = null;
            // Clicking About blocks in its message box. Ready then waits for that box to close
            // before Help is clicked.
            host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f =>
                {
                    aboutHidden = !Item(f, "ToolMenu", "ToolStripMenuItemAbout").Available;
                    Item(f, "ToolMenu", "ToolStripMenuItemAbout").PerformClick();
                })
                .On(UiScript.IsMessageBox, f => { about = f.Text + ": " + UiScript.MessageText(f); UiScript.Click(f, "OK"); })
                .On(Ready, f => Item(f, "ToolBar", "ToolStripButtonHelp").PerformClick())
                .On(UiScript.IsMessageBox, f => { help = UiScript.MessageText(f); UiScript.Click(f, "OK"); })
                .On(Ready, f => UiScript.Click(f, "Cancel")));

            Assert.False(aboutHidden);
            // The caption and text are joined as "caption: text". Only the start is compared.
            Assert.StartsWith("About REX.BelveTro: " + Texts.REX_ModuleDescription, about);
            Assert.Equal("No help file exists for REX.BelveTro.", help);
        }

        [Fact]
        public void SaveAndOpen_FromTheToolbar_RefuseAnotherExtensionsAndNewerData()
        {
            TestHost host = new TestHost();
            string saved = Path.Combine(host.Root, "data.rxd"), other = saved + ".other.rxd", newer = saved + ".newer.rxd";
            string caption = null;

            // The first Save has no file name yet, so it opens a dialog. Each picked name then
            // shows in the caption as " - [name]", which the next step waits for. The files are
            // then opened in turn: opening the saved file leaves VersionData at 1, the renamed
            // copy gives BadExtension and the newer copy gives NewExtension. Each status is the
            // condition the following step waits on.
            host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => Item(f, "ToolBar", "ToolStripButtonSave").PerformClick())
                .On(IsDialog, f => Pick(f, other, "Save"))
                .On(f => Ready(f) && f.Text.EndsWith(".other.rxd]"), f => Item(f, "ToolMenu", "ToolStripMenuItemSaveAs").PerformClick())
                .On(IsDialog, f => Pick(f, saved, "Save"))
                .On(f => Ready(f) && f.Text.EndsWith(" - [data.rxd]"), f =>
                {
                    caption = f.Text;
                    // The newer copy differs only in its first byte, set to 2. The other copy puts
                    // "REX.Another1" over "REX.BelveTro". Both names are 12 ASCII characters, so
                    // no byte shifts, and an ASCII character index is also the byte offset.
                    byte[] data = File.ReadAllBytes(saved);
                    data[0] = 2;
                    File.WriteAllBytes(newer, data);
                    data[0] = 1;
                    Encoding.ASCII.GetBytes("REX.Another1").CopyTo(data, Encoding.ASCII.GetString(data).IndexOf("REX.BelveTro"));
                    File.WriteAllBytes(other, data);
                    Item(f, "ToolBar", "ToolStripButtonOpen").PerformClick();
                })
                .On(IsDialog, f => Pick(f, saved, "Open"))
                .On(f => Ready(f) && Ext(f).GetData().VersionData == 1, f => Item(f, "ToolMenu", "ToolStripMenuItemOpen").PerformClick())
                .On(IsDialog, f => Pick(f, other, "Open"))
                .On(f => Ready(f) && Ext(f).GetData().Status == REXExtensionData.OperationStatus.OperationStatusBadExtension, f => Item(f, "ToolBar", "ToolStripButtonOpen").PerformClick())
                .On(IsDialog, f => Pick(f, newer, "Open"))
                .On(f => Ready(f) && Ext(f).GetData().Status == REXExtensionData.OperationStatus.OperationStatusNewExtension, f =>
                {
                    // The refused opens leave the caption from the last save.
                    Assert.Equal(caption, f.Text);
                    UiScript.Click(f, "Cancel");
                }));

            Assert.Equal(Texts.REX_ModuleDescription + " - [data.rxd]", caption);
        }

        [Fact]
        public void Layouts_ShowTheirParts_ARefusedOneKeepsTheCurrent_StatusShowsProgress()
        {
            TestHost host = new TestHost();
            REXContext context = new REXContext();
            // The engine is started in Library mode with a preset context, and not through
            // DirectRevitAccess.Execute, so that LayoutApplication can supply its own extension.
            context.Control.Mode = REXMode.Library;
            ExternalCommandData data = host.CommandData;
            string message = "";
            ElementSet elements = new ElementSet();
            new REXDirectRevitAccess().PresetContext(ref data, ref message, ref elements, ref context);
            REXApplication app = new LayoutApplication();
            UiScript script = new UiScript().On(UiScript.IsMainForm, f =>
            {
                REXLayout layout = Ext(f).Layout;
                Assert.NotNull(((PictureBox)Named(f, "Logo")).Image);
                // The extension's command options leave only Open and Calculate on the tool bar.
                // The separator results follow from that.
                Assert.Equal(new[] { true, true, false, false, true, false }, new[] { "ButtonOpen", "ButtonCalc", "ButtonSave", "ButtonHelp", "SeparatorBC", "SeparatorAC" }.Select(n => Item(f, "ToolBar", "ToolStrip" + n).Available));

                layout.AddLayout(new REXLayoutItem(REXLayoutItem.LayoutType.Layout, "Tabs", "", "Tabs", REXUI.SetupOptions.List | REXUI.SetupOptions.TabView | REXUI.SetupOptions.Menu, new Panel(), new Panel()));
                layout.AddLayout(new REXLayoutItem(REXLayoutItem.LayoutType.Layout, "Locked", "", "Locked", REXUI.SetupOptions.List));
                layout.InsertLayout(new REXLayoutItem(REXLayoutItem.LayoutType.Layout, "First", "", "First", REXUI.SetupOptions.List | REXUI.SetupOptions.ToolBarInner), 0);
                layout.ToolboxUpdate();
                // "Layout" is the extension's own layout, and InsertLayout at 0 puts "First"
                // before it. Shown gives the layout name, then 1 or 0 for toolbox, menu and inner
                // tool bar, then the tab count. So "0000" means none of them and no tabs.
                Assert.Equal("First Layout Tabs Locked", Toolbox(f));
                Assert.Equal("Layout 0000", Shown(f, layout));

                layout.ToolboxGetItem("Tabs").Select();
                // Tabs shows the toolbox and menu but no inner tool bar, with two tabs.
                Assert.Equal("Tabs 1102", Shown(f, layout));
                Assert.Same(layout.Current.View, Named(f, "ViewContainer").Controls[0]);
                // OnCanActivateLayout refuses "Locked", so the selection is ignored and Tabs stays
                // current.
                layout.ToolboxGetItem("Locked").Select();
                Assert.Equal("Tabs 1102", Shown(f, layout));

                layout.RemoveLayout("Locked");
                layout.SelectLayout("First");
                Assert.Equal("First Layout Tabs", Toolbox(f));
                // First shows the toolbox and inner tool bar, without menu or tabs.
                Assert.Equal("First 1010", Shown(f, layout));

                // The bottom dialog below, the right dialog and the note on tabs
                layout.AddLayout_OptionsList_ToolBarMenu_ToolBar_BottomDialog_RightDialogAndHtmlNoteOnTabs("Bottom", "", "Bottom", new Panel(), new Panel(), null);
                layout.ToolboxUpdate();
                layout.SelectLayout("Bottom");
                // The option set that this helper gives is checked as a whole.
                Assert.Equal(REXUI.SetupOptions.List | REXUI.SetupOptions.TabView | REXUI.SetupOptions.TabNote | REXUI.SetupOptions.DialogBottom | REXUI.SetupOptions.ToolBar | REXUI.SetupOptions.ToolMenu, (REXUI.SetupOptions)layout.Current.Options);

                IREXProgress progress = Ext(f).System.SystemBase.Tools.Progress;
                // Show with 4 steps and one Step call give the bar 1 of 4. The header and the
                // step's text appear in their own status labels.
                progress.Show(f, 4);
                progress.Header = "Checking";
                progress.Step("Walls");
                StatusStrip status = (StatusStrip)Named(f, "Status");
                ToolStripProgressBar bar = (ToolStripProgressBar)status.Items["StatusProgress"];
                Assert.True(status.Visible);
                Assert.Equal("Checking 1/4 Walls", status.Items["StatusHeaderLabel"].Text + " " + bar.Value + "/" + bar.Maximum + " " + status.Items["StatusLabel"].Text);
                progress.Hide();
                UiScript.Click(f, "Cancel");
            });

            // Create runs only if the engine loaded. Show then blocks until the script clicks
            // Cancel, which ends with a Cancel result on the context's extension.
            using (script.Start())
                if (new REXEnvironment("").LoadEngine(ref context) && app.Create(ref context))
                    app.Show();
            script.ThrowIfFailed();
            Assert.Equal(REXResultType.Cancel, context.Extension.Result);
        }

        // The extension as another extension would shape it: its own commands, and a layout it refuses
        private class LayoutApplication : REX.BelveTro.Application
        {
            private REXExtension Extension;

            public override REXExtension GetExtension()
            {
                // The extension is created once and then reused, so every caller of GetExtension
                // gets the same instance.
                return Extension ?? (Extension = new LayoutExtension(this));
            }
        }

        private class LayoutExtension : REX.BelveTro.Extension
        {
            public LayoutExtension(REXApplication app) : base(app)
            {
            }

            public override void OnCreateLayout()
            {
                base.OnCreateLayout();
                // Set after the base call so that these options replace the base layout's
                // commands.
                Layout.CommandsOptionsByEnum = REXUI.CommandOptions.ToolBarOpen | REXUI.CommandOptions.ToolBarCalculate;
            }

            public override bool OnCanActivateLayout(REXLayoutItem item)
            {
                return item.Name != "Locked";
            }
        }

        private static REXExtension Ext(Form form)
        {
            return ((MainForm)form).REXExtension;
        }

        /// <summary>
        /// Searches all nested controls and takes the first match. A missing name throws.
        /// </summary>
        private static Control Named(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        // An item of the strip, or of one of its drop-downs
        private static ToolStripItem Item(Form form, string strip, string name)
        {
            ToolStripItemCollection items = ((ToolStrip)Named(form, strip)).Items;
            // If the strip has no item of that name, the first drop-down item that contains one is
            // used.
            return items[name] ?? items.OfType<ToolStripDropDownItem>().Select(d => d.DropDownItems[name]).First(i => i != null);
        }

        private static string Toolbox(Form form)
        {
            return string.Join(" ", ((REX.Controls.Forms.CREXToolbox.HostToolbox)Named(form, "Toolbox")).Items.Cast<ToolboxItem>().Select(i => i.Name));
        }

        // The current layout, then toolbox, menu and inner tool bar shown (1) or not, and the number of tabs
        private static string Shown(Form form, REXLayout layout)
        {
            TabControl tabs = (TabControl)Named(form, "TabControl");
            return layout.Current.Name + " " + string.Concat(new[] { "Toolbox", "Menu", "ToolBarInner" }.Select(n => Named(form, n).Visible ? 1 : 0)) + (tabs.Visible ? tabs.TabCount : 0);
        }

        // The main window with no other window open: a dialog closed, and its caller went on
        private static bool Ready(Form form)
        {
            // OpenForms counts every open form, so a message box or file dialog still open makes
            // this false.
            return UiScript.IsMainForm(form) && Application.OpenForms.Count == 1;
        }

        private static bool IsDialog(Form form)
        {
            // Any visible form other than the main window, such as a file dialog or a message box.
            return form.Visible && !(form is MainForm);
        }

        // Types the path into a file dialog's name box and presses its button
        private static void Pick(Form dialog, string path, string button)
        {
            // The name box is taken to be the first editable (DropDown style) combo box in the
            // dialog.
            UiScript.All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            UiScript.Click(dialog, button);
        }
    }
}
