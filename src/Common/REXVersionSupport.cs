/*
 * Formats assembly versions as dotted strings and turns version text into doubles.
 */
using System;
using System.Reflection;

namespace REX.Common
{
    internal static class REXVersionSupport
    {
        public static string GetExecutingAssemblyVersion() { return GetExecutingAssemblyVersion(false); }

        public static string GetAssemblyVersion(System.Type type) { return GetAssemblyVersion(type, false); }

        public static string GetExecutingAssemblyVersion(bool Build)
        {
            return GetVersionString(Assembly.GetExecutingAssembly().GetName().Version, Build);
        }

        public static string GetAssemblyVersion(System.Type type, bool Build)
        {
            return GetVersionString(type.Assembly.GetName().Version, Build);
        }

        public static string GetVersionString(System.Version Ver) { return GetVersionString(Ver, false); }

        public static string GetVersionString(System.Version Ver, bool Build)
        {
            string sVer = Ver.Major.ToString() + "." + Ver.Minor.ToString();

            if (Ver.Build != 0)
                sVer += "." + Ver.Build;

            if (Build)
                if (Ver.Revision != 0)
                    sVer += "." + Ver.Revision;

            return sVer;
        }

        public static double GetVersionDouble(System.Version Ver)
        {
            return GetVersionDouble(Ver.Major.ToString() + "." + Ver.Minor.ToString());
        }

        public static double GetVersionDouble(string Ver)
        {
            // The en-US number format fixes '.' as the decimal separator whatever the current
            // culture, so "2.1" always parses as 2.1.
            return Convert.ToDouble(Ver, new System.Globalization.CultureInfo("en-US", false).NumberFormat);
        }
    }
}
