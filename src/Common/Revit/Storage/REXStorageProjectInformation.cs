using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using REX.Common;
using REX.Common.Revit.Storage;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// This is the schema for data stored in ProjectInformation element, for example
    /// second date for Revit parameters to check the unsynchronized changes - when data
    /// stored in extension don't have to be same as parameters data.
    /// </summary>
    [REXSchema("{A374C6A6-0384-41A3-B052-7947262D222F}", "REXStorageProjectInformation")]
    public class REXStorageProjectInformation : REXSchemaClass, IDisposable
    {
        /// <summary>
        /// Removes existing REXStorageProjectInformation
        /// </summary>
        private bool remove;
        /// <summary>
        /// Open the existing Storage as a ReadOnly element.
        /// NOTE: Dispose method doesn't call the Save method when data is read only.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Version of the stored data
        /// </summary>
        [REXSchemaProperty]
        public string Version { get; set; }
        /// <summary>
        /// Backing field for DynamicUpdateExtensions; it starts empty, so a Load that finds no
        /// stored data leaves an empty map rather than null.
        /// </summary>
        public Dictionary<string, bool> dynamicUpdateExtensions = new Dictionary<string, bool>();

        /// <summary>
        /// Constructor
        /// </summary>
        public REXStorageProjectInformation(Element element, bool remove = false)
        {
            // The flag is kept so that Dispose can skip Save after a removal; otherwise disposing
            // would write back the storage that was just removed.
            this.remove = remove;
            // Defaults apply when nothing is stored: read-only, dynamic update on, empty version.
            // Load overwrites them only when data exists.
            this.ReadOnly = true;
            this.EnableDynamicUpdate = true;
            this.Version = "";

            // Construction either loads or removes, never both. A removing instance carries only
            // the defaults set above.
            if (!remove)
            {
                this.Load(element);
            }
            else
            {
                this.Remove(element);
            }
        }

        #region Dynamic Update Settings

        /// <summary>
        /// Stored global switch. It defaults to true, so a project without stored data reports
        /// dynamic update as enabled.
        /// </summary>
        [REXSchemaProperty]
        public bool EnableDynamicUpdate { get; set; }

        /// <summary>
        /// Dynamic Update Settings for Extensions
        /// </summary>
        [REXSchemaProperty(typeof(string), typeof(bool))]
        public Dictionary<string, bool> DynamicUpdateExtensions { get { return this.dynamicUpdateExtensions; } set { this.dynamicUpdateExtensions = value; } }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Calls the Save method, when ReadOnly option is false.
        /// </summary>
        public void Dispose()
        {
            // Save happens only here, so changes made through a writable instance persist only
            // when it is disposed, in practice at the end of a using block.
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }

        #endregion
    }
}
