// Stands in for the host CAD application's extensible storage (schemas, fields, entities).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum ContainerType
    {
        Simple,
        Array,
        Map
    }

    public class Field
    {
        internal Field(string fieldName, ContainerType containerType, Type keyType, Type valueType)
        {
            FieldName = fieldName;
            ContainerType = containerType;
            KeyType = keyType;
            ValueType = valueType;
        }

        public string FieldName { get; }
        public ContainerType ContainerType { get; }
        public Type KeyType { get; }
        // The declared type of a simple field, the element type of an array, the value type of a map.
        public Type ValueType { get; }
        // Set by the field's builder; undefined for a field without units.
        internal UnitType UnitType = UnitType.UT_Undefined;
    }

    public class Schema
    {
        // Schemas are registered for the whole process, not per document.
        private static readonly ConcurrentDictionary<Guid, Schema> Registered = new ConcurrentDictionary<Guid, Schema>();

        internal readonly Guid SchemaGuid;
        private readonly List<Field> fields;

        internal Schema(Guid guid, List<Field> fields)
        {
            SchemaGuid = guid;
            this.fields = fields;
            Registered[guid] = this;
        }

        public static Schema Lookup(Guid guid)
        {
            Schema schema;
            Registered.TryGetValue(guid, out schema);
            return schema;
        }

        public IList<Field> ListFields()
        {
            return new List<Field>(fields);
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid guid;
        private readonly List<Field> fields = new List<Field>();

        public SchemaBuilder(Guid guid)
        {
            this.guid = guid;
        }

        // Nothing reads a schema's name back.
        public void SetSchemaName(string name)
        {
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            Field field = new Field(fieldName, ContainerType.Simple, null, fieldType);
            fields.Add(field);
            return new FieldBuilder(field);
        }

        public FieldBuilder AddArrayField(string fieldName, Type fieldType)
        {
            Field field = new Field(fieldName, ContainerType.Array, null, fieldType);
            fields.Add(field);
            return new FieldBuilder(field);
        }

        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType)
        {
            Field field = new Field(fieldName, ContainerType.Map, keyType, valueType);
            fields.Add(field);
            return new FieldBuilder(field);
        }

        public Schema Finish()
        {
            return new Schema(guid, fields);
        }
    }

    public class FieldBuilder
    {
        private readonly Field field;

        internal FieldBuilder(Field field)
        {
            this.field = field;
        }

        // Entities keep values in the units they are given; the unit type only decides whether the
        // display-unit Get may read the field.
        public void SetUnitType(UnitType unitType)
        {
            field.UnitType = unitType;
        }
    }

    // Every Get and Set taking a Field is a generic definition: the framework picks them by
    // reflection (by parameter count for Set, by parameter types for Get).
    public class Entity
    {
        // Stored values are copies that nothing changes afterwards, so entities may share them.
        private readonly Dictionary<Field, object> values = new Dictionary<Field, object>();

        // An entity made with a null schema is the invalid entity of an element without data.
        public Entity(Schema schema)
        {
            Schema = schema;
        }

        public Schema Schema { get; }

        public bool IsValid()
        {
            return Schema != null;
        }

        // Arrays come back as List<E> and maps as Dictionary<K,V>, empty when never set.
        public T Get<T>(Field field)
        {
            object value;
            values.TryGetValue(field, out value);
            value = CopyValue(field, value);
            return value == null ? default(T) : (T)value;
        }

        // Values are stored as given, so the display unit only has to match the one used to Set.
        // A field without units has no display unit to read it in.
        public T Get<T>(Field field, DisplayUnitType displayUnit)
        {
            if (field.UnitType == UnitType.UT_Undefined)
                throw new ArgumentException("The field " + field.FieldName + " has no unit type.");
            return Get<T>(field);
        }

        public void Set<T>(Field field, T value)
        {
            values[field] = CopyValue(field, value);
        }

        public void Set<T>(Field field, T value, DisplayUnitType displayUnit)
        {
            Set(field, value);
        }

        internal Entity Copy()
        {
            Entity entity = new Entity(Schema);
            foreach (KeyValuePair<Field, object> pair in values)
                entity.values.Add(pair.Key, pair.Value);
            return entity;
        }

        private static object CopyValue(Field field, object value)
        {
            if (field.ContainerType == ContainerType.Simple)
                return value;
            Type type = field.ContainerType == ContainerType.Array
                ? typeof(List<>).MakeGenericType(field.ValueType)
                : typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType);
            return value == null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, value);
        }
    }
}
