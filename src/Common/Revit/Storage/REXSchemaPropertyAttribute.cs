using Autodesk.Revit.DB;
using System;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// REX Schema Property which marks certain property as a field in the schema.
    /// </summary>
    public class REXSchemaPropertyAttribute : Attribute
    {
        /// <summary>
        /// Field Unit Type
        /// </summary>
        public UnitType Unit { get; set; }
        /// <summary>
        /// Field display unit.
        /// </summary>
        public DisplayUnitType DisplayUnit { get; set; }
        /// <summary>
        /// Field type
        /// </summary>
        public REXFieldType FieldType { get; set; }
        /// <summary>
        /// Dictionary key type
        /// </summary>
        public Type KeyType { get; set; }
        /// <summary>
        /// List or dictionary value type
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Schema Property for Simple field.
        /// </summary>
        /// <param name="unitType">Field unit type if it was customized</param>
        public REXSchemaPropertyAttribute(UnitType unitType, DisplayUnitType displayUnit)
        {
            // For a simple field whose value Revit converts between DisplayUnit and internal
            // units; FieldType keeps its default value.
            Unit = unitType;
            DisplayUnit = displayUnit;
        }

        /// <summary>
        /// Schema Property for Simple field.
        /// </summary>
        public REXSchemaPropertyAttribute()
        {
            // Undefined units mean values are copied without conversion; this marks a simple field
            // holding a non-double type.
            Unit = UnitType.UT_Undefined;
            DisplayUnit = DisplayUnitType.DUT_UNDEFINED;
        }

        /// <summary>
        /// Schema Property for simply list fields.
        /// </summary>
        /// <param name="type">Type of the field.</param>
        public REXSchemaPropertyAttribute(Type type)
        {
            // Sets FieldType to List so the schema builds an array field with this element type.
            Unit = UnitType.UT_Undefined;
            DisplayUnit = DisplayUnitType.DUT_UNDEFINED;
            ValueType = type;
            this.FieldType = REXFieldType.List;
        }

        /// <summary>
        /// Schema Property for Dictionary fields
        /// </summary>
        /// <param name="keyType">Key value type</param>
        /// <param name="valueType">Value type</param>
        public REXSchemaPropertyAttribute(Type keyType, Type valueType)
        {
            // Sets FieldType to Dictionary so the schema builds a map field; both types must be
            // ones Revit allows in storage.
            Unit = UnitType.UT_Undefined;
            DisplayUnit = DisplayUnitType.DUT_UNDEFINED;
            ValueType = valueType;
            KeyType = keyType;
            this.FieldType = REXFieldType.Dictionary;
        }
    }
}
