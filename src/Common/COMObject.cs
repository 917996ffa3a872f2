using System;
using Autodesk.REX.Framework;

namespace REX.Common
{
    //! \class COMObject COMObject.cs "REX.Common.COMObject.cs"
    //! \brief Class for creating inter object automation with exe applications
    internal class COMObject
    {
        /// Main IDispath pointer to a COM object
        private object ObjectRef;

        /// Default "NULL" constructor
        public COMObject()
        {
            ObjectRef = null;
        }

        /// CONSTRUCTOR from ProgID
        public COMObject(string ProgId)
        {
            Create(ProgId);
        }

        /// CONSTRUCTOR from a .NET interop object
        public COMObject(object COMObject)
        {
            ObjectRef = COMObject;
        }

        /// Encapsilate ObjectRef pointer when needed
        public object Object { get { return ObjectRef; } set { ObjectRef = value; } }

        /// Release an object manually, if programmer needs to do so
        public void Release()
        {
            if (ObjectRef != null)
            {
                // ReleaseComObject drops this wrapper's reference count; ObjectRef is cleared so
                // Release can be called again safely.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(ObjectRef);
                ObjectRef = null;
            }
        }

        /// Creates an instance of the object and returns "true" or "false" to indicate success.
        public bool Create(string ProgID)
        {
            // Create replaces any held object, releasing it first.
            if (ObjectRef != null)
                Release();

            try
            {
                Type t = Type.GetTypeFromProgID(ProgID);

                if (t != null)
                {
                    ObjectRef = Activator.CreateInstance(t);

                    if (ObjectRef != null)
                        return true;
                }
            }
            catch
            {
                ObjectRef = null;
            }

            return false;
        }

        /// Creates an instance of the object and returns "true" or "false" to indicate success.
        public bool CreateClassId(string ClsID)
        {
            if (ObjectRef != null)
                Release();

            try
            {
                Guid g = new Guid(ClsID);
                // false means an unregistered CLSID gives null instead of throwing; a malformed
                // GUID string throws and is caught.
                Type t = Type.GetTypeFromCLSID(g, false);

                if (t != null)
                {
                    ObjectRef = Activator.CreateInstance(t);

                    if (ObjectRef != null)
                        return true;
                }

            }
            catch (Exception)
            {
                ObjectRef = null;
            }

            return false;
        }

        /// Invokes a given method and return results, if any.
        public object Invoke(string MethodName)
        {
            return Invoke(MethodName, System.Reflection.BindingFlags.InvokeMethod, null);
        }

        /// Gets any given property
        public object Get(string PropertyName)
        {
            return Invoke(PropertyName, System.Reflection.BindingFlags.GetProperty, null);
        }

        /// Puts any given property
        public void Put(string PropertyName, object Value)
        {
            Invoke(PropertyName, System.Reflection.BindingFlags.SetProperty , new object[] { Value });
        }

        /// Invokes a specified method
        public object Invoke(string MethodName, params Object[] args)
        {
            return Invoke(MethodName, System.Reflection.BindingFlags.InvokeMethod, args);
        }

        /// Invokes a specified member with specified binding flags
        public object Invoke(string Name, System.Reflection.BindingFlags bindingFlags, params Object[] args)
        {
            // Late binding through IDispatch; with no object every call returns null, and member
            // errors propagate to the caller.
            if (ObjectRef != null)
                return ObjectRef.GetType().InvokeMember(Name, bindingFlags, null, ObjectRef, args);

            return null;
        }
    }
}
