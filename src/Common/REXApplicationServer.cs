/*
 * Wraps a COM server object that is created on first use, and forwards each call to it by member
 * name through COMObject. Every public member first calls Create. If that fails, the member
 * returns a fixed fallback (null, false, -1 or nothing) instead of calling the server. When the
 * first creation attempt fails, Create runs the server executable with /regserver, waits for it to
 * exit and tries once more. If that second attempt also fails, it logs a critical message.
 */
using System;
using Autodesk.REX.Framework;
using System.Diagnostics;
using System.IO;

namespace REX.Common
{
    /// <summary>
    /// Wrapper object around .NET REX.Application COM object
    /// </summary>
    internal class REXApplicationServer
    {
        //! \brief Reference to REX.Application object
        private COMObject AREXAppRef;

        //! \brief Connect method
        public object Connect(string Name)
        {
            // The default wait is 10 * 60 * 1000 = 600000. It is passed unchanged to the server as
            // the WaitTime argument.
            return Connect(Name, "", 10 * 60 * 1000);
        }

        //! \brief Connect method
        public object Connect(string Name, string Arguments)
        {
            return Connect(Name, Arguments, 10 * 60 * 1000);
        }

        //! \brief Connect method
        public object Connect(string Name, string Arguments, long WaitTime)
        {
            if (!Create())
                return null;

            // The arguments go in one array, in the order name, arguments, wait time. The result
            // is whatever the server's Connect returns.
            return AREXAppRef.Invoke("Connect", new object[] { Name, Arguments, WaitTime });
        }

        //! \brief Register .NET object
        public bool RegisterCOMObject(string Name, object Obj)
        {
            if (!Create())
                return false;

            // The reply is cast to bool, so a reply that is not a boolean throws
            // InvalidCastException here.
            return (bool)AREXAppRef.Invoke("RegisterObject", new object[] { Name, Obj });
        }

        //! \brief Unregister COM object
        public void UnRegisterCOMObject(string Name)
        {
            if (!Create())
                return;

            AREXAppRef.Invoke("UnRegisterObject", new object[] { Name });
        }

        //! \brief Get object by name
        public object GetObject(string Name)
        {
            if (!Create())
                return null;

            return AREXAppRef.Invoke("GetObject", new object[] { Name });
        }

        //! \brief Wait for object until it is registered in the registry
        public object WaitForObject(string Name, long WaitTime)
        {
            if (!Create())
                return null;

            return AREXAppRef.Invoke("WaitForObject", new object[] { Name, WaitTime });
        }

        public void BreakWaiting()
        {
            if (!Create())
                return;

            // Waiting is broken by connecting under the name "break", with empty arguments and the
            // default wait time. Create has already succeeded here, so Connect's own check only
            // repeats it.
            Connect("break");
        }

        //! \brief Get/Set Language
        public int Language
        {
            get
            {
                if (!Create())
                    return -1;

                // -1 is reserved for "no server could be created". Otherwise the server's Language
                // property is unboxed to int, which throws if it is not an int.
                return (int)AREXAppRef.Get("Language");
            }
            set
            {
                if (!Create())
                    return;

                AREXAppRef.Put("Language", value);
            }
        }

        //! \brief Release REX Application
        public void ReleaseApplication()
        {
            if (!Create())
                return;

            AREXAppRef.Invoke("ReleaseApplication");
        }

        //! \brief Create .NET COM object from class ID
        public object CreateServerObjectByCLSID(string ClassID)
        {
            if (!Create())
                return null;

            // A class ID without a leading brace is wrapped, so "abc" becomes "{abc}". One that
            // already starts with "{" is passed as is.
            if (!ClassID.StartsWith("{"))
                ClassID = "{" + ClassID + "}";

            return AREXAppRef.Invoke("CreateServerObjectByCLSID", new object[] { ClassID });
        }

        //! \brief Create .NET COM object from program ID
        public object CreateServerObjectByProgID(string ProgID)
        {
            if (!Create())
                return null;

            return AREXAppRef.Invoke("CreateServerObjectByProgID", new object[] { ProgID });
        }

        //! \brief Create COM object automatically from class ID
        public object CreateObjectByCLSID(string ClassID)
        {
            if (!Create())
                return null;

            // Same brace wrapping as in CreateServerObjectByCLSID. The two methods differ only in
            // which server method they name.
            if (!ClassID.StartsWith("{"))
                ClassID = "{" + ClassID + "}";

            return AREXAppRef.Invoke("CreateObjectByCLSID", new object[] { ClassID });
        }

        //! \brief Create COM object automatically from program ID
        public object CreateObjectByProgID(string ProgID)
        {
            if (!Create())
                return null;

            return AREXAppRef.Invoke("CreateObjectByProgID", new object[] { ProgID });
        }

        //! \brief Reconnect
        private bool Create()
        {
            // A new COMObject is made when there is none or its object has been released, so a
            // lost server is recreated on the next call.
            if (AREXAppRef == null || AREXAppRef.Object == null)
            {
                AREXAppRef = new COMObject();

                if (!AREXAppRef.CreateClassId("{0E60089F-323C-4141-A6B4-FF62C35C6806}"))
                {
                    REXEnvironment env = new REXEnvironment(REXConst.ENG_DedicatedVersionName);
                    string sPath = Path.Combine(env.GetPath(REXEnvironment.PathType.Bin), "REX.exe");
                    // The executable is taken from the Bin folder of the dedicated-version
                    // environment. The call blocks until that process exits, so the retry below
                    // runs only after registration has finished.
                    Process proc = Process.Start(sPath, "/regserver");
                    proc.WaitForExit();
                    proc.Close();

                    if (!AREXAppRef.CreateClassId("{0E60089F-323C-4141-A6B4-FF62C35C6806}"))
                    {
                        // A second failure is only logged. AREXAppRef keeps a null object, so the
                        // next call repeats the whole sequence, including the registration run.
                        REXLogger.Set("Engine");
                        REXLogger.Log(REXLogger.Level.CRITICAL, "Can't create REX.Application COM server!");
                    }
                }
            }

            // Success means only that the wrapped object exists. It says nothing about whether
            // later calls on it will work.
            return AREXAppRef.Object != null ? true : false;
        }
    }
}
