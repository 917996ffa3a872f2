// Stand-in for the engine that loads and serves extensions: the run context shared by host, engine and extension.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.REX.Framework
{
    public interface IREXApplication4
    {
    }

    public class REXContextControl
    {
        public string EngineVersion { get; set; }
        public object Parent { get; set; }
        public long Language { get; set; }
        public string CultureInfoName { get; set; }
        public REXUnitsSystemType UnitsSystem { get; set; }
        public REXMode Mode { get; set; }
        public REXControlMode ControlMode { get; set; }
        public IDictionary<string, object> References { get; } = new Dictionary<string, object>();
    }

    public class REXContextProduct
    {
        public REXInterfaceType Type { get; set; }
        public string VersionName { get; set; }
        public Version Version { get; set; }
        public Dictionary<string, object> Objects { get; } = new Dictionary<string, object>();
        public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }

    public class REXContextExtension
    {
        public string Name { get; set; }
        public REXResultType Result { get; set; }
        public IDictionary<string, object> References { get; } = new Dictionary<string, object>();
    }

    // Filled by REXEnvironment.LoadEngine
    public class REXContextEngine
    {
        public IREXSystem System { get; internal set; }
        public IREXPreferences Preferences { get; internal set; }
        public IREXUnits Units { get; internal set; }
        public IREXManager Manager { get; internal set; }
    }

    // The product part of the newer context: objects and data by position
    public class REXProduct
    {
        public REXInterfaceType Type { get; set; }
        public string VersionName { get; set; }
        public Version Version { get; set; }
        public object[] Objects { get; set; } = new object[0];
        public string[] Data { get; set; } = new string[0];
    }

    public class REXApplicationContext
    {
        public REXContextControl Control { get; } = new REXContextControl();
        public REXProduct Product { get; } = new REXProduct();
        public REXContextExtension Extension { get; } = new REXContextExtension();
        public REXContextEngine Engine { get; } = new REXContextEngine();
    }

    public class REXContext
    {
        public REXContextControl Control { get; } = new REXContextControl();
        public REXContextProduct Product { get; } = new REXContextProduct();
        public REXContextExtension Extension { get; } = new REXContextExtension();
        public REXContextEngine Engine { get; } = new REXContextEngine();

        // Product objects and data at position i get the key "i"
        public static void Set(ref REXContext target, ref REXApplicationContext source)
        {
            Copy(source.Control, target.Control, source.Extension, target.Extension, source.Engine, target.Engine);
            target.Product.Type = source.Product.Type;
            target.Product.VersionName = source.Product.VersionName;
            target.Product.Version = source.Product.Version;
            target.Product.Objects.Clear();
            target.Product.Data.Clear();
            for (int i = 0; i < source.Product.Objects.Length; i++)
                target.Product.Objects.Add(i.ToString(), source.Product.Objects[i]);
            for (int i = 0; i < source.Product.Data.Length; i++)
                target.Product.Data.Add(i.ToString(), source.Product.Data[i]);
        }

        // Product objects and data keep the order they were added in
        public static void Set(ref REXApplicationContext target, ref REXContext source)
        {
            Copy(source.Control, target.Control, source.Extension, target.Extension, source.Engine, target.Engine);
            target.Product.Type = source.Product.Type;
            target.Product.VersionName = source.Product.VersionName;
            target.Product.Version = source.Product.Version;
            target.Product.Objects = source.Product.Objects.Values.ToArray();
            target.Product.Data = source.Product.Data.Values.ToArray();
        }

        private static void Copy(REXContextControl control, REXContextControl toControl, REXContextExtension extension, REXContextExtension toExtension, REXContextEngine engine, REXContextEngine toEngine)
        {
            toControl.EngineVersion = control.EngineVersion;
            toControl.Parent = control.Parent;
            toControl.Language = control.Language;
            toControl.CultureInfoName = control.CultureInfoName;
            toControl.UnitsSystem = control.UnitsSystem;
            toControl.Mode = control.Mode;
            toControl.ControlMode = control.ControlMode;
            Fill(toControl.References, control.References);
            toExtension.Name = extension.Name;
            toExtension.Result = extension.Result;
            Fill(toExtension.References, extension.References);
            toEngine.System = engine.System;
            toEngine.Preferences = engine.Preferences;
            toEngine.Units = engine.Units;
            toEngine.Manager = engine.Manager;
        }

        private static void Fill(IDictionary<string, object> target, IDictionary<string, object> source)
        {
            target.Clear();
            foreach (KeyValuePair<string, object> item in source)
                target.Add(item.Key, item.Value);
        }
    }

    public static class REXController
    {
        // The context's product data of that name, else the engine's setting of that name, or null
        public static string GetProductData(ref REXContext context, string name)
        {
            string value;
            context.Product.Data.TryGetValue(name, out value);
            return value ?? REXEnvironment.Current?.GetRegistryData(name) as string;
        }
    }
}
