/*
 * Keeps a static list of resource managers and looks a name up in them in the order they were
 * added.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Resources;

namespace REX.Common
{
    // Class to make addition internal resource managers (libraries)
    internal static class REXResources
    {
        // Add resource manager
        public static void AddResourceManager(ResourceManager Resource)
        {
            Resources.Add(Resource);
        }

        // Return text
        public static string GetText(string Name)
        {
            string sText = "";

            // The first non-empty string is returned. A manager that throws is skipped. If nothing
            // matches, the result is "" for an empty list, otherwise null or empty.
            foreach (ResourceManager rs in Resources)
            {
                try
                {
                    sText = rs.GetString(Name);

                    if (sText != "" && sText != null)
                        return sText;
                }
                catch (Exception)
                {
                }
            }

            return sText;
        }

        /// <summary>
        /// Duplicates are not checked, so a manager added twice is only queried twice.
        /// </summary>
        private static List<ResourceManager> Resources = new List<ResourceManager>();
    }
}
