/*
 * Holds the string keys and fixed names that the extension framework shares. These cover resource
 * text keys, registry keys and value names, folder and file names, host product and run-context
 * names, and keys for objects and data exchanged with the host. Almost all are compile-time
 * constants, so assemblies using them copy the values when they compile. The few properties
 * instead read REXVersionControl each time, and so reflect the current configuration.
 */
using System;
using Autodesk.REX.Framework;

namespace REX.Common
{
    #region Constants
    /// <summary>
    /// Each constant's value equals its own name. The values are resource keys, not text that is
    /// shown: GetSystemText turns one into the localized string.
    /// </summary>
    internal static class REXTexts
    {
        public const string REXRSAProtectionFail = "REXRSAProtectionFail";
        public const string REXMainContextBadVersion = "REXMainContextBadVersion";
        public const string REXMainContextNotSupported = "REXMainContextNotSupported";

        public const string REXProgressLoad = "REXProgressLoad";
        public const string REXParametersBinding = "REXParametersBinding";
        public const string REXMessageNewerExtensionData = "REXMessageNewerExtensionData";

        public const string REXLevelLow = "REXLevelLow";
        public const string REXLevelHi = "REXLevelHi";
        public const string REXLevelFree = "REXLevelFree";
        public const string REXInitialization = "REXInitialization";

        public const string REXFileFilter = "REXFileFilter";
        public const string REXErrorFileFilter = "REXErrorFileFilter";

        /// <summary>
        /// Looks the key up through System.Resources.Text. A key missing from the resources gets
        /// whatever that call returns for it.
        /// </summary>
        public static string GetSystemText(IREXSystem System, string TextName)
        {
            return System.Resources.Text(TextName);
        }
    }

    internal static class REXConst
    {
        #region Public
        /// <summary>
        /// Both version-name properties forward to REXVersionControl. That class reinitializes the
        /// configuration on each read and falls back to a fixed year when the configured name is
        /// empty.
        /// </summary>
        public static string ENG_DedicatedCompatibileVersionName { get { return REXVersionControl.ENG_DedicatedCompatibileVersionName; } }
        public static string ENG_DedicatedVersionName { get { return REXVersionControl.ENG_DedicatedVersionName; } }
        /// <summary>
        /// REX_Name is the plain product name, and REX_NameInternal is the underscored form of the
        /// same name.
        /// </summary>
        public const string REX_Name = "Extensions";

        public const string REX_NameInternal = "REX_Extensions";
        #endregion

        #region Global
        /// <summary>
        /// ResLanguage : Fallback resources language
        /// </summary>
        public const long ENG_ResDefaultLanguage = 1;
        /// <summary>
        /// ResCulture : Default culture info
        /// </summary>
        public const string ENG_ResDefaultCulture = "en-US";
        #endregion

        #region File, Seek pattern
        /// <summary>
        /// File.Ext.Name : File extension name
        /// </summary>
        public const string REXFileExtensionName = "rxd";
        /// <summary>
        /// File.Ext.Name.Temp : Temp file extension name
        /// </summary>
        public const string REXFileExtensionNameTemp = "rxt";
        #endregion

        #region Server, What to use, Port
        /// <summary>
        /// The port is kept as a string, so a caller needing a number has to parse it.
        /// </summary>
        public const string SRV_ChannelPort = "9191";

        /// <summary>
        /// Name of a named mutex. Processes that open a mutex by this name share the same object.
        /// </summary>
        public const string SRV_MutexName = "REX.Service";
        #endregion

        #region Registry
        #region Pro REX
        /// <summary>
        /// On 64-bit Windows, a 32-bit view of SOFTWARE appears under Wow6432Node, which is why
        /// ENG_RegKey64 adds that level.
        /// </summary>
        public const string ENG_RegKey = @"SOFTWARE\Autodesk";
        public const string ENG_RegKey64 = @"SOFTWARE\Wow6432Node\Autodesk";

        /// <summary>
        /// Name of the product's own key under ENG_RegKey or ENG_RegKey64.
        /// </summary>
        public const string ENG_RegKeyREX = "Extensions";

        /// <summary>
        /// ValLang : Registry key value for the Extensions language.
        /// </summary>
        public const string ENG_RegKeyValLang = "Language";
        /// <summary>
        /// ValLang : Registry key value for the Extensions culture info.
        /// </summary>
        public const string ENG_RegKeyCultureInfo = "CultureInfo";

        /// <summary>
        /// Registry name that goes with ENG_RegKeyVersion.
        /// </summary>
        public const string ENG_RegKeyVersionName = "VersionName";

        /// <summary>
        /// ValEngine : Registry key value for the Extensions engine
        /// </summary>
        public const string ENG_RegKeyVal = "Engine";
        /// <summary>
        /// ValEngine.Version : Registry engine version
        /// </summary>
        public const string ENG_RegKeyVersion = "Version";

        /// <summary>
        /// The names from here on differ only in their last segment: directories, contexts, user
        /// modules, modules, documents, root, products, framework and extensions.
        /// </summary>
        public const string ENG_RegKeyValDir = "Directories";
        public const string ENG_RegKeyValContexts = "Contexts";
        public const string ENG_RegKeyValUserMod = "UserModules";
        public const string ENG_RegKeyValMod = "Modules";
        public const string ENG_RegKeyValDoc = "Documents";
        public const string ENG_RegKeyValRoot = "Root";
        public const string ENG_RegKeyValProducts = "Products";
        public const string ENG_RegKeyValFramework = "Framework";
        public const string ENG_RegKeyValExtensions = "Extensions";
        #endregion
        #endregion

        #region ENG Folders
        /// <summary>
        /// Names of single folders, with no separators. Callers combine them with a base directory.
        /// </summary>
        public const string ENG_LocConfiguration = "Configuration";
        public const string ENG_LocAssemblyCache = "AssemblyCache";

        public const string ENG_LocAssemblies = "Assemblies";

        public const string ENG_LocFoundation = "Foundation";
        public const string ENG_LocComponents = "Components";
        public const string ENG_LocInterop = "Interop";

        /// <summary>
        /// The shared-module folder and its variants per host, formed by appending ".ASD", ".Robot"
        /// or ".Revit" to "Shared".
        /// </summary>
        public const string ENG_LocModulesShared = "Shared";
        public const string ENG_LocModulesSharedASD = "Shared.ASD";
        public const string ENG_LocModulesSharedRobot = "Shared.Robot";

        public const string ENG_LocModulesSharedRevit = "Shared.Revit";
        #endregion

        #region ENG File Name Non Resource
        /// <summary>
        /// Relative paths written as verbatim strings, so the single backslash is a real separator.
        /// They need a base folder to become absolute.
        /// </summary>
        public const string ENG_UserLocationBase = @"Autodesk\REX";
        /// <summary>
        /// folder for data files common for all products
        /// </summary>
        public const string ENG_UserLocationModules = @"Autodesk\Extensions";
        /// <summary>
        /// module config file with setting for modules like in modules.xml file
        /// </summary>
        public const string ENG_FileModulesConfiguration = "REX.xml";
        /// <summary>
        /// module config file with setting for modules like in modules.xml file
        /// </summary>
        public const string ENG_FileSettings = "settings.xml";
        /// <summary>
        /// user preferences
        /// </summary>
        public const string ENG_FilePreferences = "preferences.xml";
        /// <summary>
        /// module data file with values prefixed by further pattern, so data is in format: prefix.value
        /// </summary>
        public const string ENG_FileUnitsPrefix = "units";
        #endregion

        #region App Ref
        /// <summary>
        /// Kept as a braced GUID string, so comparisons must use the same text form, braces
        /// included.
        /// </summary>
        public const string AREX_Application = "{0E60089F-323C-4141-A6B4-FF62C35C6806}";
        #endregion

        #region Layout

        /// <summary>
        /// Host product names for layout. The three sub-names are kept separately from
        /// REX_RevitName.
        /// </summary>
        public const string REX_RevitName = "Revit";
        public const string REX_RevitSubNameStructure = "Structure";
        public const string REX_RevitSubNameArchitecture = "Architecture";
        public const string REX_RevitSubNameMEP = "MEP";
        public const string REX_RevitSubNameOneBox = "";

        /// <summary>
        /// REX_ASDName and REX_RCadName are separate constants with different values.
        /// </summary>
        public const string REX_ESOPName = "ESOP";
        public const string REX_RCadName = "RCad";
        public const string REX_ASDName = "ASD";
        public const string REX_RobotName = "Robot";
        public const string REX_CBSProName = "CBSPro";
        public const string REX_Civil3DName = "Civil3D";
        /// <summary>
        /// Inventor
        /// </summary>
        public const string REX_InventorName = "Inventor";
        #endregion Layout

        #region ENG product info 
        /// <summary>
        /// File name of the product description that the product keys below belong to.
        /// </summary>
        public const string ENG_ProductXML = "product.xml";

        #region const for product information in xml ...
        /// <summary>
        /// Keys for entries in the product information: trademarks, icons, about page, names,
        /// links, options, language and bitmaps.
        /// </summary>
        public const string REX_ProductTrademarksFile = "REX_ProductTrademarksFile";


        public const string REX_ProductResIcon = "REX_Icon";
        public const string REX_ProductDataSubscriptionIcon = "SubscriptionIcon";

        public const string REX_ProductAboutHTML = "REX_ProductAboutHTML";
        public const string REX_ProductSupportAbout = "REX_ProductSupportAbout";
        public const string REX_ProductResAbout = "REX_AboutBitmap";

        public const string REX_ProductDataName = "REX_ProductName";
        public const string REX_ProductDataSubName = "REX_ProductSubName";
        public const string REX_ProductDataSubNameDefault = "REX_ProductSubNameDefault";

        public const string REX_ProductDataURL = "REX_URL";
        public const string REX_ProductDataFeedbackURL = "REX_FeedbackURL";
        public const string REX_ProductDataURLDesc = "REX_URLDescription";

        /// <summary>
        /// Loaded product object (descendant) which can be used in extension modules
        /// </summary>
        public const string REX_ProductRefObject = "REX_ProductObject";

        /// <summary>
        /// REX_Options names the options entry, and REX_Options_Subscription is one value that
        /// entry can hold.
        /// </summary>
        public const string REX_Options = "REX_Options";
        public const string REX_Options_Subscription = "subscription";
        public const string REX_Language = "REX_Language";
        public const string REX_AdditionalVersionName = "REX_AdditionalVersionName";

        public const string REX_Bitmap_About = "REX_Bitmap_About";
        /// <summary>
        /// The two bitmap keys differ only in their size suffix, 16 or 32.
        /// </summary>
        public const string REX_ProductDataBitmap_16 = "REX_Bitmap_16";
        public const string REX_ProductDataBitmap_32 = "REX_Bitmap_32";
        #endregion

        /// <summary>
        /// Marker value requesting a refresh of levels.
        /// </summary>
        public const string REX_LevelsRefresh = "REFRESH";
        #endregion

        #region Command Processing
        /// <summary>
        /// Command name for hiding the manager.
        /// </summary>
        public const string REX_ManagerCommand_Hide = "ManagerCommand_Hide";
        #endregion

        #region General Constants
        /// <summary>
        /// Name under which the parameters are known, the product name followed by ".Parameters".
        /// </summary>
        public const string REX_ParametersName = "Extensions.Parameters";
        #endregion

        #region Processing General Constants
        /// <summary>
        /// Keys for values placed on the running system: parent window, current parent, run
        /// context, selection check, no-UI flag, template path and overwrite prompt. Each is
        /// prefixed with "REX_".
        /// </summary>
        public const string ENG_SystemRefParent = "REX_Parent";
        public const string ENG_SystemRefParentCurrent = "REX_ParentCurrent";
        public const string ENG_SystemRefRunContext = "REX_RunContext";
        public const string ENG_SystemRefVerifySelection = "REX_VerifySelection";
        public const string ENG_SystemRefNoUI = "REX_NoUI";
        public const string ENG_SystemRefTemplatePath = "REX_TemplatePath";
        public const string ENG_SystemNoMessageForOverwrite = "REX_NoMessageForOverwrite";

        /// <summary>
        /// Unlike its neighbours, this key has no "REX_" prefix.
        /// </summary>
        public const string REX_ProductVersion = "ProductVersion";
        #endregion

        #region Processing RunContext General Constants

        /// <summary>
        /// The struct holds only constants, so it serves as a name group and is never needed as an
        /// instance. Values are read as REXConst.RunContext.Revit and so on.
        /// </summary>
        public struct RunContext
        {
            /// <summary>
            /// Host names used as run contexts. CBS maps to "CBSPro", the same text as
            /// REX_CBSProName.
            /// </summary>
            public const string Civil3D = "Civil3D";
            public const string Inventor = "Inventor";

            public const string RCad = "RCad";
            public const string Robot = "Robot";
            public const string Revit = "Revit";

            public const string ESOP = "ESOP";
            public const string CBS = "CBSPro";


            /// <summary>
            /// Operation names passed as run contexts, in addition to the host names above.
            /// </summary>
            public const string OperationClear = "OperationClear";
            public const string OperationUpdate = "OperationUpdate";
            public const string OperationEditTemplate = "OperationEditTemplate";

            /// <summary>
            /// The constant names begin with RCad, but their string values begin with "ASD". Code
            /// that compares run-context text sees values such as "ASDCreate".
            /// </summary>
            public const string RCadCreate = "ASDCreate";
            public const string RCadModify = "ASDModify";
            public const string RCadMcopy = "ASDMcopy";
            public const string RCadUpdate = "ASDUpdate";
            public const string RCadGenerate = "ASDGenerate";
            public const string RCadFormwork = "ASDFormwork";
            public const string RCadCreate3d = "ASDCreate3d";
            public const string RCadCreate3dShape = "ASDCreate3dShape";
            public const string RCadCreateShape = "ASDCreateShape";

            /// <summary>
            /// Two query names, one for the user interface and one for the API interface.
            /// </summary>
            public const string QueryUserInterface = "UserInterface";
            public const string QueryAPIInterface = "APIInterface";
        }
        #endregion

        #region Process General Constants
        /// <summary>
        /// Keys for Revit objects handed to an extension: elements, the external command data, a
        /// message and updater data.
        /// </summary>
        public const string REX_RevitObjectElements = "Elements";
        public const string REX_RevitObjectCommandData = "ExternalCommandData";
        public const string REX_RevitDataMessage = "Message";
        public const string REX_RevitObjectUpdaterData = "UpdaterData";

        /// <summary>
        /// Civil3DAppObject
        /// </summary>
        public const string REX_Civil3DObject = "Civil3DApplication";
        /// <summary>
        /// Key for the AutoCAD object beneath Civil 3D.
        /// </summary>
        public const string REX_Civil3DACadObject = "Civil3DACadApplication";
        /// <summary>
        /// Unlike the other names here, this workspace name contains a space.
        /// </summary>
        public const string REX_Civil3DWorkspace = "Civil 3D";

        #region RCad General Objects
        public const string REX_RCadObject = "RCad";
        public const string REX_RCadACadObject = "RCadACad";
        public const string REX_RCadRootObject = "RCadRoot";

        /// <summary>
        /// Database file names, a standard one and an imperial one, chosen by unit system.
        /// </summary>
        public const string REX_RCadDataBaseBar = "bar_rex.mdb";
        public const string REX_RCadDataBaseBarImperial = "bar_rex_imperial.mdb";
        #endregion

        #region Robot General Objects
        /// <summary>
        /// Keys for the Robot application object and its project object.
        /// </summary>
        public const string REX_RobotApplicationObject = "RobotApplication";
        public const string REX_RobotRnfProjectObject = "RobotRnfProjectObject";
        #endregion

        #region Inventor General Objects
        /// <summary>
        /// Key for the Inventor application object.
        /// </summary>
        public const string REX_InventorApplicationObject = "InventorApplication";
        #endregion

        /// <summary>
        /// Key for the root object.
        /// </summary>
        public const string REX_RootObject = "RootObject";
        #endregion

        #region RCT General Constants
        /// <summary>
        /// Every RCT value uses the "RCT:" prefix followed by a mode or a state word.
        /// </summary>
        public const string RCT_Geom_Mode = "RCT:GEOM";
        public const string RCT_Reinf_Mode = "RCT:REINF";

        /// <summary>
        /// Two values for the same setting, one meaning enabled and one meaning disabled.
        /// </summary>
        public const string RCT_Geom_Dim_Fixed_Enabled = "RCT:FIXED_ON";
        public const string RCT_Geom_Dim_Fixed_Disabled = "RCT:FIXED_OFF";
        #endregion

        #region Manager Geo-reinforcement General Constants
        /// <summary>
        /// Resource keys for a module's description and its version information.
        /// </summary>
        public const string ENG_ResModuleDescription = "REX_ModuleDescription";
        public const string ENG_ResVersionInfo = "REX_VersionInfo";
        #endregion

        #region Manager 2d General Constants
        /// <summary>
        /// One key queries an interactive command and the other calls it.
        /// </summary>
        public const string REX_InteractiveCommandQuery = "REX_InteractiveCommandQuery";
        public const string REX_InteractiveCommandCall = "REX_InteractiveCommandCall";
        #endregion        

        #region Units
        /// <summary>
        /// Key names inside one unit entry: the id, the interface id, the data and the suffix.
        /// </summary>
        public const string ENG_UnitDataId = "Id";
        public const string ENG_UnitDataIdInterface = "IdInterface";

        public const string ENG_UnitData = "Data";
        public const string ENG_UnitDataSuffix = "Suffix";

        /// <summary>
        /// Names of the two unit collections, Units and InterfaceUnits.
        /// </summary>
        public const string ENG_Units = "Units";
        public const string ENG_InterfaceUnits = "InterfaceUnits";
        #endregion

        #region Version depended constrants (Product dependent constrants are used ONLY for apropriate product version which is set by environment variable, such this dados product. For other product version will be there used another one)
        /// <summary>
        /// The fallback is picked by testing Platform. When the CIVIL3D product entry exists with a
        /// non-empty Platform, its ProgId is returned as it is. When there is no entry or the
        /// Platform is empty, the fixed ProgID string is returned.
        /// </summary>
        public static string REX_Civil3DProgIdApp
        {
            get
            {
                REXConfigurationProduct config = REXVersionControl.GetConfigurationProduct(REXInterfaceType.CIVIL3D);

                if (config == null || String.IsNullOrEmpty(config.Platform) == true) return "AeccXUiLand.AeccApplication.8.0";

                return config.ProgId;
            }
        }

        /// <summary>
        /// Forwards to REXVersionControl, which reads the ACAD product entry and falls back to a
        /// fixed connection name.
        /// </summary>
        public static string REX_RCadConnection
        {
            get { return REXVersionControl.REX_RCadConnection; }
        }
        #endregion

        #region Regional settings
        /// <summary>
        /// Data keys for a command's description and image in the regional settings.
        /// </summary>
        public struct RegionalSettings
        {
            public const string Data_CommandDescription = "CommandDescription";
            public const string Data_CommandImage = "CommandImage";
        }
        #endregion
        #region Journaling
        /// <summary>
        /// Keys under which journaling stores a module's name and data.
        /// </summary>
        public struct Journaling
        {
            public const string ModuleName = "REXJournalingModuleName";
            public const string ModuleData = "REXJournalingModuleData";
        }
        #endregion
    }
    #endregion
}
