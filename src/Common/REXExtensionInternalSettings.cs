/*
 * Loads an extension's settings from settings.xml files and keeps the parsed results in fields.
 * Files are read in a fixed order: the assembly's Configuration folder, then the default, machine
 * and user module paths. Each file's ROXML/settings/control section sets the language and UI
 * flags, visibility and updater, and appends context entries. Architecture and operating-system
 * rules decide whether each context entry is supported. Nodes the parser does not recognise are
 * passed to the virtual OnParse, which subclasses such as ExtensionSettings override.
 */
using System;

using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using System.Security.Permissions;
using System.IO;
using System.Xml;

using REX.Common;
using Autodesk.REX.Framework;

namespace REX.Common
{
    internal class REXExtensionBaseSettings
    {
        private REXEnvironment EnvRef;
        private REXContext CtxRef;

        /// <summary>
        /// Filled from the "languages" node; Valid records that the node was seen, and a later file
        /// overwrites an earlier one.
        /// </summary>
        public REXExtensionSettingsLanguages Languages = new REXExtensionSettingsLanguages();
        public REXExtensionSettingsUserInterface UserInterface = new REXExtensionSettingsUserInterface();

        /// <summary>
        /// Grows with each file loaded and is never cleared, so the same context name can appear
        /// more than once. FindContext returns the first match, which is the entry from the
        /// earliest file read.
        /// </summary>
        private List<REXExtensionSettingsContext> Contexts = new List<REXExtensionSettingsContext>();

        /// <summary>
        /// <para>REXExtensionBaseSettings - class constructor.</para>
        /// 
        /// </summary>
        public REXExtensionBaseSettings(REXContext Ctx)
        {
            CtxRef = Ctx;
            // The environment is built from the product version name and is used to resolve the
            // module configuration folders.
            EnvRef = new REXEnvironment (Ctx.Product.VersionName);
        }

        public virtual bool LoadSettings()
        {
            // Loads the layers for the extension name stored in the context; REXExtensionSettings
            // overrides this to ask the extension for its name.
            return LoadContextSettings(CtxRef.Extension.Name);
        }

        public virtual bool LoadContextSettings(string CtxName)
        { 
            // Layers load in order, from the assembly folder to the user configuration. The first
            // failing layer stops the method with false, so later layers are not read.
            if (!LoadSettings(System.IO.Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), "Configuration")))
                return false;

            if ( !LoadSettings(EnvRef.GetModulePath(REXEnvironment.PathType.Default, CtxName)))
            {
                return false;
            }

            if (!LoadSettings(EnvRef.GetModulePath(REXEnvironment.PathType.MachineConfiguration , CtxName)))
            {
                return false;
            }

            if (!LoadSettings(EnvRef.GetModulePath(REXEnvironment.PathType.UserConfiguration, CtxName)))
            {
                return false;
            }

            return true;
        }

        public bool LoadSettings(string Folder)
        {
            try
            {
                string directory_path = Folder;
                // An empty folder path counts as failure, while a missing settings.xml below
                // counts as success because that layer is optional.
                if (directory_path == "")
                    return false; // Unsuccess

                // Built with a backslash separator rather than Path.Combine.
                string xmlFileName = directory_path + "\\settings.xml";

                if (!File.Exists(xmlFileName))
                    return true;

                return this.LoadSettingsXML(xmlFileName);
            }
            catch (Exception ex)
            {
                // Catches what LoadSettingsXML lets through, including file access errors, logs it
                // and reports failure.
                REXLogger.Log("Load settings xml data exception!" , ex);
                return false;
            }
        }

        public REXExtensionSettingsContext FindContext(string Name)
        {
            foreach (REXExtensionSettingsContext ctx in Contexts)
            {
                // Names are compared after lower-casing, so "Main" and "main" match.
                if (ctx.Name.ToLower () == Name.ToLower ())
                {
                    return ctx;
                }
            }

            return null;
        }

        public REXExtensionSettingsContext FindContext(string Name, string SubName)
        {
            foreach (REXExtensionSettingsContext ctx in Contexts)
            {
                // Both the name and the sub-name must match after lower-casing.
                if (ctx.Name.ToLower() == Name.ToLower() && ctx.SubName.ToLower() == SubName.ToLower())
                {
                    return ctx;
                }
            }

            return null;
        }

        public REXEnvironment GetREXEnvironment
        {
            get
            {
                return EnvRef;
            }
        }

        /// <summary>
        /// OnParse - XML parser for the Window
        /// </summary>
        /// <returns>true if succeeded.</returns>
        public virtual bool OnParse (XmlNode Node)
        {
            // The base parser accepts every unrecognised node, so such nodes do not make loading
            // fail.
            return true;
        }
        
        #region [ REXExtensionSettings  - public properies ]

        /// <summary>
        /// Set from the control node's "updater" element; the last loaded file that has one wins.
        /// </summary>
        public bool Updater
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the raw "contexts" attribute of the "visibility" element; the last loaded file
        /// that has one wins.
        /// </summary>
        public string Visibility
        {
            get;
            set;
        }

        #endregion [ public properties ]

        #region [ REXExtensionSettings  - private methods ]

        /// <summary>
        /// LoadSettingsXML - parser for XML
        /// </summary>
        /// <returns>true if succeeded.</returns>
        protected bool LoadSettingsXML(string FullPath)
        {
            bool Success = true;
            try
            {
                XmlDocument Doc = new XmlDocument();
                // With no resolver, the document does not fetch external DTDs or entities while
                // loading.
                Doc.XmlResolver = null;
                Doc.Load(FullPath);

                if (Doc.HasChildNodes)
                {
                    for (int i = 0; i < Doc.ChildNodes.Count; i++)
                    {
                        // The ROXML root goes to the dedicated parser, and its failure returns
                        // false at once. Other top-level nodes, such as the XML declaration or
                        // comments, go to OnParse, and their results are ANDed into Success.
                        if (Doc.ChildNodes[i].Name == "ROXML")
                        {
                            if (!this.ParseSettingsXMLROXML(Doc.ChildNodes[i]))
                            {
                                return false;
                            }
                            continue;
                        }

                        Success &= this.OnParse(Doc.ChildNodes[i]);
                    }
                }
            }
            catch (XmlException ex)
            {
                // Only XmlException is handled here; other exceptions propagate to
                // LoadSettings(string), which logs them.
                REXLogger.Set("Engine");
                REXLogger.Log("Parse settings xml data exception!", ex);
                return false;
            }

            return Success;
        }

        /// <summary>
        /// ParseSettingsXMLROXML - parser for XML ROXML node
        /// </summary>
        /// <returns>true if succeeded.</returns>
        private bool ParseSettingsXMLROXML(XmlNode Node)
        {
            bool Success = true;

            if (Node.HasChildNodes)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    // Only the "settings" child is parsed here; its failure ends parsing at once,
                    // and other children go to OnParse.
                    if (Node.ChildNodes[i].Name == "settings")
                    {
                        if (!this.ParseSettingsXMLSettings(Node.ChildNodes[i]))
                        {
                            return false;
                        }
                        continue;
                    }

                    Success &= this.OnParse(Node.ChildNodes[i]);
                }
            }

            return Success;
        }

        /// <summary>
        /// ParseSettingsXMLSettings - parser for XML of the application node
        /// </summary>
        /// <returns>true if succeeded.</returns>
        private bool ParseSettingsXMLSettings(XmlNode Node)
        {
            bool Success = true;

            if (Node.HasChildNodes)
            {
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    // Only the "control" child is parsed here; other children go to OnParse.
                    if (Node.ChildNodes[i].Name == "control")
                    {
                        if (!this.ParseSettingsControl(Node.ChildNodes[i]))
                        {
                            return false;
                        }
                        continue;
                    }

                    Success &= this.OnParse(Node.ChildNodes[i]);
                }
            }

            return Success;
        }


        /// <summary>
        /// Returns false, meaning the context is disabled, when the current OS matches any entry.
        /// The input is a ';'-separated list of "operator version [architecture]" entries. For
        /// example, "&lt; 6.1" on OS 6.0.6002 matches and returns false. If an architecture is
        /// given, it must also equal the process architecture.
        /// </summary>
        public bool CheckOperatingSystem(string osDisable)
        {

            if (!string.IsNullOrEmpty(osDisable))
            {
                // Empty pieces, such as the one after a trailing ';', are skipped.
                string[] os_list = osDisable.Split(new char[] {';'});
                foreach (string os in os_list)
                {
                    if (!string.IsNullOrEmpty(os))
                    {
                        string[] os_params = os.Split(new char[] {' '});

                        Version osVersion =  System.Environment.OSVersion.Version;
                        string osArchitecture = "";

                        string os_compare = "=";

                        if (os_params.Length > 0)
                        {
                            os_compare = os_params[0];
                        }

                        if (os_params.Length > 1)
                        {
                            // A malformed version string makes the Version constructor throw. A
                            // two-part version leaves Build at -1, so "= 6.1" never equals
                            // 6.1.7601, while ">= 6.1" matches it.
                            osVersion = new Version(os_params[1]);

                            if (os_params.Length > 2)
                            {
                                osArchitecture = os_params[2];
                            }

                            bool on_compare = false;

                            // An operator other than the five listed never matches, so that entry
                            // is ignored.
                            if ((os_compare == "=") && (System.Environment.OSVersion.Version == osVersion))
                                on_compare = true;

                            if ((os_compare == "<") && (System.Environment.OSVersion.Version < osVersion))
                                on_compare = true;

                            if ((os_compare == ">") && (System.Environment.OSVersion.Version > osVersion))
                                on_compare = true;

                            if ((os_compare == "<=") && (System.Environment.OSVersion.Version <= osVersion))
                                on_compare = true;

                            if ((os_compare == ">=") && (System.Environment.OSVersion.Version >= osVersion))
                                on_compare = true;

                            if (on_compare)
                            {
                                // An entry with an architecture that differs from the process
                                // architecture is skipped, and the scan goes on to the next entry.
                                if (!string.IsNullOrEmpty(osArchitecture))
                                {
                                    if (REXLibrary.GetProcessArchitecture() == osArchitecture)
                                    {
                                        return false;
                                    }
                                }
                                else
                                    return (false);
                            }


                        }
                        else
                            break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// ParseSettingsControl - parser for XML of the control node
        /// </summary>
        /// <returns>true if succeeded.</returns>
        private bool ParseSettingsControl(XmlNode Node)
        {
            // Language
            if (Node.HasChildNodes)
            {
                // "languages", "userinterface" and "context" are matched case-sensitively, while
                // "visibility" and "updater" are matched in any case.
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                {
                    if (Node.ChildNodes[i].Name == "languages")
                    {
                        this.Languages.Supported = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsBool(Node.ChildNodes[i], "supported");
                        this.Languages.Valid = true;
                    }
                    if (Node.ChildNodes[i].Name == "userinterface")
                    {
                        this.UserInterface.Supported = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsBool(Node.ChildNodes[i], "supported");
                        this.UserInterface.Valid = true;
                    }

                    if (Node.ChildNodes[i].Name.ToLower () == "visibility")
                    {
                        this.Visibility = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "contexts");
                    }

                    if (Node.ChildNodes[i].Name.ToLower() == "updater")
                    {
                        this.Updater = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsBool(Node.ChildNodes[i], "supported");
                    }

                	if (Node.ChildNodes[i].Name == "context")
                	{
                        REXExtensionSettingsContext Ctx = new REXExtensionSettingsContext ();

                        Ctx.Name = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "name");
                        Ctx.SubName = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "subname");
                        Ctx.MinVersion = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "version");
                        Ctx.Options = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "optionlist");
                        Ctx.Supported = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsBool(Node.ChildNodes[i], "supported");
                        Ctx.Languages = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "languages");
                        Ctx.Architecture = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "architecture");

                        Ctx.OperatingSystem = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "os.disable");

                        // Style and xaml overwrite the context's defaults only when present and
                        // non-empty.
                        if (Autodesk.REX.Framework.REXXMLHelper.IsAttribute(Node.ChildNodes[i], "style"))
                        {
                            string Style = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "style");
                            if (!string.IsNullOrEmpty(Style))
                            {
                                Ctx.Style = Style;
                            }
                        }


                        if (Autodesk.REX.Framework.REXXMLHelper.IsAttribute(Node.ChildNodes[i], "xaml"))
                        {
                            string StyleName = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "xaml");
                            if (!string.IsNullOrEmpty(StyleName))
                            {
                                Ctx.StyleName = StyleName;
                            }
                        }

                        // Parameters
                        if (!Autodesk.REX.Framework.REXXMLHelper.IsAttribute(Node.ChildNodes[i], "parameters"))
                        {
                            Ctx.Parameters = true;
                        }
                        else
                        {
                            Ctx.ReadStatus.Parameters = true;
                            Ctx.Parameters = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsBool(Node.ChildNodes[i], "parameters");
                        }

                        // A context tied to another process architecture is marked unsupported;
                        // the OS check runs only for contexts that are still supported.
                        if (Ctx.Architecture != "")
                        {
                            if (REXLibrary.GetProcessArchitecture() != Ctx.Architecture)
                                Ctx.Supported = false;
                        }


                        if (Ctx.Supported)
                        {
                            Ctx.Supported = CheckOperatingSystem(Ctx.OperatingSystem);
                        }

                        if (Autodesk.REX.Framework.REXXMLHelper.IsAttribute(Node.ChildNodes[i], "form"))
                        {
                            Ctx.ReadStatus.ControlMode = true;

                            string Form = Autodesk.REX.Framework.REXXMLHelper.GetAttributeAsString(Node.ChildNodes[i], "form");

                            // With a "form" attribute present, any value other than "non-modal" or
                            // "control" gives Modal.
                            Ctx.ControlMode = REXControlMode.Modal;

                            if (Form == "non-modal")
                                Ctx.ControlMode = REXControlMode.NonModal;

                            if (Form == "control")
                                Ctx.ControlMode = REXControlMode.Control;
                        }

                        // Every parsed context is kept, including unsupported ones, so callers
                        // must check Supported themselves.
                        Contexts.Add(Ctx);
                	}
                }
            }
            
            // Returns true whatever the node holds; errors from the attribute helpers are not
            // caught here.
            return true;

        }
        #endregion [ REXExtensionSettings - private methods ]

    }

    /// <summary>
    /// REXExtensionSettings
    /// </summary>
    internal class REXExtensionSettings : REXExtensionBaseSettings, IREXThisExtension
    {
        private REXExtension ExtensionRef;

        public REXExtensionSettings(REXContext Ctx) : base(Ctx)
        {
        }

        /// <summary>
        /// Unlike the context-only constructor, this one stores the extension, so ThisApplication
        /// and ThisContext return values instead of null.
        /// </summary>
        public REXExtensionSettings(REXExtension Ext): base(Ext.Context)
        {
            ExtensionRef = Ext;
        }

        public override bool LoadSettings()
        {
            // Uses the name the extension reports for REXExtensionNameContext.Name instead of the
            // context's extension name.
            return LoadContextSettings(ThisExtension.OnGetExtensionName(REXExtensionNameContext.Name));
        }

        #region [ Extension Object Private members ]

        public REXExtension ThisExtension
		{
            get
            {
                return this.ExtensionRef;
            }
            set
            {
                this.ExtensionRef = value;
            }
		}

        public REXApplication ThisApplication
        {
            get
            {
                if (this.ExtensionRef != null)
                {
                    return this.ExtensionRef.ThisApplication;
                }

                return null;
            }
        }

        public REXContext ThisContext
        {
            get
            {
                if (this.ExtensionRef != null)
                {
                    // Takes the context from the extension's application (Context2), not from the
                    // context passed to the constructor.
                    return this.ExtensionRef.ThisApplication.Context2;
                }

                return null;
            }
        }

        #endregion  [ Extension Object Private members ]

    }
}

namespace REX.BelveTro
{
    /// <summary>
    /// BelveTro Settings Class
    /// </summary>
    internal class ExtensionSettings : REXExtensionSettings
    {

        /// <summary>
        /// Settings - class constructor.
        /// </summary>
        public ExtensionSettings(REXExtension Ext) : base (Ext)
        {
        }

        internal Extension ThisMainExtension
        {
            get
            {
                // Casts the stored extension to the BelveTro Extension type; the cast throws
                // InvalidCastException for any other type, and yields null when no extension is
                // set.
                return (Extension)ThisExtension;
            }
        }
        #region [ REXExtensionSettings - override methods ]

        /// <summary>
        /// OnParse - XML parser for the Window
        /// </summary>
        /// <returns>true if succeeded.</returns>
        /// 
        public override bool OnParse(System.Xml.XmlNode Node)
        {
            // Accepts every unrecognised node, so BelveTro settings files never fail on custom
            // elements.
            return true;
        }

        #endregion [ REXExtensionSettings - override methods ]

    }
}
