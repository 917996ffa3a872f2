using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// A thin wrapper around the engine's manager. REXSystem sets ManagerBase in its constructor.
    /// </summary>
    public class REXManager : REXExtensionObject
    {
        private IREXManager ManagerRef;

        public REXManager(REXExtension Ext)
            : base(Ext)
        {

        }

        public IREXManager ManagerBase
        {
            set
            {
                ManagerRef = value;
            }
            get
            {
                return ManagerRef;
            }
        }
    }
}
