using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace REX.Common.Parameters
{
    /// <summary>
    /// Binds for the binary formatter of stored data (named blobs, extension data) only the types
    /// saved there: the types of the caller's assembly, plain values and strings, and arrays, lists
    /// and dictionaries of these. Any other type stops the read with a SerializationException.
    /// </summary>
    public class REXBlobBinder : SerializationBinder
    {
        private readonly Assembly Own;

        public REXBlobBinder(Assembly Own)
        {
            this.Own = Own;
        }

        public override Type BindToType(string AssemblyName, string TypeName)
        {
            Type Found = Type.GetType(TypeName + ", " + AssemblyName);
            if (Found == null || !Allowed(Found))
                throw new SerializationException("Type not allowed in stored data: " + TypeName);
            return Found;
        }

        private bool Allowed(Type Checked)
        {
            if (Checked.IsArray)
                return Allowed(Checked.GetElementType());

            if (Checked.IsGenericType)
            {
                foreach (Type Argument in Checked.GetGenericArguments())
                    if (!Allowed(Argument))
                        return false;
                Checked = Checked.GetGenericTypeDefinition();
            }

            if (Checked.Assembly == Own)
                return true;
            if (Checked.Assembly != typeof(object).Assembly)
                return false;

            // A dictionary writes its equality comparer too.
            Type Base = Checked.BaseType;
            return Checked.IsValueType || Checked == typeof(string) ||
                Checked == typeof(List<>) || Checked == typeof(Dictionary<,>) ||
                (Base != null && Base.IsGenericType && Base.GetGenericTypeDefinition() == typeof(EqualityComparer<>));
        }
    }
}
