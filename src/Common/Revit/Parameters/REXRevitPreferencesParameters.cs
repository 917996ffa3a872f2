/*
 * Keeps the regional settings of an IREXPreferences2 object in a Revit project through the
 * REXBaseParameters storage, under the fixed name "AREXPreferences". Set records the application
 * and preferences. HandleManagerEvent then writes the settings on create or change, and reads them
 * back on destroy or load. The data-mode save and load hooks turn the settings into a single
 * string and back.
 */
using System;

using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;

using REX.Common.Parameters;
using REX.Common.Revit.Utility;

namespace REX.Common.Revit.Parameters
{
    public class REXRevitPreferencesParameters : REXBaseParameters
    {
        /// <summary>
        /// While this is null, the save and load hooks return false and HandleManagerEvent does
        /// nothing.
        /// </summary>
        private IREXPreferences2 preferencesRef = null;

        /// <summary>
        /// Must be called before HandleManagerEvent, which needs both the preferences and the
        /// application to be set.
        /// </summary>
        public virtual void Set(Application RevitApp, IREXPreferences2 preferences)
        {
            this.preferencesRef = preferences;
            this.AppRef = RevitApp;
        }

        public String OnGetExtensionName(REXExtensionNameContext nameContext)
        {
            return "AREXPreferences";
        }

        /// <summary>
        /// Passes OnGetExtensionName to the base Setup, so the stored data is named
        /// "AREXPreferences".
        /// </summary>
        public virtual bool Setup(Application RevitApp, IREXPreferences2 preferences)
        {
            this.preferencesRef = preferences;
            return Setup(RevitApp, OnGetExtensionName);
        }

        public void HandleManagerEvent(ref REXManagerEventArgs e)
        {
            if (this.preferencesRef != null && this.AppRef != null)
            {
                // On Create or a change the current regional settings are written into the project.
                if (e.Type == REXManagerEventType.Create || e.Type == REXManagerEventType.PreferencesChanged)
                {
                    Setup(this.AppRef, this.preferencesRef);
                    SaveToProject(REXSystem.DataOperationType.All);
                }

                // On Destroy or a load the settings are read back only when stored data already
                // exists for this application.
                if ((e.Type == REXManagerEventType.Destroy || e.Type == REXManagerEventType.PreferencesLoad) && Exists(this.AppRef))
                {
                    Setup(this.AppRef, this.preferencesRef);
                    LoadFromProject(REXSystem.DataOperationType.All);
                }
            }
        }

        /// <summary>
        /// The first string is passed by reference to the settings' Load. The string it leaves
        /// behind replaces the array as its only element, and the method returns true only when
        /// that string is non-empty.
        /// </summary>
        public override bool OnLoadFromString(ref String[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            if (this.preferencesRef != null)
            {
                if (Strings != null && Strings.Length > 0)
                {
                    if (Strings[0] != null)
                    {
                        String xml = Strings[0];
                        this.preferencesRef.RegionalSettings.Load(ref xml);
                        if (!String.IsNullOrEmpty(xml))
                        {
                            Strings = new String[]{ xml };
                            return true;
                        }

                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Saves the settings as one string and returns true only when that string is non-empty.
        /// </summary>
        public override bool OnSaveToString(ref String[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            if (this.preferencesRef != null)
            {
                String info = "";
                this.preferencesRef.RegionalSettings.Save(ref info);
                if (!String.IsNullOrEmpty(info))
                {
                    Strings = new String[] { info };
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The overloads without a data mode never handle data and always return false.
        /// </summary>
        public override bool OnLoadFromString(ref String[] Strings, REXSystem.DataOperationType OperationType)
        {
            return false;
        }

        public override bool OnSaveToString(ref String[] Strings, REXSystem.DataOperationType OperationType)
        {
            return false;
        }

        /// <summary>
        /// The binding progress hooks do nothing.
        /// </summary>
        public override void OnStartBinding(int Length)
        {
        }
        public override void OnStepBinding()
        {
        }
        public override void OnEndBinding()
        {
        }
    }
}
