/*
 * Wraps one COM object held in a COMObject and exposes it both as a plain object and cast to
 * interface T. Subclasses pick a creation method in their constructors; the chosen class id
 * depends on whether the process is 64-bit.
 */
using System;

namespace REX.Common
{
    internal class REXCOMProxyClass<T>
    {
        public object Object
        {
            get { return Obj.Object; }
        }

        public T Interface
        {
            get
            {
                // The cast throws InvalidCastException if the underlying object does not implement
                // T.
                return (T)Obj.Object;
            }
        }

        protected COMObject Obj = new COMObject ();

        protected virtual void Create(string x86GUID, string x64GUID)
        {
            if (REXLibrary.GetProcessArchitectureByEnum() == REXEnums.ProcessArchitecture.x64)
            {
                Obj.CreateClassId(x64GUID);
            }
            else
            {
                Obj.CreateClassId(x86GUID);
            }
        }

        /// <summary>
        /// With only an x86 class id available, a 64-bit process creates the object through
        /// REXx86Proxy instead of directly by class id.
        /// </summary>
        protected virtual void Create(string x86GUID)
        {
            if (REXLibrary.GetProcessArchitectureByEnum() == REXEnums.ProcessArchitecture.x64)
            {
                Obj.Object = REXx86Proxy.CreateObjectByCLSID(x86GUID);
            }
            else
            {
                Obj.CreateClassId(x86GUID);
            }
        }

        protected virtual void CreateAsServer(string GUID)
        {
            Obj.Object = REXProxyCOMServer.CreateObjectByCLSID(GUID);
        }

        public virtual void Release()
        {
            Obj.Release();
        }
    }
}
