// Stand-in for the engine that loads and serves extensions: preferences, regional settings and the manager.
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Autodesk.REX.Framework
{
    public interface IREXPreferences
    {
    }

    public interface IREXPreferences2 : IREXPreferences
    {
        IREXRegionalSettings RegionalSettings { get; }
    }

    public interface IREXRegionalSettings
    {
        REXCatalogues Catalogues { get; }
        REXRegional Selected { get; }
        IREXRegionalSettingsForm Form { get; }
        IREXRegionalSettings NewInstance { get; }
        bool Save(ref string xml);
        bool Load(ref string xml);
    }

    public interface IREXRegionalSettings2
    {
        object GetData(string name);
    }

    public interface IREXRegionalSettingsForm
    {
        event REXRegionalSettingsFormEventHandler Event;
        DialogResult ShowDialog(IWin32Window owner);
    }

    public interface IREXManager
    {
        event REXManagerEventHandler ManagerEventHandler;
    }

    // A region, named by its culture (e.g. "fr-FR")
    public class REXRegional
    {
        public string Name { get; internal set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class REXCatalogues : List<REXRegional>
    {
    }

    internal class EnginePreferences : IREXPreferences2
    {
        internal EnginePreferences(EngineManager manager)
        {
            RegionalSettings = new EngineRegionalSettings(manager);
        }

        public IREXRegionalSettings RegionalSettings { get; }
    }

    // Raises the manager events for the preferences
    internal class EngineManager : IREXManager
    {
        public event REXManagerEventHandler ManagerEventHandler;

        internal void Raise(REXManagerEventType type)
        {
            REXManagerEventArgs e = new REXManagerEventArgs { Type = type };
            ManagerEventHandler?.Invoke(this, ref e);
        }
    }

    // The regions are the specific cultures; the selected one starts as the current culture's
    internal class EngineRegionalSettings : IREXRegionalSettings, IREXRegionalSettings2, IREXRegionalSettingsForm
    {
        private readonly EngineManager Manager;

        internal EngineRegionalSettings(EngineManager manager)
        {
            Manager = manager;
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
                Catalogues.Add(new REXRegional { Name = culture.Name });
            Catalogues.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));
            Selected = Find(CultureInfo.CurrentCulture.Name) ?? Catalogues[0];
        }

        public event REXRegionalSettingsFormEventHandler Event;

        public REXCatalogues Catalogues { get; } = new REXCatalogues();
        public REXRegional Selected { get; private set; }
        public IREXRegionalSettingsForm Form => this;
        public IREXRegionalSettings NewInstance => new EngineRegionalSettings(null);

        private REXRegional Find(string name)
        {
            return Catalogues.Find(r => r.Name == name);
        }

        // "CommandDescription" and "CommandImage" of the regional settings command
        public object GetData(string name)
        {
            return name == "CommandImage" ? new Bitmap(16, 16) : (object)EngineSystem.Find(name);
        }

        public bool Save(ref string xml)
        {
            xml = "<RegionalSettings Selected=\"" + Selected.Name + "\" />";
            return true;
        }

        // False, with nothing changed, for text that is not such XML or names no known region
        public bool Load(ref string xml)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(xml);
            }
            catch (XmlException)
            {
                return false;
            }
            REXRegional regional = Find(REXXMLHelper.GetAttributeAsString(document.DocumentElement, "Selected"));
            if (regional == null)
                return false;
            Selected = regional;
            Manager?.Raise(REXManagerEventType.PreferencesLoad);
            return true;
        }

        // Picks the selected region from the catalogues; Event gets the dialog result
        public DialogResult ShowDialog(IWin32Window owner)
        {
            ListBox list = new ListBox { Dock = DockStyle.Fill };
            list.Items.AddRange(Catalogues.ToArray());
            list.SelectedItem = Selected;
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            DialogResult result;
            using (Form form = new Form { Text = EngineSystem.Find("CommandDescription"), AcceptButton = ok, CancelButton = cancel, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent })
            {
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                result = form.ShowDialog(owner);
            }
            if (result == DialogResult.OK)
            {
                Selected = list.SelectedItem as REXRegional ?? Selected;
                Manager?.Raise(REXManagerEventType.PreferencesChanged);
            }
            Event?.Invoke(this, new REXRegionalSettingsFormEventArgs(result == DialogResult.OK ? REXDialogResult.Ok : REXDialogResult.Cancel));
            return result;
        }
    }
}
