using System;
using System.Collections.Generic;
using Autodesk.REX.Framework;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using REX.Common.Events;
using REX.Common.Events.Revit;
using REX.Common.Revit.Storage;
using REX.Common.Revit.Units;
using REX.Common.Revit.Parameters;
using REX.Common.Revit.Utility;

namespace REX.Common
{
    /// <summary>
    /// Class REXRevitAccess to access to IREXExtensionAccess interface application and context dependents functions.
    /// This class includes access to a particular Autodesk Revit product.
    /// </summary>
    public class REXRevitAccess : IREXExtensionAccess3
    {
        public REXRevitEventService EventService
        {
            get;
            set;
        }

        /// <summary>
        /// Build strings in the form "date_time". SP3 and SP4 have identical values, so they
        /// compare Equal.
        /// </summary>
        public class Versions
        {
            public const string v2008 = "20070410_1700";
            public const string v2008_SP1 = "20070607_1700";
            public const string v2008_SP2 = "20070810_1700";
            public const string v2008_SP3 = "20071109_2345";
            public const string v2008_SP4 = "20071109_2345";
            public const string v2009_A = "Development Build";
            public const string v2009_A2 = "20071210_0209";
        }

        public enum CompareVersionsResult
        {
            Unknown = 0,
            Lesser = 1,
            Equal = 2,
            Greater = 3,
            Error = 4
        }


        /// <summary>
        /// Set only when parameters are in use; Create may set it back to null.
        /// </summary>
        internal REXParametersProxy ParametersRef = null;

        public bool AutoSelectionRestore = false;

        public bool UsingParameters = true;

        public REXRevitAccess(REXApplication App)
        {
            AppRef = App;
        }

        private REXRevitContextAccess RevitContextRef = null;

        private REXApplication AppRef = null;

        private REXExtension ExtRef = null;



        /// <summary>
        /// The Revit context and event service are built only when the product type is REX_REVIT.
        /// On other products RevitContextRef stays null, and every method that uses it first checks
        /// the product type.
        /// </summary>
        public void Initialize()
        {
            ExtRef = AppRef.ThisExtension;
            
            if (AppRef.Context2.Product.Type == REXInterfaceType.REX_REVIT)
            {
                RevitContextRef = new REXRevitContextAccess(this);
                RevitContextRef.Initialize();

                InitializeEventService();

            }

        }

        private void InitializeEventService()
        {
            EventService = new REXRevitEventService(this.UIApplication, this.ThisExtension);
        }

        /// <summary>
        /// GetExtension is called before the context is created. Any exception is logged as
        /// CRITICAL and Create returns false.
        /// </summary>
        public bool Create()
        {
            try
            {
                AppRef.GetExtension();

                if (AppRef.Context2.Product.Type == REXInterfaceType.REX_REVIT)
                {
                    return RevitContextRef.Create();
                }

                return true;
            }
            catch (Exception exc)
            {
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Error create REXRevitAccess (REX Parameters)!", exc);
                return false;
            }

        }


        public void Update()
        {
            if (AppRef.Context2.Product.Type == REXInterfaceType.REX_REVIT)
            {
                RevitContextRef.Update();
            }
        }

        /// <summary>
        /// Event handlers are detached before the context is destroyed.
        /// </summary>
        public bool Destroy()
        {
            if (EventService != null)
                EventService.Detach();

            if (AppRef.Context2.Product.Type == REXInterfaceType.REX_REVIT)
            {
                return RevitContextRef.Destroy();
            }

            return true;
        }

        public void Detach()
        {
            if (EventService != null)
                EventService.Detach();
        }

        /// <summary>
        /// Event(REXAccess.REXAccessEvent Ev)
        /// Class to REXAccess.REXAccessEvent.SaveJournalingData / REXAccess.REXAccessEvent.LoadJournalingData events access.
        /// This event is called when a command is executed. You must recall from your Data class all change in data registered during the command execution. 
        /// In Revit context you have to do after command executition for better performance
        /// </summary>
        /// <param name="Ev">REXAccessEvent</param>
        /// <returns>bool</returns>
        public bool Event(REXAccess.REXAccessEvent Ev)
        {
            if (AppRef.Context2.Product.Type == REXInterfaceType.REX_REVIT)
            {
                return RevitContextRef.Event(Ev);
            }
            return false;
        }

        /// <summary>
        /// CommandData()
        /// Get the Autodesk.Revit.UI.ExternalCommandData object associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.UI.ExternalCommandData</returns>
        public ExternalCommandData CommandData()
        {
            // Looks up the object by named key, then by key "0", then by position 0 of the older
            // Objects array. A failed cast or lookup returns null.
            try
            {
                Object o = null;
                if (AppRef.ContextProduct2.Objects.TryGetValue("ExternalCommandData", out o))
                {
                    return (ExternalCommandData)o;
                }
                if (AppRef.ContextProduct2.Objects.TryGetValue("0", out o))
                {
                    return (ExternalCommandData)o;
                }
                if (AppRef.ContextProduct.Objects != null && AppRef.ContextProduct.Objects.Length > 0)
                {
                    return (ExternalCommandData)AppRef.ContextProduct.Objects[0];
                }
            }
            catch
            {
            }
            return null;
        }

        public UpdaterData UpdaterData()
        {
            try
            {
                Object o = null;
                // The "as" cast gives null for a wrong type instead of throwing.
                if (AppRef.ContextProduct2.Objects.TryGetValue("UpdaterData", out o))
                {
                    return o as UpdaterData;
                }
            }
            catch
            {
            }
            return null;
        }


        /// <summary>
        /// Elements()
        /// Get the Autodesk.Revit.DB.ElementSet object associated to the context (field Objects).
        /// This object is available on all context associated to "Custom" event (ex. a Command Event execute after a command run).
        /// </summary>
        /// <returns>Autodesk.Revit.DB.ElementSet</returns>
        public ElementSet Elements()
        {
            // Uses the same lookup chain as CommandData, but with key "1" and position 1.
            try
            {
                Object o = null;
                if (AppRef.ContextProduct2.Objects.TryGetValue("Elements", out o))
                {
                    return (ElementSet)o;
                }
                if (AppRef.ContextProduct2.Objects.TryGetValue("1", out o))
                {
                    return (ElementSet)o;
                }
                if (AppRef.ContextProduct.Objects != null && AppRef.ContextProduct.Objects.Length > 1)
                {
                    return (ElementSet)AppRef.ContextProduct.Objects[1];
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Message()
        /// Get the string message/argument associated to the context (field Objects).
        /// This string is only available on "Custom" event context (ex. a Command Event execute after a command run).
        /// </summary>
        /// <returns>System.String</returns>
        public String Message()
        {
            // Key "0" is shared with CommandData, so when it holds command data the cast fails and
            // an empty string is returned. Never returns null for a missing message.
            try
            {
                Object o = null;
                if (AppRef.ContextProduct2.Objects.TryGetValue("Message", out o))
                {
                    return (String)o;
                }
                if (AppRef.ContextProduct2.Objects.TryGetValue("0", out o))
                {
                    return (String)o;
                }
                if (AppRef.ContextProduct.Data != null && AppRef.ContextProduct.Data.Length > 0)
                {
                    return AppRef.ContextProduct.Data[0];
                }
            }
            catch
            {
            }
            return "";
        }

        public bool IsStructure
        {
            get
            {
                return REXDirectRevitAccess.GetRevitSubName(Application()) == "Structure";
            }
        }

        public bool IsArchitecture
        {
            get
            {
                return REXDirectRevitAccess.GetRevitSubName(Application()) == "Architecture";
            }
        }

        public bool IsMEP
        {
            get
            {
                return  REXDirectRevitAccess.GetRevitSubName(Application()) == "MEP";
            }
        }

        /// <summary>
        /// Expects exactly one underscore with an integer on each side; for "20071210_0209"
        /// vd=20071210 and vb=209. Both outputs are -1 on failure.
        /// </summary>
        private bool ParseVersion(String Version, out int vd, out int vb)
        {
            vd = -1;
            vb = -1;

            String[] ary = Version.Split('_');
            if (ary.Length != 2)
            {
                return false;
            }
            if (!int.TryParse(ary[0], out vd))
            {
                return false;
            }

            if (!int.TryParse(ary[1], out vb))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The result tells how the given version compares with the running Revit: Lesser means the
        /// argument is older. Dates are compared first and times only when the dates match. Unknown
        /// is returned when no application is available.
        /// </summary>
        public CompareVersionsResult CompareVersions(String Version)
        {
            Autodesk.Revit.ApplicationServices.Application app = Application();

            if (app != null)
            {
                String revitversion = app.VersionBuild;

                // A development build is treated as the v2009_A2 build so it can still be parsed.
                if (revitversion == "Development Build")
                {
                    revitversion = Versions.v2009_A2;
                }

                // An exact match with the running build string counts as Equal without any parsing.
                if (app.VersionBuild == Version)
                {
                    return CompareVersionsResult.Equal;
                }

                int[] vd = new int[2], vb = new int[2];
                if (!ParseVersion(Version, out vd[0], out vb[0]))
                {
                    return CompareVersionsResult.Error;
                }

                if (!ParseVersion(revitversion, out vd[1], out vb[1]))
                {
                    return CompareVersionsResult.Error;
                }

                if (vd[0] == vd[1])
                {
                    if (vb[0] == vb[1])
                    {
                        return CompareVersionsResult.Equal;
                    }
                    else if (vb[0] < vb[1])
                    {
                        return CompareVersionsResult.Lesser;
                    }
                    else
                    {
                        return CompareVersionsResult.Greater;
                    }
                }
                else if (vd[0] < vd[1])
                {
                    return CompareVersionsResult.Lesser;
                }
                else
                {
                    return CompareVersionsResult.Greater;
                }
            }

            return CompareVersionsResult.Unknown;
        }

        /// <summary>
        /// Application()
        /// Get the Autodesk.Revit.ApplicationServices.Application object associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.ApplicationServices.Application</returns>
        public Autodesk.Revit.ApplicationServices.Application Application()
        {
            // Any failure while reaching the application returns null instead of throwing.
            try
            {
                if (CommandData() != null)
                {
                    return CommandData().Application.Application;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// UIApplication()
        /// Get the Autodesk.Revit.UI.UIApplication object associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.UI.UIApplication</returns>
        public Autodesk.Revit.UI.UIApplication UIApplication
        {
            get
            {
                try
                {
                    if (CommandData() != null)
                    {
                        return CommandData().Application;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// UIDocument()
        /// Get the Autodesk.Revit.UI.UIDocument object associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.UI.UIDocument</returns>
        public Autodesk.Revit.UI.UIDocument ActiveUIDocument
        {
            get
            {
                try
                {
                    if (CommandData() != null)
                    {
                        return CommandData().Application.ActiveUIDocument;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Document()
        /// Get the Autodesk.Revit.DB.Document object associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.DB.Document</returns>
        public Autodesk.Revit.DB.Document ActiveDocument
        {
            get
            {
                try
                {
                    if (CommandData() != null)
                    {
                        // Without an active UI document the property throws, and the catch turns
                        // that into null.
                        return CommandData().Application.ActiveUIDocument.Document;
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Selection()
        /// Get the Autodesk.Revit.UI.Selection.Selection object of the UIDocument associated to the context (field Objects).
        /// This object is available on all context associated to an "Autodesk Revit".
        /// </summary>
        /// <returns>Autodesk.Revit.UI.Selection.Selection</returns>
        public Autodesk.Revit.UI.Selection.Selection Selection
        {
            get
            {
                try
                {
                    if (CommandData() != null)
                    {
                        UIDocument uidoc = ActiveUIDocument;
                        if (uidoc != null)
                        {
                            return uidoc.Selection;
                        }
                    }
                }
                catch { }
                return null;
            }
        }

        private List<int> SelectedElementsIds = new List<int>();


        public IREXStorage<Element> Parameters
        {
            get
            {
                // Throws when ParametersRef is null, that is when parameters are not in use.
                return ParametersRef.Parameters;
            }
        }

        internal bool SetupParameters()
        {
            return ParametersRef.Parameters.Setup(AppRef.GetExtension());
        }

        internal bool RegionalSettingsChanged()
        {
            // The preferences are passed on as IREXPreferences2; if they do not implement it, null
            // is passed.
            return ParametersRef.Parameters.SaveRegionalSettings(ThisContext.Engine.Preferences as IREXPreferences2);
        }

        public REXExtension ThisExtension
        {
            get
            {
                return ExtRef;
            }
            set
            {
                ExtRef = value;
            }
        }

        public REXApplication ThisApplication
        {
            get
            {
                return AppRef;
            }
        }

        public Autodesk.REX.Framework.REXContext ThisContext
        {
            get
            {
                return AppRef.Context2;
            }
        }
    }
}
