// Stand-in for the engine that loads and serves extensions: configuration, XML helpers and extension loading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Autodesk.REX.Framework
{
    public class REXConfigurationProduct
    {
        public string Platform { get; internal set; }
        public string ProgId { get; internal set; }
        public string Versions { get; internal set; }
        public string Connection { get; internal set; }
    }

    public class REXConfigurationControl
    {
        public string VersionName { get; internal set; }
        public string CompatibileVersionName { get; internal set; }
        public Dictionary<string, REXConfigurationProduct> Products { get; } = new Dictionary<string, REXConfigurationProduct>();
    }

    // Read from the assembly's configuration file (<assembly file>.config):
    // <REXConfiguration VersionName="" CompatibileVersionName=""><Product Name="acad" Platform="" ProgId="" Versions="" Connection="" /></REXConfiguration>
    // Values absent there stay empty, so callers use their own defaults.
    public static class REXConfiguration
    {
        public static REXConfigurationControl Control { get; private set; } = new REXConfigurationControl();

        public static void Initialize(Assembly assembly)
        {
            Control = new REXConfigurationControl();
            string file = assembly.Location + ".config";
            if (!File.Exists(file))
                return;
            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlNode node = document.SelectSingleNode("//REXConfiguration");
            if (node == null)
                return;
            Control.VersionName = REXXMLHelper.GetAttributeAsString(node, "VersionName");
            Control.CompatibileVersionName = REXXMLHelper.GetAttributeAsString(node, "CompatibileVersionName");
            foreach (XmlNode product in node.SelectNodes("Product"))
            {
                Control.Products[REXXMLHelper.GetAttributeAsString(product, "Name").ToLower()] = new REXConfigurationProduct
                {
                    Platform = REXXMLHelper.GetAttributeAsString(product, "Platform"),
                    ProgId = REXXMLHelper.GetAttributeAsString(product, "ProgId"),
                    Versions = REXXMLHelper.GetAttributeAsString(product, "Versions"),
                    Connection = REXXMLHelper.GetAttributeAsString(product, "Connection")
                };
            }
        }
    }

    public static class REXXMLHelper
    {
        public static bool IsAttribute(XmlNode node, string name)
        {
            return node.Attributes?[name] != null;
        }

        // "" when the attribute is missing
        public static string GetAttributeAsString(XmlNode node, string name)
        {
            return IsAttribute(node, name) ? node.Attributes[name].Value : "";
        }

        // "true" (any case) or "1"; false when the attribute is missing
        public static bool GetAttributeAsBool(XmlNode node, string name)
        {
            string value = GetAttributeAsString(node, name);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class REXApplicationInstance
    {
        private IREXApplication4 Application;

        // Loads the assembly and creates its extension application of that type name
        public bool LoadExtension(string dllPath, string typeName)
        {
            Type type = Assembly.LoadFrom(dllPath).GetType(typeName);
            Application = type == null ? null : Activator.CreateInstance(type) as IREXApplication4;
            return Application != null;
        }
    }
}
