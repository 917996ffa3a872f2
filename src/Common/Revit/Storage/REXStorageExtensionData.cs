using System;
using Autodesk.Revit.DB;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// One extension's serialized data on an element. The schema id is derived from the extension
    /// id, so each extension has its own record.
    /// </summary>
    [REXSchema("", "REXStorageExtensionData")]
    public class REXStorageExtensionData : REXSchemaClass, IDisposable
    {
        private bool remove;
        /// <summary>
        /// Dispose saves only when ReadOnly is false.
        /// </summary>
        public bool ReadOnly { get; set; }

        public REXStorageExtensionData(Element element, string extensionId, bool remove = false)
        {
            this.remove = remove;
            this.ReadOnly = true;
            this.Buffer = "";
            // -1: no host stored.
            this.HostId = -1;
            this.HostElementId = new ElementId(-1);

            Guid id = REXGuid.SetDataToGuid(new Guid(extensionId), REXGuid.ExtensibleStorageGuid, (long)REXGuidType.ExtensionData, 0, 0);
            if (!remove)
            {
                this.Load(element, id);
            }
            else
            {
                this.Remove(element, id);
            }
        }

        [REXSchemaProperty]
        public string Buffer { get; set; }

        [REXSchemaProperty]
        public int HostId { get; set; }

        [REXSchemaProperty]
        public ElementId HostElementId { get; set; }

        public void Dispose()
        {
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }
    }
}
