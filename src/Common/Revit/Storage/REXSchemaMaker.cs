using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace REX.Common.Revit.Storage
{
  /// <summary>
  /// Builds Revit extensible storage schemas from attributes on a type, and copies values between
  /// an object's properties and an Entity through reflection.
  /// </summary>
  public class REXSchemaMaker
  {
    /// <summary>
    /// Set the schema information.
    /// </summary>
    /// <param name="type">Object that needs to save in a schema.</param>
    /// <param name="schemaID">Get back the GUID of that schema.</param>
    /// <returns>Schema object (new or existing).</returns>
    public static Schema GenerateSchema(Type type, ref Guid? schemaID)
    {
      // A type without REXSchemaAttribute yields null and leaves schemaID unchanged.
      REXSchemaAttribute revitSchemaInformation = GetSchemaInformation(type);
      if (revitSchemaInformation != null)
      {
        // Get the GUID from the identified attribute.
        if (schemaID == null)
          schemaID = revitSchemaInformation.SchemaID;

        // A schema already registered under this GUID is returned as it stands, so property or
        // attribute changes on the type never reach an existing schema; changing the fields needs
        // a new GUID.
        Schema schema = Schema.Lookup((Guid)schemaID);
        if (schema == null)
        {
          // If this schema wasn't stored in Revit, then we will create this schema.
          SchemaBuilder schemaBuilder = new SchemaBuilder((Guid)schemaID);

          // Set Schema name.
          schemaBuilder.SetSchemaName(revitSchemaInformation.Name);

          // Get the property information from current object.
          PropertyInfo[] properties = type.GetProperties();
          // Only properties carrying REXSchemaPropertyAttribute become fields; the field name is
          // the property name, which the copy methods later use to find the property again.
          foreach (PropertyInfo property in properties)
          {
            // Get the unit information from the property.
            REXSchemaPropertyAttribute schemaPropertyAttribute = GetSchemaUnitAttribute(property);
            if (schemaPropertyAttribute != null)
            {
              // This field is simple field.
              if (schemaPropertyAttribute.FieldType == REXFieldType.Simple)
              {
                FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(property.Name, property.PropertyType);

                // Revit requires a unit type on every double field, so a double property gets
                // SetUnitType even when Unit is UT_Undefined.
                if (schemaPropertyAttribute.Unit != UnitType.UT_Undefined || property.PropertyType == typeof(double))
                {
                  fieldBuilder.SetUnitType(schemaPropertyAttribute.Unit);
                }
              }
              // This field is array of information.
              else if (schemaPropertyAttribute.FieldType == REXFieldType.List)
              {
                // The element type comes from the attribute's ValueType, not from the property
                // type, so the attribute must name the list element type.
                FieldBuilder fieldBuilder = schemaBuilder.AddArrayField(property.Name, schemaPropertyAttribute.ValueType);

                if (schemaPropertyAttribute.Unit != UnitType.UT_Undefined)
                {
                  fieldBuilder.SetUnitType(schemaPropertyAttribute.Unit);
                }
              }
              // This field is dictionary.
              else if (schemaPropertyAttribute.FieldType == REXFieldType.Dictionary)
              {
                // Key and value types come from the attribute, which the two-type constructor
                // fills.
                FieldBuilder fieldBuilder = schemaBuilder.AddMapField(property.Name, schemaPropertyAttribute.KeyType, schemaPropertyAttribute.ValueType);

                if (schemaPropertyAttribute.Unit != UnitType.UT_Undefined)
                {
                  fieldBuilder.SetUnitType(schemaPropertyAttribute.Unit);
                }
              }
            }
          }

          // Complete the schema definition.
          schema = schemaBuilder.Finish();
        }

        return schema;
      }

      return null;
    }

    /// <summary>
    /// call this method to save data in paramater based schema 
    /// </summary>
    /// <param name="entity">entity that must fill with information</param>
    /// <param name="obj">object that must save in schema</param>
    public static void SetEntityParamBased(Entity entity, Object obj)
    {
      Type type = obj.GetType();
      // Fields are matched to properties by name, so each field needs a public property of the
      // same name on obj; a missing one makes propertyInfo null and the loop throws.
      IList<Field> fields = entity.Schema.ListFields();
      Type entityType = typeof(Entity);

      foreach (Field field in fields)
      {
        // Get the property information from current object.
        PropertyInfo propertyInfo = type.GetProperty(field.FieldName);

        // Get the unit information for cast.
        REXSchemaPropertyAttribute schemaPropertyAttribute = GetSchemaUnitAttribute(propertyInfo);

        // Get the value
        Object value = propertyInfo.GetValue(obj, null);

        // Entity has several overloads named Set; the loops below pick between them by parameter
        // count, two for Set(Field, value) and three for the overload that takes a display unit.
        var entityMethods = entityType.GetMethods().Where(o => o.Name == "Set");

        // With no unit on the attribute the value is stored as is; otherwise it is passed with
        // DisplayUnit so Revit converts it to internal units.
        if ((schemaPropertyAttribute == null) || (schemaPropertyAttribute.Unit == UnitType.UT_Undefined))
        {
          // Set the field to entity without unit definition.

          var method = default(MethodInfo);
          foreach (var currMethod in entityMethods)
          {
              var parameters = currMethod.GetParameters();
              if (parameters.Length == 2 && parameters[0].ParameterType == typeof(Field))
              {
                  method = currMethod;
                  break;
              }
          }
          // The generic argument of Set must match the stored container: IList<T> for array
          // fields, IDictionary<K,V> for map fields, else the value type itself.
          Type genericType = field.ValueType;

          if (field.ContainerType == ContainerType.Array)
            genericType = CreateGeneric(typeof(IList<>), field.ValueType);

          if (field.ContainerType == ContainerType.Map)
            genericType = CreateGeneric(typeof(IDictionary<,>), field.KeyType, field.ValueType);

          // Invoke the method to set the entity.
          MethodInfo genericMethod = method.MakeGenericMethod(new Type[] { genericType });
          genericMethod.Invoke(entity, new Object[] { field, value });
        }
        else
        {
            // Set the field to entity with unit definition.

            var method = default(MethodInfo);
            foreach (var currMethod in entityMethods)
            {
                var parameters = currMethod.GetParameters();
                if (parameters.Length == 3 && parameters[0].ParameterType == typeof(Field))
                {
                    method = currMethod;
                    break;
                }
            }
            Type genericType = field.ValueType;

            if (field.ContainerType == ContainerType.Array)
                genericType = CreateGeneric(typeof(IList<>), field.ValueType);

            if (field.ContainerType == ContainerType.Map)
                genericType = CreateGeneric(typeof(IDictionary<,>), field.KeyType, field.ValueType);

            // Invoke the method to set the entity.
            MethodInfo genericMethod = method.MakeGenericMethod(new Type[] { genericType });
            value = genericMethod.Invoke(entity, new Object[] { field, value, schemaPropertyAttribute.DisplayUnit });

        }
      }
    }


    /// <summary>
    /// Create a generic type
    /// </summary>
    /// <param name="generic"></param>
    /// <param name="innerType"></param>
    /// <returns></returns>
    public static Type CreateGeneric(Type generic, Type innerType, Type innerType2 = null)
    {
      // A null second type builds a one-argument generic such as IList<T>; otherwise a
      // two-argument one such as IDictionary<K,V>.
      if (innerType2 == null)
        return generic.MakeGenericType(innerType);
      else
        return generic.MakeGenericType(innerType, innerType2);
    }

    /// <summary>
    /// Call this method to get the data in entity base to go to object
    /// </summary>
    /// <param name="obj">Object that you want to get information</param>
    /// <param name="entity">Schema object to save in it.</param>
    /// <returns></returns>
    public static void SetParamsEntityBased(Object obj, Entity entity)
    {
      Type type = obj.GetType();
      IList<Field> fields = entity.Schema.ListFields();
      Type entityType = typeof(Entity);

      foreach (Field field in fields)
      {
        // Get the property information from current object.
        PropertyInfo propertyInfo = type.GetProperty(field.FieldName);

        // Get the unit information for cast.
        REXSchemaPropertyAttribute schemaPropertyAttribute = GetSchemaUnitAttribute(propertyInfo);

        // Get the generic information
        // Invoke the generic
        Type genericType = field.ValueType;

        if (field.ContainerType == ContainerType.Array)
          genericType = CreateGeneric(typeof(IList<>), field.ValueType);

        if (field.ContainerType == ContainerType.Map)
          genericType = CreateGeneric(typeof(IDictionary<,>), field.KeyType, field.ValueType);

        // Object's value
        Object value;

        // Get the schema field from entity and cast it to the correct one.


        // Get the value
        if ((schemaPropertyAttribute == null) || (schemaPropertyAttribute.Unit == UnitType.UT_Undefined))
        {
          MethodInfo method = entityType.GetMethod("Get", new Type[] { typeof(Field) });

          // Invoke the method to get the value.
          MethodInfo genericMethod = method.MakeGenericMethod(new Type[] { genericType });

          value = genericMethod.Invoke(entity, new Object[] { field });
        }
        else
        {
          MethodInfo method = entityType.GetMethod("Get", new Type[] { typeof(Field), typeof(DisplayUnitType) });

          // Invoke the method to get the value.
          MethodInfo genericMethod = method.MakeGenericMethod(new Type[] { genericType });
          value = genericMethod.Invoke(entity, new Object[] { field, schemaPropertyAttribute.DisplayUnit });
        }

        // The property must be writable and accept the returned type, for example IList<double>
        // for an array field of double.
        propertyInfo.SetValue(obj, value, null);
      }
    }

    /// <summary>
    /// Get information for REXSchemaAttribute from Class which has schema
    /// </summary>
    /// <param name="type">type of Class that has attribute</param>
    /// <returns>schemaInformationAttribute</returns>
    public static REXSchemaAttribute GetSchemaInformation(Type type)
    {
      Object[] attributes = type.GetCustomAttributes(false);

      // The first matching attribute wins; later ones of the same kind are ignored.
      foreach (Attribute attribute in attributes)
      {
        if (attribute is REXSchemaAttribute)
          return attribute as REXSchemaAttribute;
      }
      return null;
    }

    /// <summary>
    /// Get information for UnitAttribute from property of Class which has schema
    /// </summary>
    /// <param name="propertyInfo">type of Class that has attribute</param>  
    /// <returns>RevitSchemaElementAttribute</returns>
    public static REXSchemaPropertyAttribute GetSchemaUnitAttribute(PropertyInfo propertyInfo)
    {
      Object[] attributes = propertyInfo.GetCustomAttributes(false);

      foreach (Attribute attribute in attributes)
      {
        // Returns the first REXSchemaPropertyAttribute found, or null when the property has none.
        if (attribute is REXSchemaPropertyAttribute)
          return attribute as REXSchemaPropertyAttribute;
      }

      return null;
    }
  }
}
