using System;
using Autodesk.Revit.DB;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// One extension's data header on an element (see REXExtensionData.SaveHeader/LoadHeader). The
    /// schema id is derived from the extension id, so each extension has its own record.
    /// </summary>
    [REXSchema("", "REXStorageExtensionHeader")]
    public class REXStorageExtensionHeader : REXSchemaClass, IDisposable
    {
        private bool remove;
        /// <summary>
        /// Dispose saves only when ReadOnly is false.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// load: true reads the stored header; false starts from the defaults, for a full rewrite.
        /// </summary>
        public REXStorageExtensionHeader(Element element, string extensionId, bool remove, bool load)
        {
            this.remove = remove;
            this.ReadOnly = true;
            this.EnableDynamicUpdate = true;
            this.Name = "";
            this.Guid = "";
            this.RunContext = "";
            this.RegionalSettingsXML = "";

            System.Guid id = REXGuid.SetDataToGuid(new System.Guid(extensionId), REXGuid.ExtensibleStorageGuid, (long)REXGuidType.ExtensionHeader, 0, 0);
            if (!remove)
            {
                this.Load(element, id, load);
            }
            else
            {
                this.Remove(element, id);
            }
        }

        /// <summary>
        /// The extension's id as REXStorage takes it when no name delegate is set.
        /// </summary>
        public REXStorageExtensionHeader(Element element, REXExtension extension, bool remove, bool load)
            : this(element, extension.ThisApplication.GetUniqueId().ToString(), remove, load)
        {
        }

        [REXSchemaProperty]
        public int Version { get; set; }
        [REXSchemaProperty]
        public double DateTimeSave { get; set; }
        [REXSchemaProperty]
        public bool DataSerialized { get; set; }
        [REXSchemaProperty]
        public double DateTimeCreation { get; set; }
        [REXSchemaProperty]
        public int InternalVersion { get; set; }
        [REXSchemaProperty]
        public int InterfaceType { get; set; }
        [REXSchemaProperty]
        public string Name { get; set; }
        [REXSchemaProperty]
        public string Guid { get; set; }
        [REXSchemaProperty]
        public string RunContext { get; set; }
        [REXSchemaProperty]
        public int StandardRunContext { get; set; }
        [REXSchemaProperty]
        public bool IsRegionalSettings { get; set; }
        [REXSchemaProperty]
        public string RegionalSettingsXML { get; set; }
        [REXSchemaProperty]
        public bool EnableDynamicUpdate { get; set; }

        public void Dispose()
        {
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }
    }
}
