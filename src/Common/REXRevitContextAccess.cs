using System;
using System.Collections.Generic;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using REX.Common.Revit.Storage;
using REX.Common.Revit.Parameters;
using REX.Common.Revit.Units;
using REX.Common.Revit.Transactions;

namespace REX.Common
{
    /// <summary>
    /// Class REXRevitContextAccess to access to IREXExtensionAccess interface application and context dependents functions.
    /// This class includes access to a particular Autodesk Revit product context capabilities.
    /// </summary>
    public class REXRevitContextAccess : IREXExtensionAccess2
    {
        public REXRevitContextAccess(REXRevitAccess ContextAccess)
        {
            ContextAccessRef = ContextAccess;
        }

        private REXRevitAccess ContextAccessRef = null;

        /// <summary>
        /// Event(REXAccess.REXAccessEvent Ev)
        /// Class to REXAccess.REXAccessEvent.SaveJournalingData / REXAccess.REXAccessEvent.LoadJournalingData events access.
        /// This event is called when a command is executed. You must recall from your Data class all change in data registered during the command execution. 
        /// In Revit context you have to do after command execution for better performance
        /// </summary>
        /// <param name="Ev">REXAccessEvent</param>
        /// <returns>bool</returns>
        public bool Event(REXAccess.REXAccessEvent Ev)
        {
            // Every save adds a new set of keys. A free suffix is found first (none, then ".1",
            // ".2", and so on) so that repeated saves in one journal do not collide: a suffix whose
            // first data key is a part of an earlier unsuffixed save is skipped too. Data parts
            // follow as REXJournalingModuleData<suffix>, then <suffix>.1, and so on.
            if (Ev == REXAccess.REXAccessEvent.SaveJournalingData)
            {
                string[] JMData = null;
                string suffix = "";
                IDictionary<string, string> Journal = ContextAccessRef.CommandData().JournalData;
                int i = 0;
                // Example: when both REXJournalingModuleName and REXJournalingModuleName.1 exist,
                // the new suffix is ".2".
                while (Journal.ContainsKey("REXJournalingModuleName" + suffix) || Journal.ContainsKey("REXJournalingModuleData" + suffix))
                {
                    suffix = "." + (++i).ToString();
                }

                ContextAccessRef.ThisExtension.System.SaveToStringEx(ref JMData, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeJournaling);
                if (JMData != null && JMData.Length > 0)
                {
                    // The name key is added only when there is data, so an empty save leaves no
                    // entries.
                    Journal.Add("REXJournalingModuleName" + suffix, ContextAccessRef.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization));
                    i = 0;
                    foreach (string JMstr in JMData)
                    {
                        Journal.Add("REXJournalingModuleData" + suffix + (i == 0 ? "" : ("." + i.ToString())), JMstr);
                        i++;
                    }
                }
            }
            else
            {
                if (Ev == REXAccess.REXAccessEvent.LoadJournalingData)
                {
                    List<string> list = new List<string>();
                    int i = 0;
                    String dataStr;
                    IDictionary<string, string> Data = ContextAccessRef.CommandData().JournalData;
                    List<string> keys = new List<string>(Data.Keys);
                    for (int k = 0; k < keys.Count; k++)
                    {
                        String key = keys[k];
                        // Only the first name entry that matches this extension is loaded; then
                        // the loop stops.
                        if (key.Contains("REXJournalingModuleName"))
                        {
                            if (Data[key] == ContextAccessRef.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization))
                            {
                                // Takes the suffix from the part of the key after the first dot.
                                String[] ary = key.Split('.');
                                string suffix = "";
                                if (ary.Length > 1)
                                {
                                    suffix = "." + ary[1];
                                }
                                k++;
                                // Reads data parts in order until the first key that is missing
                                // or that is the first data key of a later save.
                                // Empty parts are skipped but do not end the sequence.
                                do
                                {
                                    dataStr = null;
                                    String journalKey = "REXJournalingModuleData" + suffix + (i == 0 ? "" : ("." + i.ToString()));
                                    if (Data.ContainsKey(journalKey) && (i == 0 || !Data.ContainsKey("REXJournalingModuleName" + suffix + "." + i.ToString())))
                                    {
                                        dataStr = Data[journalKey];
                                        if (!String.IsNullOrEmpty(dataStr))
                                        {
                                            list.Add(dataStr);
                                        }
                                    }
                                    i++;
                                }
                                while (dataStr != null);
                                String[] JMData = list.ToArray();
                                if (JMData != null && JMData.Length > 0)
                                {

                                    ContextAccessRef.ThisExtension.System.LoadFromStringEx(ref JMData, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeJournaling);
                                }
                                break;

                            }

                        }
                    }
                }
                else if (ContextAccessRef.UsingParameters)
                {
                    return ContextAccessRef.RegionalSettingsChanged();
                }
            }
            return true;
        }

        public void Initialize()
        {
            if (ContextAccessRef.UsingParameters)
            {
                ContextAccessRef.ParametersRef = new REXParametersProxy();
            }
        }

        public bool Create()
        {
            //Accesso di default alle unità di misura.
            new REXUnitsControl(ContextAccessRef.ThisExtension).Setup();

            // Context settings can turn parameters on or off. Regional settings support then
            // forces them on, so that check must come last.
            REXExtensionSettingsContext settContext = (ContextAccessRef.ThisExtension.GetSettings().FindContext(ContextAccessRef.ThisContext.Product.Type.ToString()));
            if (settContext != null)
            {
                ContextAccessRef.UsingParameters = settContext.Parameters;
            }
            if (ContextAccessRef.ThisExtension.ExtensionContext.Control.RegionalSettingsSupport)
            {
                ContextAccessRef.UsingParameters = true;
            }
            if (ContextAccessRef.UsingParameters)
            {
                return ContextAccessRef.SetupParameters();

            }
            // Clearing the proxy makes later calls to Parameters throw.
            ContextAccessRef.ParametersRef = null;
            return true;
        }

        public void Update()
        {
            new REXUnitsControl(ContextAccessRef.ThisExtension).Update();
        }

        public bool Destroy()
        {
            return true;
        }
    }
}
