using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace REX.Common
{
    /// <summary>
    /// Template for saving Results help.
    /// </summary>
    public class REXResults : REXExtensionData
    {
        /// <summary>
        /// The base constructor runs first, so this data type replaces any default the base
        /// assigned.
        /// </summary>
        public REXResults(REXExtension Ext)
            : base(Ext)
        {
            DataTypeVal = DataType.Results; // Default module data type,
                                            // ensure the Results as default.
        }
    }
}
