using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using REX.Common;
using REX.Common.Revit.Storage;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// This is the schema for extensions data stored in element.
    /// </summary>
    [REXSchema("{F747CE28-BC41-4B69-AC3E-7A1422262D1B}", "REXStorageRegionalSettings")]
    public class REXStorageRegionalSettings : REXSchemaClass, IDisposable
    {
        /// <summary>
        /// Removes existing REXStorageRegionalSettings
        /// </summary>
        private bool remove;
        /// <summary>
        /// Open the existing Storage as a ReadOnly element.
        /// NOTE: Dispose method doesn't call the Save method when data is read only.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public REXStorageRegionalSettings(Element element, bool remove = false)
        {
            // Kept so that Dispose does not save after a removal.
            this.remove = remove;
            this.ReadOnly = true;
            // Empty default, used when the element holds no stored regional settings.
            this.RegionalSettingsXML = "";

            // Either loads existing data or removes it. A removing instance never saves.
            if (!remove)
            {
                this.Load(element);
            }
            else
            {
                this.Remove(element);
            }
        }

        #region Regional Settings

        /// <summary>
        /// Regional Settings - Units data in XML
        /// </summary>
        [REXSchemaProperty]
        public string RegionalSettingsXML { get; set; }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Calls the Save method, when ReadOnly option is false.
        /// </summary>
        public void Dispose()
        {
            // Writable instances persist on dispose only, so the XML must be assigned before the
            // using block ends.
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }

        #endregion
    }
}
