/*
 * Finds install folders of other applications by reading keys under HKEY_LOCAL_MACHINE, and
 * returns null when a key or value is missing. The RSA and AutoCAD lookups accept several
 * candidates separated by ';'. Each candidate is tried in order through a recursive call, and the
 * first non-null path wins. Those two lookups also add a trailing backslash to found paths longer
 * than one character, so a file name can be appended directly.
 */
using System;
using Microsoft.Win32;

namespace REX.Common
{
    //! \class REXCooperation REXCooperation.cs "REX.Common.REXCooperation.cs"
    //! \brief Class static object which helps to work with external cooperation applications such as RSA and RBCT
    internal static class REXCooperation
    {
        //! \brief Find RBCT Path for requested version
        //! \param VersionName Version in form RBCT2010
        public static string GetCurrentASDPath(string VersionName)
        {
            // Opens the RBCT key. The using statements dispose the keys on every exit, including
            // the return from inside the loop.
            using (RegistryKey reg_prop = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Autodesk\\Structural\\ASD\\RBCT"))
            if (reg_prop != null)
            {
                string[] subkey_list = reg_prop.GetSubKeyNames();

                if (subkey_list != null)
                {
                    foreach (string subkey_name in subkey_list)
                    {
                        // Matching is a case-sensitive substring test, so "RBCT2010" also matches
                        // a subkey whose name merely contains it. The first match, in the order
                        // the registry lists subkeys, is used.
                        if (subkey_name.IndexOf(VersionName) >= 0)
                        {
                            using (RegistryKey subKey_directories = reg_prop.OpenSubKey(subkey_name + "\\Directories"))
                            if (subKey_directories != null)
                            {
                                try
                                {
                                    // A missing PATHBIN yields null, which is returned as is.
                                    return (string)subKey_directories.GetValue("PATHBIN");
                                }
                                catch
                                {
                                    // A PATHBIN value that is not a string throws on the cast, and
                                    // this break ends the search. A matching subkey with no
                                    // Directories key also ends it, so later subkeys are never
                                    // tried.
                                    break;
                                }
                            }
                            else
                                break;
                        }
                    }
                }
            }

            return null;
        }

        //! \brief Find RSA Path for requested version
        //! \param Version Version in form 2010_USteel:4.0;2010:2.0
        public static string GetCurrentRSAPath(string Version)
        {
            // For "2010_USteel:4.0;2010:2.0" the list splits into "2010_USteel:4.0" and
            // "2010:2.0", and each is looked up on its own. A single version with no ';' skips
            // this branch and is used directly in the key path.
            if ((Version != null) && (Version.IndexOf(';') != -1))
            {
                string[] sConfigList = Version.Split(';');

                if ((sConfigList != null) && (sConfigList.Length > 0))
                {
                    foreach (string sVersion in sConfigList)
                    {
                        string sPath = GetCurrentRSAPath(sVersion);

                        if (sPath != null)
                            return sPath;
                    }
                }

                // Reached when no listed version gave a path.
                return null;
            }

            RegistryKey reg_prop = Microsoft.Win32.Registry.LocalMachine;

            if (reg_prop != null)
            {
                using (RegistryKey reg = reg_prop.OpenSubKey("SOFTWARE\\Autodesk\\Structural\\RSA\\" + Version + "\\RobotDirectories"))
                if (reg != null)
                {
                    // BinPath must be a string or the cast throws. A key that exists but has no
                    // BinPath returns null.
                    string sPath = (string)reg.GetValue("BinPath");

                    // Short paths are left alone: C:\Bin becomes C:\Bin\, while an empty or
                    // one-character path is returned unchanged.
                    if (!String.IsNullOrEmpty(sPath))
                        if (sPath.Length > 1)
                            if (!sPath.EndsWith("\\"))
                                sPath += "\\";

                    return sPath;
                }
            }

            return null;
        }

        //! \brief Find AutoCAD Path for requested version
        //! \param Version Version in form 2010_1.0;2010_2.0
        public static string GetCurrentAcadPath(string Version, string ProductVersion)
        {
            if ((Version != null) && (Version.IndexOf(';') != -1))
            {
                string[] sConfigList = Version.Split(';');

                if ((sConfigList != null) && (sConfigList.Length > 0))
                {
                    foreach (string sVersion in sConfigList)
                    {
                        string sPath = GetCurrentAcadPath(sVersion, ProductVersion);

                        if (sPath != null)
                            return sPath;
                    }
                }

                return null;
            }

            RegistryKey reg_prop = Microsoft.Win32.Registry.LocalMachine;

            if ((reg_prop != null) && (Version != null))
            {
                // An item such as "2010:2.0" splits at ':' into version 2010 and product version
                // 2.0. The product version from the string overrides the ProductVersion argument.
                if (Version.IndexOf(':') != -1)
                {
                    string[] sConfigVersion = Version.Split(':');

                    if ((sConfigVersion != null) && (sConfigVersion.Length >= 2))
                    {
                        Version = sConfigVersion[0];
                        ProductVersion = sConfigVersion[1];
                    }
                }

                // Worked through: "2010" gets ".0" and then the "R" prefix, becoming "R2010.0".
                // "18.1" already has a dot and becomes "R18.1". The result names the version
                // subkey that is opened next.
                if (Version.IndexOf('.') == -1)
                    Version += ".0";

                Version = "R" + Version;

                string sKeyFileName = "";

                using (RegistryKey reg_docs = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD\\" + Version))
                if (reg_docs != null)
                {
                    string[] subkey_list = reg_docs.GetSubKeyNames();

                    if (subkey_list != null)
                    {
                        foreach (string subkey_name in subkey_list)
                        {
                            // The first subkey that contains the product version and also has a
                            // ':' in its name is chosen. A subkey that matches but has no ':' is
                            // skipped, and the search continues.
                            if (subkey_name.IndexOf(ProductVersion) >= 0)
                            {
								string[] sNames = subkey_name.Split(':');

								if (sNames.Length > 1)
								{
									sKeyFileName = subkey_name;
									break;
								}
                            }
                        }
                    }
                }

                // Without a chosen subkey the method returns null. Otherwise the AcadLocation
                // value of that subkey gets the same trailing-backslash rule as the RSA path.
                if (!String.IsNullOrEmpty(sKeyFileName))
                {
                    using (RegistryKey reg_prod = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Autodesk\\AutoCAD\\" + Version + "\\" + sKeyFileName))
                    if (reg_prod != null)
                    {
                        string sPath = (string)reg_prod.GetValue("AcadLocation");

                        if (!String.IsNullOrEmpty(sPath))
                            if (sPath.Length > 1)
                                if (!sPath.EndsWith("\\"))
                                    sPath += "\\";

                        return sPath;
                    }
                }
            }

            return null;
        }
    }
}
