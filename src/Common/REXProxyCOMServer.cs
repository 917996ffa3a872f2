/*
 * Two static helpers that create COM objects by class ID or program ID. REXProxyCOMServer always
 * hands the request to a shared REXApplicationServer. REXx86Proxy does so only in a 64-bit process
 * and otherwise creates the object in process with Activator.CreateInstance.
 */
using System;

namespace REX.Common
{
    /// The Proxy REXProxyCOMServer
    /// This class helps only debug (i.e. run) REX x86 bits in x64 exe
    internal class REXProxyCOMServer
    {
        /// <summary>
        /// Created on the first call and then shared by every later call of this class. It is
        /// public, so it can be set or replaced from outside.
        /// </summary>
        public static REXApplicationServer appServer;

        public static object CreateObjectByCLSID(string ClassID)
        {
            if (appServer == null)
                appServer = new REXApplicationServer();

            return appServer.CreateServerObjectByCLSID(ClassID);
        }

        public static object CreateObjectByProgID(string ProgID)
        {
            if (appServer == null)
                appServer = new REXApplicationServer();

            return appServer.CreateServerObjectByProgID(ProgID);
        }
    }

    /// The Proxy REXx86Proxy
    /// This class helps run REX x64 bits on x64 and x86 objects on x64 machine
    internal class REXx86Proxy
    {
        /// <summary>
        /// A separate field from the one in REXProxyCOMServer, so the two classes keep their own
        /// server wrappers.
        /// </summary>
        public static REXApplicationServer appServer;

        public static object CreateObjectByCLSID(string ClassID)
        {
            // In a 64-bit process the request goes to the server, which adds braces if needed. Any
            // other architecture parses the ID as a Guid here, so a malformed ID throws, and an
            // unregistered class returns null.
            if (REXLibrary.GetProcessArchitectureByEnum() == REXEnums.ProcessArchitecture.x64)
            {
                if (appServer == null)
                    appServer = new REXApplicationServer();

                return appServer.CreateObjectByCLSID(ClassID);
            }
            else
            {
                Guid g = new Guid(ClassID);
                Type t = Type.GetTypeFromCLSID(g, false);

                if (t != null)
                    return Activator.CreateInstance(t);
            }

            return null;
        }

        public static object CreateObjectByProgID(string ProgID)
        {
            if (REXLibrary.GetProcessArchitectureByEnum() == REXEnums.ProcessArchitecture.x64)
            {
                if (appServer == null)
                    appServer = new REXApplicationServer();

                return appServer.CreateObjectByProgID(ProgID);
            }
            else
            {
                Type t = Type.GetTypeFromProgID(ProgID);

                if (t != null)
                    return Activator.CreateInstance(t);
            }

            return null;
        }
    }
}
