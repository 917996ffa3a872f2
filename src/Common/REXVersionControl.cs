/*
 * Supplies version names, product versions, platform codes and connection names for host products,
 * each read from the shared REXConfiguration with a fixed fallback. Every getter calls
 * REXConfiguration.Initialize with this assembly before reading, so none relies on an earlier
 * setup call. Product values go through GetConfigurationProduct, which looks a product up by the
 * lower-cased REXInterfaceType name. A missing product or an empty field yields the hard-coded
 * default. The ...Versions lists split the semicolon-separated version string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Autodesk.REX.Framework;

namespace REX.Common
{
    internal static class REXVersionControl
    {
        #region Constanst
        /// <summary>
        /// Format string whose argument order is reversed: {0} takes the date and {1} takes the
        /// version name.
        /// </summary>
        public const string ENG_ValidityText = "The Beta version of Extensions {1} has expired on {0}";
        #endregion

        public static bool IsX64Architecture
        {
            // IntPtr.Size is 8 in a 64-bit process. This reports the bitness of the running
            // process, not of the operating system.
            get { return (IntPtr.Size == 8); }
        }

        private static DateTime? validity = null;

        public static DateTime? ENG_Validity
        {
            get { return validity; }
        }

        public static string ENG_DedicatedCompatibileVersionName
        {
            get
            {
                REXConfiguration.Initialize(Assembly.GetExecutingAssembly());

                // An empty or null configured name gives the fixed fallback, and the configured
                // name is returned as it is otherwise.
                if (String.IsNullOrEmpty(REXConfiguration.Control.CompatibileVersionName) == true) return "2012";

                return REXConfiguration.Control.CompatibileVersionName;
            }
        }

        public static string ENG_DedicatedVersionName
        {
            get
            {
                REXConfiguration.Initialize(Assembly.GetExecutingAssembly());

                if (String.IsNullOrEmpty(REXConfiguration.Control.VersionName) == true) return "2013";

                return REXConfiguration.Control.VersionName;
            }
        }

        public static string REX_ACadVersion
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.ACAD);

                if (config == null || String.IsNullOrEmpty(config.Versions) == true) return "18.1;19.0";

                return config.Versions;
            }
        }

        /// <summary>
        /// Splits REX_ACadVersion on ';'. For example, "18.1;19.0" gives ["18.1", "19.0"], and a
        /// value without ';' gives a one-item list. Empty pieces are kept, so "18.1;" gives
        /// ["18.1", ""].
        /// </summary>
        public static List<string> REX_ACadVersions
        {
            get
            {
                string val = REX_ACadVersion;
                List<string> versions = new List<string>();

                if (val.IndexOf(';') == -1)
                {
                    versions.Add(val);
                }
                else
                {
                    string[] vdata = val.Split(new char[] { ';' });
                    if (vdata != null && vdata.Length > 0)
                    {
                        foreach (string vers in vdata)
                        {
                            versions.Add(vers);
                        }
                    }
                }

                return versions;
            }
        }

        public static string REX_RSAVersion
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.RSA);

                if (config == null || String.IsNullOrEmpty(config.Versions) == true) return "23.4";

                return config.Versions;
            }
        }

        /// <summary>
        /// Works the same way as REX_ACadVersions, on the RSA version string.
        /// </summary>
        public static List<string> REX_RSAVersions
        {
            get
            {
                string val = REX_RSAVersion;
                List<string> versions = new List<string>();

                if (val.IndexOf(';') == -1)
                {
                    versions.Add(val);
                }
                else
                {
                    string[] vdata = val.Split(new char[] { ';' });
                    if (vdata != null && vdata.Length > 0)
                    {
                        foreach (string vers in vdata)
                        {
                            versions.Add(vers);
                        }
                    }
                }

                return versions;
            }
        }

        #region Product ASD
        /// <summary>
        /// Returns the ACAD product's Platform, or the fixed code when the product or its Platform
        /// is missing.
        /// </summary>
        public static string REX_ACadProductASD
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.ACAD);

                if (config == null || String.IsNullOrEmpty(config.Platform) == true) return "9030";

                return config.Platform;
            }
        }
        #endregion

        #region Product Civil3D
        /// <summary>
        /// Same as REX_ACadProductASD, but reads the CIVIL3D product entry.
        /// </summary>
        public static string REX_ACadProductCivil3D
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.CIVIL3D);

                if (config == null || String.IsNullOrEmpty(config.Platform) == true) return "9000";

                return config.Platform;
            }
        }
        #endregion

        #region Product Revit
        /// <summary>
        /// Reads the ACAD product entry, not a Revit one, and REXConst.REX_RCadConnection forwards
        /// here.
        /// </summary>
        public static string REX_RCadConnection
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.ACAD);

                if (config == null || String.IsNullOrEmpty(config.Connection) == true) return "RCad2";

                return config.Connection;
            }
        }
        #endregion

        #region Product Civil3D
        public static string REX_Civil3DConnection
        {
            get
            {
                REXConfigurationProduct config = GetConfigurationProduct(REXInterfaceType.CIVIL3D);

                // The fallback is built from the version name. For example, when no VersionName is
                // configured, it becomes "Civil3D" + "2013" = "Civil3D2013".
                if (config == null || String.IsNullOrEmpty(config.Connection) == true) return "Civil3D" + ENG_DedicatedVersionName;

                return config.Connection;
            }
        }
        #endregion

        /// <summary>
        /// The key is the enum name lower-cased, so REXInterfaceType.CIVIL3D is looked up as
        /// "civil3d". TryGetValue leaves config null when the key is absent, and callers treat null
        /// as "use the default".
        /// </summary>
        public static REXConfigurationProduct GetConfigurationProduct(REXInterfaceType interfaceType)
        {
            REXConfigurationProduct config = null;
            REXConfiguration.Initialize(Assembly.GetExecutingAssembly());
            REXConfiguration.Control.Products.TryGetValue(interfaceType.ToString().ToLower(), out config);
            return config;
        }
    }
}
