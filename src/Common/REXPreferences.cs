using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// A thin wrapper around the engine's preferences. REXSystem sets PreferencesBase in its
    /// constructor.
    /// </summary>
    public class REXPreferences : REXExtensionObject
    {
        private IREXPreferences PreferencesRef;

        public REXPreferences(REXExtension Ext)
            : base(Ext)
        {

        }

        public IREXPreferences PreferencesBase
        {
            set
            {
                PreferencesRef = value;
            }
            get
            {
                return PreferencesRef;
            }
        }

        public IREXPreferences2 PreferencesBase2
        {
            get
            {
                return (IREXPreferences2)PreferencesRef;
            }
        }
    }
}
