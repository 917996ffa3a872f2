// Stand-in for the engine that loads and serves extensions: its installation folders, its stored settings and its loading.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.REX.Framework
{
    public class REXEnvironment
    {
        public enum PathType { Bin, Localization, ProductConfPath, Default, MachineConfiguration, UserConfiguration, CUSTOM, MODULE, DEDICATED, RESOURCES, REXHTML }

        private readonly string Root;
        private readonly string VersionName;

        // The root is REX_ENGINE_ROOT, or the folder Engine beside the running program. Its layout is made
        // on first use (the assembly resolver of the framework lists the Shared folder).
        public REXEnvironment(string versionName)
        {
            VersionName = versionName ?? "";
            Root = Environment.GetEnvironmentVariable("REX_ENGINE_ROOT");
            if (string.IsNullOrEmpty(Root))
                Root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Engine");
            foreach (string folder in new[] { "Bin", "Configuration", "Localization", "Modules", "Shared", "User" })
                Directory.CreateDirectory(Path.Combine(Root, folder));
        }

        // The environment that loaded the engine; null before
        public static REXEnvironment Current { get; private set; }

        public bool LoadEngine(ref REXContext context)
        {
            EngineManager manager = new EngineManager();
            context.Engine.System = new EngineSystem(this);
            context.Engine.Manager = manager;
            context.Engine.Preferences = new EnginePreferences(manager);
            context.Engine.Units = new EngineUnits(context.Control.UnitsSystem);
            Current = this;
            return true;
        }

        public string GetPath(PathType type)
        {
            switch (type)
            {
                case PathType.Bin: return Path.Combine(Root, "Bin");
                case PathType.Localization: return Path.Combine(Root, "Localization");
                case PathType.ProductConfPath: return Path.Combine(Root, "Configuration");
                case PathType.Default: return Path.Combine(Root, "Configuration", "Default");
                case PathType.MachineConfiguration: return Path.Combine(Root, "Configuration", "Machine");
                case PathType.UserConfiguration: return Path.Combine(GetUserLocation(), "Configuration");
                case PathType.REXHTML: return Root;
                default: return Path.Combine(Root, "Modules");
            }
        }

        public string GetPath(PathType type, string product)
        {
            return Path.Combine(GetPath(type), product);
        }

        // A module's folder; the MODULE path ends with a separator
        public string GetModulePath(PathType type, string moduleName)
        {
            string path = Path.Combine(GetPath(type), moduleName);
            if (type == PathType.RESOURCES)
                return Path.Combine(path, "Resources");
            if (type == PathType.CUSTOM)
                return Path.Combine(path, "Custom");
            return type == PathType.MODULE ? path + Path.DirectorySeparatorChar : path;
        }

        public string GetUserLocation()
        {
            return Directory.CreateDirectory(Path.Combine(Root, "User", VersionName)).FullName;
        }

        public string GetUserLocationModules(bool create)
        {
            string path = Path.Combine(GetUserLocation(), "Modules");
            if (create)
                Directory.CreateDirectory(path);
            return path;
        }

        public string GetDocumentsLocation()
        {
            return GetRegistryData("DocumentsLocation") as string ?? GetUserLocation();
        }

        public void SetDocumentsLocation(string path)
        {
            SetRegistryData("DocumentsLocation", path);
        }

        public object GetCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        // Values (int or string) are kept in the user folder, one "name<TAB>i|s<TAB>value" line each
        private static readonly object RegistryLock = new object();

        private string RegistryFile
        {
            get { return Path.Combine(Root, "User", "Registry.txt"); }
        }

        private Dictionary<string, object> ReadRegistry()
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (File.Exists(RegistryFile))
            {
                foreach (string line in File.ReadAllLines(RegistryFile))
                {
                    string[] field = line.Split(new[] { '\t' }, 3);
                    data[field[0]] = field[1] == "i" ? (object)int.Parse(field[2]) : field[2];
                }
            }
            return data;
        }

        public object GetRegistryData(string name)
        {
            object value;
            lock (RegistryLock)
                ReadRegistry().TryGetValue(name, out value);
            return value;
        }

        public void SetRegistryData(string name, object value)
        {
            lock (RegistryLock)
            {
                Dictionary<string, object> data = ReadRegistry();
                data[name] = value;
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, object> item in data)
                    lines.Add(item.Key + "\t" + (item.Value is int ? "i" : "s") + "\t" + item.Value);
                File.WriteAllLines(RegistryFile, lines);
            }
        }

        // The variant of the file in the x64 or x86 folder beside it, matching the process, when there is one
        public static string LocateModuleX86X64(string path)
        {
            string located = Path.Combine(Path.GetDirectoryName(path), IntPtr.Size == 8 ? "x64" : "x86", Path.GetFileName(path));
            return File.Exists(located) ? located : path;
        }

        public static void ShowLogDialog(string message)
        {
            MessageBox.Show(message, "Extensions log", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
