using System;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// REX Schema which link the framework to the default api.
    /// </summary>
    public class REXSchemaAttribute : Attribute
    {
        /// <summary>
        /// Schema GUID
        /// </summary>
        public Guid SchemaID { get; set; }

        /// <summary>
        /// Schema Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Attribute to link object to schema
        /// </summary>
        /// <param name="schemaId">object schema guid</param>
        public REXSchemaAttribute(string schemaId, string name)
        {
            // A null or empty id leaves SchemaID as Guid.Empty; any other text must parse as a
            // GUID or the constructor throws.
            if (!String.IsNullOrEmpty(schemaId))
            {
                this.SchemaID = new Guid(schemaId);
            }

            this.Name = name;
        }
    }
}
