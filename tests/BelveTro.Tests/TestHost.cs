using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

// The engine root, the host session and the framework's statics are process-wide.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelveTro.Tests
{
    /// <summary>
    /// A host session with an active document, over a fresh engine root (REX_ENGINE_ROOT).
    /// </summary>
    internal class TestHost
    {
        public readonly string Root;
        public readonly Application App;
        public readonly Document Doc;
        public readonly UIApplication UiApp;
        public readonly ExternalCommandData CommandData;
        public string Message = "";

        public TestHost()
        {
            Root = Path.Combine(Path.GetTempPath(), "belvetro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("REX_ENGINE_ROOT", Root);

            App = new Application("Structure 2013", "2013", "20120821_2100", LanguageType.English);
            Doc = new Document(App);
            foreach (BuiltInCategory category in new[] { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Floors })
            {
                Doc.AddCategory(category, true);
                new Element(Doc, category);
            }
            UiApp = new UIApplication(App);
            UiApp.ActiveUIDocument = new UIDocument(Doc);
            CommandData = new ExternalCommandData(UiApp);
        }

        /// <summary>Writes a definition file under the root (one group) and returns its definitions.</summary>
        public List<ExternalDefinition> WriteDefinitions(string relativePath, string group, params string[] names)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { "GROUP\t" + group }.Concat(names.Select(n => "PARAM\t" + Guid.NewGuid() + "\t" + n + "\t" + group)));

            string old = App.SharedParametersFilename;
            App.SharedParametersFilename = path;
            List<ExternalDefinition> definitions = App.OpenSharedParameterFile().Groups.Cast<DefinitionGroup>()
                .SelectMany(g => g.Definitions.Cast<ExternalDefinition>()).ToList();
            App.SharedParametersFilename = old;
            return definitions;
        }

        /// <summary>Binds the definitions to every category of the document.</summary>
        public void Bind(IEnumerable<ExternalDefinition> definitions)
        {
            CategorySet categories = App.Create.NewCategorySet();
            foreach (Category category in Doc.Settings.Categories)
                categories.Insert(category);
            foreach (ExternalDefinition definition in definitions)
                Doc.ParameterBindings.Insert(definition, App.Create.NewInstanceBinding(categories));
        }

        /// <summary>Starts the extension, runs the action inside its open window, then cancels the window.</summary>
        public void InWindow(Action<REX.Common.REXExtension, Form> act)
        {
            Execute(new UiScript().On(UiScript.IsMainForm, f =>
            {
                try
                {
                    act(((REX.Common.REXExtensionForm)f).REXExtension, f);
                }
                finally
                {
                    UiScript.Click(f, "Cancel");
                }
            }));
        }

        /// <summary>Runs the extension's command as the host does, with the script acting on its windows.</summary>
        public Result Execute(UiScript script)
        {
            Message = "";
            Result result;
            using (script.Start())
                result = new REX.BelveTro.DirectRevitAccess().Execute(CommandData, ref Message, new ElementSet());
            script.ThrowIfFailed();
            return result;
        }
    }

    /// <summary>
    /// Acts on the windows that open during a modal run, one step after the other: each step
    /// waits for an open form that matches, then acts on it after the timer's tick has returned.
    /// When the steps do not finish in time, every open form is closed and the script fails.
    /// </summary>
    internal class UiScript : IDisposable
    {
        private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> Steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly Timer TimerRef = new Timer { Interval = 100 };
        private DateTime Deadline;
        private Exception Failure;

        public static bool IsMessageBox(Form form)
        {
            return form.GetType().Name == "MessageBoxForm";
        }

        public static bool IsMainForm(Form form)
        {
            return form is REX.BelveTro.Resources.Dialogs.MainForm && form.Visible;
        }

        /// <summary>The message of a message box (Mono keeps it in a field).</summary>
        public static string MessageText(Form box)
        {
            return (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
        }

        /// <summary>Clicks the button (anywhere in the form) whose text is the given one.</summary>
        public static void Click(Form form, string text)
        {
            Button button = All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == text);
            button.PerformClick();
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        public UiScript On(Func<Form, bool> match, Action<Form> act)
        {
            Steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(match, act));
            return this;
        }

        public UiScript Start(int seconds = 30)
        {
            Deadline = DateTime.Now.AddSeconds(seconds);
            TimerRef.Tick += Tick;
            TimerRef.Start();
            return this;
        }

        private void Tick(object sender, EventArgs e)
        {
            List<Form> open = System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList();
            if (DateTime.Now > Deadline)
            {
                Failure = Failure ?? new TimeoutException("Script steps left: " + Steps.Count + "; open: " + string.Join(", ", open.Select(f => f.Text)));
                foreach (Form form in open)
                    form.BeginInvoke((Action)form.Close);
                return;
            }
            if (Steps.Count == 0)
                return;
            Form found = open.FirstOrDefault(f => f.IsHandleCreated && Steps.Peek().Key(f));
            if (found == null)
                return;
            Action<Form> act = Steps.Dequeue().Value;
            found.BeginInvoke((Action)(() =>
            {
                try
                {
                    act(found);
                }
                catch (Exception ex)
                {
                    Failure = Failure ?? ex;
                    Deadline = DateTime.Now;
                }
            }));
        }

        public void ThrowIfFailed()
        {
            if (Failure != null)
                throw new Exception("UI script failed", Failure);
            if (Steps.Count != 0)
                throw new Exception("UI script steps left: " + Steps.Count);
        }

        public void Dispose()
        {
            TimerRef.Stop();
            TimerRef.Dispose();
        }
    }
}
