/*
 * Tests how the BelveTro extension starts in the host. The tests cover its window, cancelling, the
 * cleaning run with and without confirmation, commands sent to the created application, run
 * contexts, journaling of its data and text lookup. Most tests bind the Bin/Revit definition
 * groups and one unrelated group. They drive the window through a UiScript whose handlers match
 * forms and click buttons, then check which bindings remain. The cleaning removes groups only
 * after the confirmation box is answered Yes, and it never touches the unrelated group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using REX.BelveTro;
using REX.BelveTro.Resources.Strings;
using REX.Common;
using REX.Common.Revit.Groups;
using Xunit;

namespace BelveTro.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Groups in the order the cleaning shows them; the progress test expects "i/6" with each
        /// name, including "Extensions.2011", whose file is never written.
        /// </summary>
        private static readonly string[] Groups = { "RM Link", "Extensions.2010", "Extensions.2011", "Extensions.2012", "Extensions.2013", "Extensions.2014" };

        // The definition files of the engine's Bin/Revit folder, one group each, bound to the document
        // (without the file of Extensions.2011, which the run must skip), and one other group's file.
        private static List<ExternalDefinition> BindBin(TestHost host, out List<ExternalDefinition> other)
        {
            List<ExternalDefinition> bin = new List<ExternalDefinition>();
            // Each group's file name comes from the text after "Extensions." (11 characters), e.g.
            // "Extensions.2013" gives REXParams.2013.txt; "RM Link" uses RMParams.txt. Every group
            // gets an Id and a Data parameter.
            foreach (string group in Groups.Where(g => g != "Extensions.2011"))
                bin.AddRange(host.WriteDefinitions(Path.Combine("Bin", "Revit", group == "RM Link" ? "RMParams.txt" : "REXParams." + group.Substring(11) + ".txt"), group, "Id", "Data"));
            // A group the cleaning must leave bound.
            other = host.WriteDefinitions("Other.txt", "Project data", "Designer");
            host.Bind(bin.Concat(other));
            return bin;
        }

        private static bool Bound(TestHost host, IEnumerable<ExternalDefinition> definitions)
        {
            // True when any definition is still bound, so asserting false means the whole list was
            // removed.
            return definitions.Any(d => host.Doc.ParameterBindings.Contains(d));
        }

        private static Extension Ext(Form form)
        {
            return (Extension)((REXExtensionForm)form).REXExtension;
        }

        private static object Command(REXApplication app, REXCommandType type, object argument)
        {
            REXCommand command = new REXCommand(type, argument);
            return app.Command(ref command);
        }

        [Fact]
        public void Open_ShowsTheWindow_AndCancelOrCloseBoxGivesCancelled()
        {
            TestHost host = new TestHost();
            List<ExternalDefinition> other;
            List<ExternalDefinition> bin = BindBin(host, out other);
            string[] seen = null;

            // Cancel is clicked after the window's texts, logo, layout and version data are
            // captured.
            Result cancel = host.Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                seen = new[] { f.Text, f.Controls.Find("RemoveRevitParamsLabel", true)[0].Text, f.Controls.Find("ExtractButton", true)[0].Text,
                               Ext(f).Layout.Current?.Name, Ext(f).Data.VersionNumber, Ext(f).Data.VersionBuild };
                Assert.NotNull(((PictureBox)f.Controls.Find("Logo", true)[0]).Image);
                UiScript.Click(f, "Cancel");
            }));
            // Closing the window with its close box must also give Cancelled.
            Result closeBox = host.Execute(new UiScript().On(UiScript.IsMainForm, f => f.Close()));

            Assert.Equal(new[] { "Clean Project from REX Data", Texts.REX_Label1, Texts.REX_PushButton1, "Layout", host.App.VersionNumber, host.App.VersionBuild }, seen);
            Assert.Equal(new[] { Result.Cancelled, Result.Cancelled }, new[] { cancel, closeBox });
            // Cancelling removes no binding at all.
            Assert.True(bin.Concat(other).All(d => host.Doc.ParameterBindings.Contains(d)));
        }

        // Paints of the progress window: its texts and how far its bar is, as the user sees them.
        private class ProgressWatch : ToolStripProfessionalRenderer
        {
            public readonly List<string> Seen = new List<string>();

            /// <summary>
            /// The renderer paints each tool strip, so every visible progress state is recorded as
            /// the user would see it.
            /// </summary>
            protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
            {
                ToolStripProgressBar bar = e.ToolStrip.Items.OfType<ToolStripProgressBar>().FirstOrDefault();
                // For example, a label "Clean Project from REX Data ...", the bar at 3 of 6 and a
                // label "Extensions.2011" give "Clean Project from REX Data ... 3/6
                // Extensions.2011".
                if (bar != null && bar.Visible)
                    Seen.Add(string.Join(" ", e.ToolStrip.Items.Cast<ToolStripItem>().Select(i => i == bar ? bar.Value + "/" + bar.Maximum : i.Text)));
                base.OnRenderToolStripBackground(e);
            }
        }

        [Fact]
        public void OkYes_RemovesTheFrameworkGroupAndTheBinGroups_ShowingEachGroup()
        {
            TestHost host = new TestHost();
            List<ExternalDefinition> other;
            List<ExternalDefinition> bin = BindBin(host, out other);
            // The framework's own group (its definition files are in Configuration/Revit), bound with
            // the region parameter that tells the framework its group is in the project
            host.WriteDefinitions(Path.Combine("Configuration", "Revit", "REXParams.2012.txt"), "Extensions.2012", "Id");
            string file = Path.Combine(host.Root, "Configuration", "Revit", "REXParams.2013.txt");
            // The newer file's Parameters entry carries the region id that marks the framework's
            // group as present, plus a Data entry with a new id.
            File.WriteAllLines(file, new[] { "GROUP\tExtensions.2013", "PARAM\t" + RExtensionsCommon.getREXParameters_Region_CommonId + "\tParameters\tExtensions.2013", "PARAM\t" + Guid.NewGuid() + "\tData\tExtensions.2013" });
            host.App.SharedParametersFilename = file;
            // All definitions in the file, which are bound below and must all be gone after the
            // run.
            List<ExternalDefinition> framework = host.App.OpenSharedParameterFile().Groups.Cast<DefinitionGroup>().SelectMany(g => g.Definitions.Cast<ExternalDefinition>()).ToList();
            // The user's own shared parameter file, which the run must leave set
            host.App.SharedParametersFilename = Path.Combine(host.Root, "Other.txt");
            host.Bind(framework);

            ProgressWatch watch = new ProgressWatch();
            // The global renderer is swapped for the watcher and restored in finally, so a failing
            // run leaves later tests unaffected.
            ToolStripRenderer renderer = ToolStripManager.Renderer;
            ToolStripManager.Renderer = watch;
            Result result;
            try
            {
                result = host.Execute(new UiScript()
                    .On(UiScript.IsMainForm, f => UiScript.Click(f, "OK"))
                    .On(UiScript.IsMessageBox, f => UiScript.Click(f, "Yes")));
            }
            finally
            {
                ToolStripManager.Renderer = renderer;
            }

            // OK followed by Yes runs the cleaning. The run then removes the framework and Bin
            // groups, keeps the other group and the user's file, and closes the window.
            Assert.Equal(Result.Succeeded, result);
            Assert.False(Bound(host, framework), "framework group left");
            Assert.False(Bound(host, bin), "Bin/Revit group left");
            Assert.True(other.All(d => host.Doc.ParameterBindings.Contains(d)));
            Assert.Equal(Path.Combine(host.Root, "Other.txt"), host.App.SharedParametersFilename);
            for (int i = 0; i < Groups.Length; i++)
                Assert.Contains("Clean Project from REX Data ... " + (i + 1) + "/6 " + Groups[i], watch.Seen);
            Assert.DoesNotContain(System.Windows.Forms.Application.OpenForms.Cast<Form>(), UiScript.IsMainForm);
        }

        [Fact]
        public void OkNo_RemovesNothing()
        {
            TestHost host = new TestHost();
            List<ExternalDefinition> other;
            List<ExternalDefinition> bin = BindBin(host, out other);

            // Answering No at the confirmation removes nothing, yet the run still succeeds.
            Result result = host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => UiScript.Click(f, "OK"))
                .On(UiScript.IsMessageBox, f => UiScript.Click(f, "No")));

            Assert.Equal(Result.Succeeded, result);
            Assert.True(bin.Concat(other).All(d => host.Doc.ParameterBindings.Contains(d)));
        }

        [Fact]
        public void HostCommands_ReachTheCreatedExtension()
        {
            TestHost host = new TestHost();
            List<ExternalDefinition> other;
            List<ExternalDefinition> bin = BindBin(host, out other);
            // Set inside the handler, because the cleaning runs while the window is still open and
            // must be checked there.
            bool removedWhileOpen = false;

            // The host reaches the Application that DirectRevitAccess created through its window.
            Result closed = host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f =>
                {
                    REXApplication app = Ext(f).ThisApplication;
                    // The status is answered only in Extension mode; the start runs in Automation mode.
                    Assert.Equal(REXStatusType.REXStatus_NotCreated, Command(app, REXCommandType.REXCommand_Query, null));
                    // Custom7 answers true for "UserInterface" and the same ExtensionAPI object on
                    // every "APIInterface" request.
                    Assert.Equal(true, Command(app, REXCommandType.REXCommand_Custom7, "UserInterface"));
                    ExtensionAPI api = Assert.IsType<ExtensionAPI>(Command(app, REXCommandType.REXCommand_Custom7, "APIInterface"));
                    Assert.Same(api, Command(app, REXCommandType.REXCommand_Custom7, "APIInterface"));
                    // Automation.Execute throws for these arguments, and the API offers no
                    // reinforcement part.
                    Assert.Throws<Exception>(() => api.Automation.Execute(new object(), ""));
                    Assert.Null(api.Reinforcement);

                    // Custom1 runs the cleaning, answered Yes by the message box handler, without
                    // closing the window.
                    Command(app, REXCommandType.REXCommand_Custom1, null);
                    removedWhileOpen = !Bound(host, bin) && f.Visible;
                    // The groups are bound again so that the check after OperationClear can show
                    // it removes nothing.
                    host.Bind(bin);
                    Assert.Equal(true, Command(app, REXCommandType.REXCommand_Custom3, "OperationClear"));
                    Assert.Equal(REXResultType.REXResult_NotDefined, Ext(f).ThisContext.Extension.Result);
                    // Closing through the command gives the same Cancelled result as the Cancel
                    // button.
                    Command(app, REXCommandType.REXCommand_Close, null);
                })
                .On(UiScript.IsMessageBox, f => UiScript.Click(f, "Yes")));
            Assert.True(removedWhileOpen);
            Assert.True(bin.All(d => host.Doc.ParameterBindings.Contains(d)), "OperationClear ran the removal");
            Assert.Equal(Result.Cancelled, closed);

            // Custom2 runs the cleaning and closes the window, giving Succeeded with the Bin
            // groups gone.
            Result runAndClose = host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => Command(Ext(f).ThisApplication, REXCommandType.REXCommand_Custom2, null))
                .On(UiScript.IsMessageBox, f => UiScript.Click(f, "Yes")));
            Assert.Equal(Result.Succeeded, runAndClose);
            Assert.False(Bound(host, bin));
        }

        // The start as DirectRevitAccess makes it, with a run context in the context's references.
        private static REXContext Start(TestHost host, string runContext, UiScript script)
        {
            REX.BelveTro.Application app = new REX.BelveTro.Application();
            REXContext context = new REXContext();
            // Automation mode with modal control, as the start uses; PresetContext then fills the
            // context from the host's command data.
            context.Control.Mode = REXMode.Automation;
            context.Control.ControlMode = REXControlMode.Modal;
            ExternalCommandData data = host.CommandData;
            ElementSet elements = new ElementSet();
            new DirectRevitAccess().PresetContext(ref data, ref host.Message, ref elements, ref context);
            context.Extension.References["REX_RunContext"] = runContext;
            // The engine is loaded and the application created before Show, and the script's
            // handlers are active for that whole span.
            using (script.Start())
                if (new REXEnvironment("REX_AdditionalVersionName").LoadEngine(ref context) && app.Create(ref context))
                    app.Show();
            script.ThrowIfFailed();
            return context;
        }

        [Fact]
        public void RunContexts_ClearAndUpdateAreNotDefined_EditTemplateRunsNoCleaning()
        {
            TestHost host = new TestHost();
            List<ExternalDefinition> other;
            List<ExternalDefinition> bin = BindBin(host, out other);

            // Clear and update contexts end as NotDefined without showing a window to click;
            // editing a template ends as Ok and leaves every binding in place.
            Assert.Equal(REXResultType.REXResult_NotDefined, Start(host, "OperationClear", new UiScript()).Extension.Result);
            Assert.Equal(REXResultType.REXResult_NotDefined, Start(host, "OperationUpdate", new UiScript()).Extension.Result);
            Assert.Equal(REXResultType.Ok, Start(host, "OperationEditTemplate", new UiScript().On(UiScript.IsMainForm, f => UiScript.Click(f, "OK"))).Extension.Result);
            Assert.True(bin.All(d => host.Doc.ParameterBindings.Contains(d)));
        }

        [Fact]
        public void Journaling_ARunWritesItsData_TheNextStartLoadsItBack()
        {
            TestHost host = new TestHost();
            // Sentinels at opposite ends, so equality below can hold only if both handlers ran.
            DateTime written = DateTime.MinValue, loaded = DateTime.MaxValue;

            // OK followed by No saves the run's data to the journal without cleaning anything.
            host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => { UiScript.Click(f, "OK"); written = Ext(f).Data.DateTimeDataCreation; })
                .On(UiScript.IsMessageBox, f => UiScript.Click(f, "No")));
            Assert.Equal("REX.BelveTro", host.CommandData.JournalData["REXJournalingModuleName"]);
            Assert.True(host.CommandData.JournalData.ContainsKey("REXJournalingModuleData"));

            host.Execute(new UiScript().On(UiScript.IsMainForm, f => { loaded = Ext(f).Data.DateTimeDataCreation; UiScript.Click(f, "Cancel"); }));
            Assert.Equal(written, loaded);

            // Data in two parts loads, and the next run's save takes keys apart from those parts
            IDictionary<string, string> journal = host.CommandData.JournalData;
            // The saved data is split after its first 8 characters into the base key and ".1", as
            // data in two parts.
            string data = journal["REXJournalingModuleData"];
            journal["REXJournalingModuleData"] = data.Substring(0, 8);
            journal.Add("REXJournalingModuleData.1", data.Substring(8));
            loaded = DateTime.MaxValue;
            host.Execute(new UiScript()
                .On(UiScript.IsMainForm, f => { loaded = Ext(f).Data.DateTimeDataCreation; UiScript.Click(f, "OK"); })
                .On(UiScript.IsMessageBox, f => UiScript.Click(f, "No")));
            Assert.Equal(written, loaded);
            // With ".1" taken, the next save writes its name and data under ".2".
            Assert.Equal("REX.BelveTro", journal["REXJournalingModuleName.2"]);
            Assert.True(journal.ContainsKey("REXJournalingModuleData.2"));

            // The first save is loaded without the part of the later one
            loaded = DateTime.MaxValue;
            host.Execute(new UiScript().On(UiScript.IsMainForm, f => { loaded = Ext(f).Data.DateTimeDataCreation; UiScript.Click(f, "Cancel"); }));
            Assert.Equal(written, loaded);
        }

        [Fact]
        public void GetText_FixedKeysThenPlatformThenResources()
        {
            TestHost host = new TestHost();
            string[] texts = null;

            host.Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                REXApplication app = Ext(f).ThisApplication;
                // Three known keys and one unknown key; the unknown key gives null.
                texts = new[] { "REX_ModuleDescription", "REX_VersionInfo", "REX_PushButton1", "NoSuchText" }.Select(app.GetText).ToArray();
                UiScript.Click(f, "Cancel");
            }));

            Assert.Equal(new[] { Texts.REX_ModuleDescription, Texts.REX_VersionInfo, Texts.REX_PushButton1, null }, texts);
        }
    }
}
