// Stand-in for the engine that loads and serves extensions: its system services (errors, progress, texts, icons, modules).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.REX.Framework
{
    public interface IREXSystem
    {
        IREXSystemErrors Errors { get; }
        IREXSystemTools Tools { get; }
        IREXSystemResources Resources { get; }
        IREXSystemModules Modules { get; }
    }

    public interface IREXSystemErrors
    {
        event REXErrorsEventHandler ErrorsEventHandler;
        REXErrorContext Context { set; }
        bool Is { get; }
        void Clear();
        void AddError(string id, string text);
        void AddError(string id, string text, object data, REXErrorLevel level);
        void Show(bool canClose, IWin32Window owner);
    }

    public interface IREXSystemErrors3 : IREXSystemErrors
    {
    }

    public interface IREXSystemTools
    {
        IREXProgress Progress { get; }
        IREXProgress ProgressTask { get; }
    }

    public interface IREXSystemResources
    {
        string Text(string name);
        object EngineIcon();
        object EngineIcon(string name);
    }

    public interface IREXSystemModules
    {
        REXLevel Level(string key);
        void Help(string name, long context);
        void About(string param);
    }

    public interface IREXProgress
    {
        string Header { set; }
        string Text { set; }
        int Steps { set; }
        void Show(IWin32Window owner);
        void Show(IWin32Window owner, int steps);
        void Step();
        void Step(string text);
        void Hide();
        void ConnectExternal(ToolStripProgressBar progress, ToolStripLabel header, ToolStripLabel label);
    }

    internal class EngineSystem : IREXSystem, IREXSystemTools, IREXSystemResources, IREXSystemModules
    {
        // The engine's text table (the keys the framework asks for)
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "REXFileFilter", "Extension data (*.rxd)|*.rxd|All files (*.*)|*.*" },
            { "REXErrorFileFilter", "Error list (*.txt)|*.txt|All files (*.*)|*.*" },
            { "REXMessageNewerExtensionData", "The data was saved by a newer version of the extension and cannot be read." },
            { "REXMessageValidity", "This version of Extensions {1} expired on {0}." },
            { "REXMainContextBadVersion", "This extension needs version %verp of the product or later.\\nThe product is version %vere." },
            { "REXMainContextNotSupported", "This extension does not support this product." },
            { "REXRSAProtectionFail", "The protection check failed." },
            { "REXProgressLoad", "Loading..." },
            { "REXInitialization", "Initialization" },
            { "REXParametersBinding", "Binding the shared parameters..." },
            { "REXLevelLow", "Low level" },
            { "REXLevelHi", "High level" },
            { "REXLevelFree", "Free version" },
            { "CommandDescription", "Regional settings" }
        };

        private static readonly string[] Icons = { "Engine", "SubscriptionIcon" };

        private readonly REXEnvironment Environment;

        internal EngineSystem(REXEnvironment environment)
        {
            Environment = environment;
        }

        public IREXSystemErrors Errors { get; } = new EngineErrors();
        public IREXSystemTools Tools => this;
        public IREXSystemResources Resources => this;
        public IREXSystemModules Modules => this;
        public IREXProgress Progress { get; } = new EngineProgress();
        public IREXProgress ProgressTask { get; } = new EngineProgress();

        internal static string Find(string name)
        {
            string text;
            Texts.TryGetValue(name, out text);
            return text;
        }

        public string Text(string name)
        {
            return Find(name);
        }

        public object EngineIcon()
        {
            return EngineIcon("Engine");
        }

        // A blank placeholder for the icons the engine has, null for others
        public object EngineIcon(string name)
        {
            return Array.IndexOf(Icons, name) < 0 ? null : Icon.FromHandle(new Bitmap(16, 16).GetHicon());
        }

        // The level stored for the key in the engine's settings ("Level " + key, tabs as spaces); Error when none is
        public REXLevel Level(string key)
        {
            REXLevel level;
            return Enum.TryParse(Environment.GetRegistryData("Level " + key.Replace('\t', ' ')) as string, out level) ? level : REXLevel.Error;
        }

        // The help file is <module folder><name>.chm; a context below 0 opens its first topic
        public void Help(string name, long context)
        {
            string file = Environment.GetModulePath(REXEnvironment.PathType.MODULE, name) + name + ".chm";
            if (!File.Exists(file))
                MessageBox.Show("No help file exists for " + name + ".", name, MessageBoxButtons.OK, MessageBoxIcon.Information);
            else if (context < 0)
                System.Windows.Forms.Help.ShowHelp(null, file);
            else
                System.Windows.Forms.Help.ShowHelp(null, file, HelpNavigator.TopicId, context.ToString());
        }

        // Tab-separated fields: name, level, description, version, then optionally the parent window handle and the owner
        public void About(string param)
        {
            string[] field = param.Split('\t');
            string text = field[2] + "\n\nVersion " + field[3] + "\n" + (Find("REX" + field[1]) ?? field[1]);
            long handle = 0;
            int owner = field.Length > 4 && long.TryParse(field[4], out handle) ? 5 : 4;
            if (field.Length > owner && field[owner] != "")
                text += "\n" + field[owner];
            MessageBox.Show(Control.FromHandle(new IntPtr(handle)), text, "About " + field[0], MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }

    internal class EngineErrors : IREXSystemErrors3
    {
        private readonly List<REXErrorsEventArgs> List = new List<REXErrorsEventArgs>();

        public event REXErrorsEventHandler ErrorsEventHandler;

        // Recorded with each error added
        public REXErrorContext Context { get; set; }

        public bool Is => List.Count > 0;

        public void Clear()
        {
            List.Clear();
        }

        public void AddError(string id, string text)
        {
            AddError(id, text, null, REXErrorLevel.Low);
        }

        public void AddError(string id, string text, object data, REXErrorLevel level)
        {
            List.Add(new REXErrorsEventArgs(id, text, data, level, Context));
        }

        // Lists the errors; picking one raises ErrorsEventHandler. The close box shows only when closing is allowed.
        public void Show(bool canClose, IWin32Window owner)
        {
            ListBox box = new ListBox { Dock = DockStyle.Fill };
            foreach (REXErrorsEventArgs error in List)
                box.Items.Add(error.Context + " (" + error.Level + "): " + error.Text);
            box.SelectedIndexChanged += (sender, e) =>
            {
                if (box.SelectedIndex >= 0)
                    ErrorsEventHandler?.Invoke(this, List[box.SelectedIndex]);
            };
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            using (Form form = new Form { Text = "Errors", ControlBox = canClose, AcceptButton = ok, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent })
            {
                form.Controls.Add(box);
                form.Controls.Add(ok);
                form.ShowDialog(owner);
            }
        }
    }

    // A small progress window, or the status-bar items given to ConnectExternal
    internal class EngineProgress : IREXProgress
    {
        private string HeaderText = "", TextText = "";
        private int StepsCount, StepDone;
        private Form Window;
        private ToolStripProgressBar Bar;
        private ToolStripLabel HeaderLabel, TextLabel;

        public string Header
        {
            set { HeaderText = value; Display(); }
        }

        public string Text
        {
            set { TextText = value; Display(); }
        }

        // Starts the count again
        public int Steps
        {
            set { StepsCount = value; StepDone = 0; Display(); }
        }

        public void Step()
        {
            StepDone = Math.Min(StepDone + 1, StepsCount);
            Display();
        }

        public void Step(string text)
        {
            TextText = text;
            Step();
        }

        public void Show(IWin32Window owner)
        {
            Show(owner, StepsCount);
        }

        public void Show(IWin32Window owner, int steps)
        {
            if (Bar == null)
            {
                HeaderLabel = new ToolStripLabel();
                Bar = new ToolStripProgressBar { Size = new Size(360, 18) };
                TextLabel = new ToolStripLabel();
                // Items given to the ToolStrip constructor are not painted under Mono; added ones are
                ToolStrip strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow };
                strip.Items.AddRange(new ToolStripItem[] { HeaderLabel, Bar, TextLabel });
                Window = new Form { Text = "Progress", ClientSize = new Size(380, 80), FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterScreen };
                Window.Controls.Add(strip);
                Control parent = owner == null ? null : Control.FromHandle(owner.Handle);
                if (parent == null)
                    Window.Show();
                else
                    Window.Show(parent);
            }
            Bar.Visible = HeaderLabel.Visible = TextLabel.Visible = true;
            Steps = steps;
        }

        public void Hide()
        {
            if (Window != null)
            {
                Window.Close();
                Window = null;
                Bar = null;
            }
            else if (Bar != null)
                Bar.Visible = HeaderLabel.Visible = TextLabel.Visible = false;
        }

        public void ConnectExternal(ToolStripProgressBar progress, ToolStripLabel header, ToolStripLabel label)
        {
            Hide();
            Bar = progress;
            HeaderLabel = header;
            TextLabel = label;
        }

        // The work runs on the UI thread, so the items are repainted at once
        private void Display()
        {
            if (Bar == null)
                return;
            HeaderLabel.Text = HeaderText;
            TextLabel.Text = TextText;
            Bar.Maximum = StepsCount;
            Bar.Value = StepDone;
            Bar.GetCurrentParent()?.Refresh();
        }
    }
}
