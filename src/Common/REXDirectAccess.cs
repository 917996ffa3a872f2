/*
 * Fills a REXContext from a Revit external command before the REX engine loads. It sets the engine
 * version, product type, command objects, message, assembly version and Revit sub-product name. It
 * then picks a culture name from Revit's language, with fallbacks, and picks a unit system from
 * the active document's display units.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;                                                   // Include XML Engine

using Autodesk.REX.Framework;
using Autodesk.Revit.ApplicationServices;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;


namespace REX.Common
{
    public class REXDirectAccess
    {
        public void PresetContext(ref REXContext Context)
        {
            Context.Control.EngineVersion = REXConst.ENG_DedicatedVersionName;
            Context.Control.Parent = null;
        }
    }

    public class REXDirectRevitAccess: REXDirectAccess
    {
        /// <summary>
        /// Case-insensitive substring test, checked in order, so a name holding both "Structure"
        /// and "MEP" yields "Structure". For example, "Revit Architecture" is lowered and yields
        /// "Architecture". A name with none of the three words yields the empty string.
        /// </summary>
        public static string GetRevitSubName(string VersionName)
        {
            string v = VersionName.ToLower();

            if (v.Contains("Structure".ToLower()))
                return "Structure";

            if (v.Contains("Architecture".ToLower()))
                return "Architecture";

            if (v.Contains("MEP".ToLower()))
                return "MEP";
            
            return "";
        }
        public static string GetRevitSubName(Autodesk.Revit.ApplicationServices.Application RevitApp)
        {
            return GetRevitSubName(RevitApp.VersionName);
        }

        public void PresetContext(ref ExternalCommandData commandData, ref string message, ref ElementSet elements , ref REXContext  Context)
        {
            PresetContext(ref Context);
            
            Context.Product.Type = REXInterfaceType.RevitAPI;

            Context.Product.Objects.Add("ExternalCommandData", commandData);
            Context.Product.Objects.Add("Elements", elements);
            
            Context.Product.Data.Add("Message", message);

            Context.Product.VersionName = REXConst.ENG_DedicatedVersionName;
            Context.Product.Data.Add("ProductVersion", Assembly.GetExecutingAssembly().GetName().Version.Major + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor);

            Context.Product.Data.Add("REX_ProductSubName", GetRevitSubName(commandData.Application.Application));
            Context.Product.Data.Add("REX_ProductSubNameDefault", "Structure");

            // Stays en-US unless Revit's language maps to a culture that passes the checks below.
            string CultureInfoName = "en-US";

            if (commandData != null && commandData.Application != null)
                CultureInfoName = MapLanguageToCultureInfoName(commandData.Application.Application.Language);


            Autodesk.REX.Framework.REXEnvironment Env = new Autodesk.REX.Framework.REXEnvironment(Context.Product.VersionName);

            // Falls back to en-US when the folder <localization path>\<product type>\<culture> is
            // missing, for example ...\RevitAPI\de-DE.
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(System.IO.Path.Combine(Env.GetPath(Autodesk.REX.Framework.REXEnvironment.PathType.Localization), Context.Product.Type.ToString()), CultureInfoName)))
                CultureInfoName = "en-US";


            // For the Structure sub-product, Spanish, Czech and Korean fall back to en-US even
            // when their localization folder exists.
            if (GetRevitSubName(commandData.Application.Application) == "Structure")
            {
                if (CultureInfoName == "es-ES" || CultureInfoName == "cs-CZ" || CultureInfoName == "ko-KR")
                    CultureInfoName = "en-US";
            }

            {
                Context.Control.Language = Autodesk.Common.AResourcesControl.Manager.GetLanguage(CultureInfoName);
                Context.Control.CultureInfoName = CultureInfoName;
            }

            // Only a METRIC display unit selects Metric; any other value selects Imperial.
            if (commandData.Application.ActiveUIDocument.Document.DisplayUnitSystem == DisplayUnit.METRIC)
                Context.Control.UnitsSystem = REXUnitsSystemType.Metric;
            else Context.Control.UnitsSystem = REXUnitsSystemType.Imperial;
        }

        /// <summary>
        /// It maps a language type of Revit with REX Culture Info Name.
        /// </summary>
        /// <param name="language">Language type of Revit</param>
        public string MapLanguageToCultureInfoName(LanguageType language)
        {
            // A non-empty string in the ForceLanguage registry value overrides Revit's language
            // and is returned without mapping. A value that is not a string becomes null through
            // "as" and is ignored.
            if (REXEnvironment.Current != null)
            {
                object oLocalCulture = REXEnvironment.Current.GetRegistryData("ForceLanguage");
                if (oLocalCulture != null)
                {
                    if (!String.IsNullOrEmpty(oLocalCulture as string))
                        return oLocalCulture as string;
                }
            }

            // Languages missing from the switch, such as English, keep this en-US default.
            string value = "en-US";

            switch (language)
            {
                case LanguageType.German:
                    value = "de-DE";
                    break;
                case LanguageType.Spanish:
                    value = "es-ES";
                    break;
                case LanguageType.French:
                    value = "fr-FR";
                    break;
                case LanguageType.Italian:
                    value = "it-IT";
                    break;
                case LanguageType.Dutch:
                    value = "nl-NL";
                    break;
                case LanguageType.Chinese_Simplified:
                    value = "zh-CN";
                    break;
                case LanguageType.Chinese_Traditional:
                    value = "zh-TW";
                    break;
                case LanguageType.Japanese:
                    value = "ja-JP";
                    break;
                case LanguageType.Korean:
                    value = "ko-KR";
                    break;
                case LanguageType.Russian:
                    value = "ru-RU";
                    break;
                case LanguageType.Czech:
                    value = "cs-CZ";
                    break;
                case LanguageType.Polish:
                    value = "pl-PL";
                    break;
                case LanguageType.Hungarian:
                    value = "hu-HU";
                    break;
                case LanguageType.Brazilian_Portuguese:
                    value = "pt-BR";
                    break;
            }

            return value;
        }

    }

}
