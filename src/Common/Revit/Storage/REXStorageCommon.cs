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
    [REXSchema("{BFC73773-67AF-4958-A723-1FEBE5D6E712}", "REXStorageCommon")]
    public class REXStorageCommon : REXSchemaClass, IDisposable
    {
        /// <summary>
        /// Removes existing REXStorageCommon
        /// </summary>
        private bool remove;
        /// <summary>
        /// Open the existing Storage as a ReadOnly element.
        /// NOTE: Dispose method doesn't call the Save method when data is read only.
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Backing store for Parameters, keyed by parameter type name. It starts empty, so lookups
        /// before or without Load find nothing.
        /// </summary>
        public Dictionary<string, string> parameters = new Dictionary<string, string>();
        /// <summary>
        /// Constructor
        /// </summary>
        public REXStorageCommon(Element element, bool remove = false)
        {
            // Kept so that Dispose skips Save after a removal.
            this.remove = remove;
            this.ReadOnly = true;
            // -1 marks "no host id stored". State treats a loaded record with -1 as Missing.
            this.ElementId = -1;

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

        #region Common Parameters

        /// <summary>
        /// Element Id of host element (used to check if data are Copied) 
        /// </summary>
        [REXSchemaProperty]
        public int ElementId { get; set; }

        /// <summary>
        /// Common Parameters
        /// </summary>
        [REXSchemaProperty(typeof(string), typeof(string))]
        public Dictionary<string, string> Parameters { get { return this.parameters; } set { this.parameters = value; } }

        /// <summary>
        /// Inserts a new key or overwrites an existing one, so duplicate names never throw.
        /// </summary>
        public void SetParameter(string name, string value)
        {
            if (this.Parameters.ContainsKey(name)) this.Parameters[name] = value;
            else
                this.Parameters.Add(name, value);
        }

        /// <summary>
        /// A missing name yields "" rather than null, so callers cannot tell a missing value from
        /// one stored as empty.
        /// </summary>
        public string GetParameter(string name)
        {
            if (this.Parameters.ContainsKey(name)) return this.Parameters[name];
            return "";
        }

        /// <summary>
        /// Removing an absent name does nothing.
        /// </summary>
        public void RemoveParameter(string name)
        {
            if (this.Parameters.ContainsKey(name)) this.Parameters.Remove(name);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Calls the Save method, when ReadOnly option is false.
        /// </summary>
        public void Dispose()
        {
            // Writable instances persist on dispose only. Edits must happen inside the using block
            // to be saved.
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }

        #endregion
    }
}
