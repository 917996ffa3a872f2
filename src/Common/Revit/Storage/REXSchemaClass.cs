using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// Base of the storage records: copies the record's [REXSchemaProperty] properties from and to
    /// the entity of its schema on one element.
    /// </summary>
    public class REXSchemaClass
    {
        private Element element;
        private Schema schema;

        /// <summary>
        /// True when Load found stored data; otherwise the properties keep their defaults.
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Remembers the element and schema for Save. A schemaId replaces the attribute's id (one
        /// schema per extension); read = false starts from the defaults without reading.
        /// </summary>
        protected void Load(Element element, Guid? schemaId = null, bool read = true)
        {
            this.element = element;
            this.schema = REXSchemaMaker.GenerateSchema(GetType(), ref schemaId);

            if (!read)
                return;

            Entity entity = element.GetEntity(this.schema);
            if (entity.IsValid())
            {
                REXSchemaMaker.SetParamsEntityBased(this, entity);
                this.IsLoaded = true;
            }
        }

        protected void Save()
        {
            Entity entity = new Entity(this.schema);
            REXSchemaMaker.SetEntityParamBased(entity, this);
            this.element.SetEntity(entity);
        }

        protected void Remove(Element element, Guid? schemaId = null)
        {
            element.DeleteEntity(REXSchemaMaker.GenerateSchema(GetType(), ref schemaId));
        }
    }
}
