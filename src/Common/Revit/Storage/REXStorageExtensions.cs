using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// Map from extension name to extension id, one per element.
    /// </summary>
    [REXSchema("{A1B1A012-59FA-4B23-B456-91D870EE7D04}", "REXStorageExtensions")]
    public class REXStorageExtensions : REXSchemaClass, IDisposable
    {
        private bool remove;
        /// <summary>
        /// Dispose saves only when ReadOnly is false.
        /// </summary>
        public bool ReadOnly { get; set; }

        public REXStorageExtensions(Element element, bool remove = false)
        {
            this.remove = remove;
            this.ReadOnly = true;

            if (!remove)
            {
                this.Load(element);
            }
            else
            {
                this.Remove(element);
            }
        }

        [REXSchemaProperty(typeof(string), typeof(string))]
        public Dictionary<string, string> Extensions { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// The id mapped to name on the element, or null.
        /// </summary>
        public static string GetExtensionGuid(Element element, string name)
        {
            string id;
            using (REXStorageExtensions storage = new REXStorageExtensions(element))
            {
                storage.Extensions.TryGetValue(name, out id);
            }
            return id;
        }

        public void Dispose()
        {
            if (!this.ReadOnly && !this.remove)
            {
                this.Save();
            }
        }
    }
}
