using System;
using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// The languages element of settings.xml; Valid is set once the element was read.
    /// </summary>
    public class REXExtensionSettingsLanguages
    {
        public bool Supported;
        public bool Valid;
    }

    /// <summary>
    /// The userinterface element of settings.xml; Valid is set once the element was read.
    /// </summary>
    public class REXExtensionSettingsUserInterface
    {
        public bool Supported;
        public bool Valid;
    }

    /// <summary>
    /// One context element of settings.xml.
    /// </summary>
    public class REXExtensionSettingsContext
    {
        /// <summary>
        /// Options of the optionlist attribute; each is written as its lower-case name
        /// (REXConst.REX_Options_Subscription).
        /// </summary>
        public enum OptionList
        {
            Subscription
        }

        /// <summary>
        /// Which optional attributes the context element had.
        /// </summary>
        public class ReadFlags
        {
            public bool Parameters;
            public bool ControlMode;
        }

        public string Name;
        public string SubName;
        public string MinVersion;
        public string Options;
        public bool Supported;
        public string Languages;
        public string Architecture;
        public string OperatingSystem;
        public string Style;
        public string StyleName;
        public bool Parameters;
        public REXControlMode ControlMode;
        public ReadFlags ReadStatus = new ReadFlags();

        /// <summary>
        /// True when the option is one of the names in Options, separated by ";", "," or spaces.
        /// </summary>
        public bool CheckOption(OptionList Option)
        {
            return Options != null && Array.IndexOf(Options.Split(';', ',', ' '), Option.ToString().ToLower()) >= 0;
        }
    }
}
