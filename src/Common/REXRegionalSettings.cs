/*
 * Wraps a framework regional-settings object, which must be assigned through RegionalSettingsBase
 * first. Each getter casts it to IREXRegionalSettings and forwards its catalogues, its selected
 * regional entry or its form.
 */
using Autodesk.REX.Framework;

namespace REX.Common
{
    public class REXRegionalSettings : REXExtensionObject
    {
        private IREXRegionalSettings2 RegionalSettingsRef;

        public REXRegionalSettings(REXExtension Ext)
            : base(Ext)
        {

        }

        public REXCatalogues Catalogues
        {
            get
            {
                return ((IREXRegionalSettings)RegionalSettingsBase).Catalogues;
            }
        }

        public REXRegional Regional
        {
            get
            {
                return ((IREXRegionalSettings)RegionalSettingsBase).Selected;
            }
        }

        public IREXRegionalSettingsForm Form
        {
            get
            {
                return ((IREXRegionalSettings)RegionalSettingsBase).Form;
            }
        }

        /// <summary>
        /// The setter accepts null unchecked. Any forwarding getter read while it is null throws
        /// NullReferenceException.
        /// </summary>
        public IREXRegionalSettings2 RegionalSettingsBase
        {
            set 
            { 
                RegionalSettingsRef = value;
            }
            get 
            { 
                return RegionalSettingsRef; 
            }
        }
    }
}
