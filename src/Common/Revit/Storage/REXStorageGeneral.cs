using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.REX.Framework;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;

using REX.Common;
using REX.Common.Revit.Storage;
using REX.Common.Revit.Groups;
using REX.Common.Revit.Parameters;

namespace REX.Common.Revit.Storage
{
    /// <summary>
    /// General Class to operate Extension Data
    /// </summary>
    public class REXStorageGeneral : IREXStorageGeneral<Element>
    {
        /// <summary>
        /// Revit Application
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application revitApp;
        /// <summary>
        /// Revit User Interface Application
        /// </summary>
        private UIApplication revitAppUI;
        /// <summary>
        /// Revit Parameters Class to operate with
        /// "Project Information" Parameters (Region Settings and Common Parameters)
        /// </summary>
        private REXBaseParameters parameters;

        public REXStorageGeneral() { }

        /// <summary>
        /// When supportParameters is true, the parameter-based fallback is created only if the
        /// project already has the region parameter. Otherwise every fallback branch below stays
        /// inactive because parameters is null.
        /// </summary>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp, bool supportParameters)
        {
            this.revitApp = revitApp;
            // This must be set before ParametersExists, which reads the active document through
            // it.
            this.revitAppUI = new UIApplication(revitApp);

            if (supportParameters == true && this.ParametersExists())
            {
                this.parameters = new REXBaseParameters();
                this.parameters.Setup(revitApp, null);
            }
            return true;
        }

        /// <summary>
        /// Refresh the data
        /// </summary>
        /// <param name="revitApp">Revit Application</param>
        /// <returns>Success or Failure</returns>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            // Parameter support is on by default.
            return Setup(revitApp, true);
        }

        /// <summary>
        /// The chain of checks guards every path that reaches the active document. Each missing
        /// link makes the calling method return its own default value.
        /// </summary>
        private bool Valid()
        {
            if (this.revitApp == null) return false;
            if (this.revitAppUI == null) return false;
            if (this.revitAppUI.ActiveUIDocument == null) return false;
            if (this.revitAppUI.ActiveUIDocument.Document == null) return false;
            return true;
        }

        #region Parameters and Extensions

        /// <summary>
        /// Returns if "Project Information" Parameters exist (added using RexParameters API)
        /// </summary>
        /// <param name="element">Project Information (if null = active document)</param>
        /// <returns>Extensions Parameters exist (Region Settings)</returns>
        public bool ParametersExists(Element element = null)
        {
            // Any failure, such as no active document or a missing parameter, counts as "does not
            // exist" rather than propagating.
            try
            {
                if (element == null)
                    element = revitAppUI.ActiveUIDocument.Document.ProjectInformation;

                if (element.get_Parameter(RExtensionsCommon.getREXParameters_Region_CommonId)
                                                                    == null) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Save Regional Settings for active Revit's document
        /// </summary>
        /// <param name="preferences">REXPreferences class with Extensions Parameters</param>
        /// <returns>Success or Failure</returns>
        public virtual bool SaveRegionalSettings(IREXPreferences2 preferences)
        {
            // The project information element holds the regional settings for the whole document.
            if (preferences == null) return false;
            if (!this.Valid()) return false;

            Element e = revitAppUI.ActiveUIDocument.Document.ProjectInformation;
            string XmlData = "";
            // The storage is written only when the preferences serialize successfully; a failed
            // Save leaves the stored XML untouched.
            if (preferences.RegionalSettings.Save(ref XmlData))
            {
                // ReadOnly = false makes Dispose call Save at the end of the using block.
                using (REXStorageRegionalSettings s = new REXStorageRegionalSettings(e) { ReadOnly = false })
                {
                    s.RegionalSettingsXML = XmlData;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads Regional Settings from active Revit's document
        /// </summary>
        /// <param name="preferences">REXPreferences class with Extensions Parameters</param>
        /// <returns>Success or Failure</returns>
        public virtual bool LoadRegionalSettings(IREXPreferences2 preferences)
        {
            if (preferences == null) return false;
            if (!this.Valid()) return false;

            Element e = revitAppUI.ActiveUIDocument.Document.ProjectInformation;
            // Stored data takes precedence. The parameter-based settings are read only when no
            // storage exists on the element.
            using (REXStorageRegionalSettings s = new REXStorageRegionalSettings(e) { ReadOnly = true })
            {
                if (s.IsLoaded)
                {
                    string RegionalSettingsXML = s.RegionalSettingsXML;
                    return preferences.RegionalSettings.Load(ref RegionalSettingsXML);
                }
                else if (parameters != null)
                    return parameters.LoadRegionalSettings(preferences);
            }
            // This is reached when nothing is stored and parameter support is off.
            return false;
        }

        /// <summary>
        /// Loads the first Extension Id from selection
        /// </summary>
        /// <returns>Extension Id or empty string</returns>
        public virtual string GetExtensionIdFromSelection()
        {
            Element e = null;
            return GetExtensionIdFromSelection(ref e);
        }

        /// <summary>
        /// A host passed in is tried first. The method then returns the first extension id found
        /// across the selection, and hostElementRet reports where it was found.
        /// </summary>
        public virtual string GetExtensionIdFromSelection(ref Element hostElementRet)
        {
            string extString = "";
            if (hostElementRet != null)
            {
                extString = GetExtensionIdFromElement(hostElementRet, ref hostElementRet);
                // This checks for both null and empty because the parameters fallback may
                // contribute either.
                if (extString != "" && extString != null) return extString;
            }

            foreach (Element element in revitAppUI.ActiveUIDocument.Selection.Elements)
            {
                extString = GetExtensionIdFromElement(element, ref hostElementRet);
                if (extString != "" && extString != null) return extString;
            }

            return extString;
        }

        public virtual string GetExtensionIdFromElement(Element element, ref Element hostElementRet)
        {
            return GetExtensionIdFromElement(element, ref hostElementRet, true);
        }

        /// <summary>
        /// Extension ids are returned only when the common data of the element (or, with
        /// recognizeHost, of its host) is Ok, Copied or Other; Missing yields "".
        /// </summary>
        public virtual string GetExtensionIdFromElement(Element element, ref Element hostElementRet, bool recognizeHost)
        {
            string extString = "";

            if (element == null)
                return extString; ;

            REXParameter.ParameterState st = State((recognizeHost ? GetHostElement(element) : null) ?? element);
            if (st == REXParameter.ParameterState.Ok ||
                st == REXParameter.ParameterState.Copied ||
                st == REXParameter.ParameterState.Other)
            {
                List<Element> lstElement = new List<Element>();
                List<string> lstString = GetExtensionsIdFromElement(element, ref lstElement, recognizeHost);

                if (lstString != null && lstString.Count > 0)
                {
                    // The first id pairs with the first host because the lists are filled in step,
                    // one host per id.
                    hostElementRet = lstElement[0];
                    return lstString[0];
                }
            }
            return extString;
        }
        /// <summary>
        /// Loads the all Extension Ids from selection
        /// </summary>
        /// <returns>Extension Ids or empty string</returns>
        public virtual string[] GetExtensionsIdFromSelection()
        {
            Element e = null;
            return GetExtensionsIdFromSelection(ref e);
        }
        /// <summary>
        /// Loads the all Extension Ids from selection
        /// </summary>
        /// <param name="hostElementRet">Host Element</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual string[] GetExtensionsIdFromSelection(ref Element hostElementRet)
        {
            // The host list starts with the given host, if any. The first entry is written back
            // afterwards.
            return GetExtensionsListIdFromSelection(ref hostElementRet).ToArray<string>();
        }
        /// <summary>
        /// Loads the unical Extension Ids from selection
        /// </summary>
        /// <param name="hostElementRet">Host Element</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual List<string> GetExtensionsListIdFromSelection(ref Element hostElementRet)
        {
            // A non-null host seeds the list, and that seed selects the branch of the overload
            // that has the preceding list.
            List<Element> lel = new List<Element>();
            if (hostElementRet != null) lel.Add(hostElementRet);
            List<string> str = GetExtensionsListIdFromSelection(ref lel);
            if(lel.Count > 0) hostElementRet = lel[0];
            return str;
        }
        /// <summary>
        /// Loads the unical Extension Ids from selection
        /// </summary>
        /// <param name="hostElementRet">Host Element</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual List<string> GetExtensionsListIdFromSelection(ref List<Element> hostElementsRet)
        {
            return GetExtensionsListIdFromSelection(ref hostElementsRet, false);
        }
        /// <summary>
        /// Loads the unical Extension Ids from selection
        /// </summary>
        /// <param name="hostElementsRet">Host Elements</param>
        /// <param name="explicite">True if only elements with extensions should be listed</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual List<string> GetExtensionsListIdFromSelection(ref List<Element> hostElementsRet, bool explicite)
        {
            List<string> listString = new List<string>();
            List<string> extStrings;
            

            // This branch and the one below differ only in this guard. Both run the same
            // deduplication, and the seeded elements count as already taken in explicit mode.
            if(hostElementsRet != null && hostElementsRet.Count > 0)
            {
                foreach (Element element in revitAppUI.ActiveUIDocument.Selection.Elements)
                {
                    List<Element> subelements = new List<Element>();
                    extStrings = GetExtensionsIdFromElement(element, ref subelements);

                    if (extStrings != null && extStrings.Count > 0)
                    {
                        for (int i = 0; i < extStrings.Count; i++)
                        {
                            if (explicite)
                            {
                                // Index i matches ids to hosts because GetExtensionsIdFromElement
                                // adds one host per id.
                                if (hostElementsRet.Find(el => subelements[i].Id.IntegerValue == el.Id.IntegerValue) == null)
                                {
                                    listString.Add(extStrings[i]);
                                    hostElementsRet.Add(subelements[i]);
                                }
                            }
                            else
                                if (!listString.Contains(extStrings[i]))
                                {
                                    listString.Add(extStrings[i]);
                                    hostElementsRet.Add(subelements[i]);
                                }
                        }
                    }
                }
                return listString;
            }

            // This loop uses the passed list without a null check, so callers must supply a list.
            foreach (Element element in revitAppUI.ActiveUIDocument.Selection.Elements)
            {
                List<Element> subelements = new List<Element>();
                extStrings = GetExtensionsIdFromElement(element, ref subelements);

                if (extStrings != null && extStrings.Count > 0)
                {
                    for (int i = 0; i < extStrings.Count; i++)
                    {
                        if (explicite)
                        {
                            if (hostElementsRet.Find(el => subelements[i].Id.IntegerValue == el.Id.IntegerValue) == null)
                            {
                                listString.Add(extStrings[i]);
                                hostElementsRet.Add(subelements[i]);
                            }
                        }
                        else
                            if (!listString.Contains(extStrings[i]))
                            {
                                listString.Add(extStrings[i]);
                                hostElementsRet.Add(subelements[i]);
                            }
                    }
                }
            }
            return listString;
        }
        /// <summary>
        /// Loads the unical Extension Ids from Element
        /// </summary>
        /// <param name="element">Element</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual List<string> GetExtensionsIdFromElement(Element element, ref List<Element> hostElementsRet)
        {
            return GetExtensionsIdFromElement(element, ref hostElementsRet, true);
        }
        /// <summary>
        /// Loads the unical Extension Ids from Element
        /// </summary>
        /// <param name="element">Element</param>
        /// <returns>Extension Ids or empty string</returns>
        public virtual List<string> GetExtensionsIdFromElement(Element element, ref List<Element> hostElementsRet, bool recognizeHost)
        {
            // Rebar and openings are redirected to their host, so the data is read from the
            // element that carries it. Other elements use themselves.
            Element hostElement = null;
            if (recognizeHost) hostElement = GetHostElement(element);
            if (hostElement == null) hostElement = element;

            if (hostElement == null) return null;
            List<string> listString = new List<string>();
            // The storage is opened read-only, so disposing it never saves.
            using (REXStorageExtensions s = new REXStorageExtensions(hostElement))
            {
                foreach (string key in s.Extensions.Keys)
                {
                    listString.Add(key);
                    if(hostElementsRet != null) hostElementsRet.Add(hostElement);
                }
            }
            // Ids from the parameter fallback are appended after the stored ones, so the combined
            // list may hold duplicates. This path adds to hostElementsRet without a null check.
            if (parameters != null)
            {
                List<Element> subelems = new List<Element>();
                listString.AddRange(parameters.GetExtensionsIdFromElement(element, ref subelems, recognizeHost));
                hostElementsRet.AddRange(subelems);
            }
            return listString;
        }

        /// <summary>
        /// Return if the multiselection on Selection was made
        /// </summary>
        /// <returns>Success (more elements selected) or Failure (one element selected)</returns>
        public virtual bool Multiselection()
        {
            // By default, several rebars on one host count as a single selection.
            return Multiselection(true);
        }

        /// <summary>
        /// For recognizing host with rebars and openings
        /// </summary>
        public Element GetHostElement(Element Element)
        {
            if (Element != null)
            {
                // Rebar and Opening are the only types redirected; anything else, or a missing
                // host, returns null.
                if (Element is Rebar)
                {
                    Rebar rebar = Element as Rebar;
                    if (rebar != null)
                    {
                        Element Host = rebar.Host;
                        if (Host != null) return Host;
                    }
                }
                if (Element is Opening)
                {
                    Opening opening = Element as Opening;
                    if (opening != null)
                    {
                        Element Host = opening.Host;
                        if (Host != null) return Host;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Return if the multiselection on Selection was made
        /// </summary>
        /// <param name="hostsOnly">Take only hosts into account</param>
        /// <returns>Success (more elements selected) or Failure (one element selected)</returns>
        public virtual bool Multiselection(bool hostsOnly)
        {
            // The method returns true at the first selected element whose resolved host differs by
            // id from the first one. An empty selection or a single host gives false.
            if (hostsOnly)
            {
                Element HostElement = null;
                foreach (Element element in revitAppUI.ActiveUIDocument.Selection.Elements)
                {
                    Element cEl = GetHostElement(element);
                    if (cEl == null) cEl = element;
                    if (cEl != null && HostElement == null)
                        HostElement = cEl;
                    else if (cEl != null && HostElement != null && cEl.Id.IntegerValue != HostElement.Id.IntegerValue)
                        return true;
                }
                return false;
            }
            else
                return revitAppUI.ActiveUIDocument.Selection.Elements.Size > 1;
        }

        /// <summary>
        /// Returns if the element has Extensions Data
        /// </summary>
        /// <param name="element">Element</param>
        /// <returns>Has extensions data</returns>
        public virtual bool IsExtensionsData(Element element)
        {
            Element hostElement = null;
            // recognizeHost = false: only the element's own data counts.
            string extensionId = this.GetExtensionIdFromElement(element, ref hostElement, false);
            return (!string.IsNullOrEmpty(extensionId) || (this.parameters != null && this.parameters.IsExtensionsData(element)));
        }

        /// <summary>
        /// Returns if there is no selection
        /// </summary>
        /// <returns>Returns if there is no selection</returns>
        public virtual bool NoSelection()
        {
            return revitAppUI.ActiveUIDocument.Selection.Elements.Size == 0;
        }

        /// <summary>
        /// Saves the new Value in Storage
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="type">Type (ID)</param>
        /// <param name="value">Value to Save</param>
        /// <returns>Success or Failure</returns>
        public virtual bool SetValue(Element element, REXParameter.ParameterType type, ref string value)
        {
            // Writes the value under the type's name and saves on dispose. The method always
            // reports success.
            using (REXStorageCommon s = new REXStorageCommon(element) { ReadOnly = false })
                s.SetParameter(type.ToString(), value);
            return true;
        }

        /// <summary>
        /// Gets the value from Storage
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="type">Type (ID)</param>
        /// <returns>Value from Storage</returns>
        public virtual string GetValue(Element element, REXParameter.ParameterType type)
        {
            using (REXStorageCommon s = new REXStorageCommon(element))
            {
                string value = s.GetParameter(type.ToString());
                // An empty stored value falls back to the parameter storage when it exists.
                if (string.IsNullOrEmpty(value) && this.parameters != null)
                    return this.parameters.GetValue(element, type);
                else
                    return value;
            }
        }

        /// <summary>
        /// Gets all elements from model regardless context either in model or library
        /// </summary>
        public IList<Element> GetElements()
        {
            FilteredElementCollector collector = new FilteredElementCollector(revitAppUI.ActiveUIDocument.Document);
            // Combining "is a type" with "is not a type" matches every element, both types and
            // instances.
            collector.WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(), new ElementIsElementTypeFilter(true))); //element type AND instance

            return new List<Element>(collector);
        }

        /// <summary>
        /// Returns the state of element data
        /// </summary>
        /// <param name="element">Element</param>
        /// <returns>Ok - loads good data or Missing - element has uninitialized data</returns>
        public virtual REXParameter.ParameterState State(Element element)
        {
            using (REXStorageCommon s = new REXStorageCommon(element))
            {
                if (s.IsLoaded)
                {
                    // A loaded record without a stored host id counts as uninitialized.
                    if (s.ElementId == -1)
                        return REXParameter.ParameterState.Missing;
                    else
                    {
                        // A stored id that differs from the element's own id means the data came
                        // with a copied element.
                        if (s.ElementId != element.Id.IntegerValue) return REXParameter.ParameterState.Copied;
                        else if (s.ElementId == element.Id.IntegerValue) return REXParameter.ParameterState.Ok;
                    }
                }
                else
                {
                    if (this.parameters != null)
                        return this.parameters.State(element);
                }
            }
            return REXParameter.ParameterState.Missing;
        }

        #endregion

        #region Dynamic Update Storage

        /// <summary>
        /// Gets Project Information
        /// </summary>
        /// <param name="document">Document {if null active document}</param>
        /// <returns>Project Information</returns>
        private Element GetProjectInformation(Document document = null)
        {
            if (document != null) return document.ProjectInformation;
            return this.revitAppUI.ActiveUIDocument.Document.ProjectInformation;
        }

        /// <summary>
        /// Gets Global Dynamic Update Settings
        /// </summary>
        /// <param name="document">Document {if null active document}</param>
        /// <returns>Global Dynamic Update Settings</returns>
        public bool IsGlobalDynamicUpdateEnabled(Document document = null, bool defaultValue = true)
        {
            // Without a valid active document the caller's default is returned, but a null project
            // information gives false.
            if (!this.Valid()) return defaultValue;
            Element e = this.GetProjectInformation(document);
            if (e == null) return false;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e))
            {
                return s.EnableDynamicUpdate;
            }
        }

        /// <summary>
        /// Gets Dynamic Update Settings for Extension
        /// </summary>
        /// <param name="document">Document {if null active document}</param>
        /// <returns>Dynamic Update Settings for Extension</returns>
        public bool IsGlobalDynamicUpdateEnabled(string name, Document document = null, bool defaultValue = true)
        {
            if (!this.Valid()) return defaultValue;
            Element e = this.GetProjectInformation(document);
            if (e == null) return false;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e))
            {
                if (s.DynamicUpdateExtensions.ContainsKey(name))
                    return s.DynamicUpdateExtensions[name];
            }
            return defaultValue;
        }

        /// <summary>
        /// Gets Dynamic Update Settings
        /// </summary>
        /// <param name="enableDynamicUpdate">Enable Global Dynamic Update</param>
        /// <param name="document">Document {if null active document}</param>
        /// <returns>Dynamic Update Settings</returns>
        public Dictionary<string, bool> GetDynamicUpdateSettings(out bool enableDynamicUpdate, Document document = null)
        {
            // The out value is false whenever null is returned.
            enableDynamicUpdate = false;
            if (!this.Valid()) return null;
            Element e = this.GetProjectInformation(document);
            if (e == null) return null;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e))
            {
                enableDynamicUpdate = s.EnableDynamicUpdate;
                // The dictionary is returned after the read-only storage is disposed, and
                // disposing does not save.
                return s.DynamicUpdateExtensions;
            }
        }

        /// <summary>
        /// Sets the Dynamic Update Settings
        /// </summary>
        /// <param name="extensionsSettings">Dynamic Update Settings</param>
        /// <param name="enableDynamicUpdate">Enable Global Dynamic Update</param>
        /// <param name="document">Document {if null active document}</param>
        public void SetDynamicUpdateSettings(Dictionary<string, bool> extensionsSettings, 
                                             bool enableDynamicUpdate, Document document = null)
        {
            if (!this.Valid()) return;
            Element e = this.GetProjectInformation(document);
            if (e == null) return;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e) { ReadOnly = false })
            {
                s.EnableDynamicUpdate = enableDynamicUpdate;
                // This replaces the whole map, so extensions missing from extensionsSettings lose
                // their stored switch.
                s.DynamicUpdateExtensions = extensionsSettings;
            }
        }

        /// <summary>
        /// Sets the Global Dynamic Update
        /// </summary>
        /// <param name="enable">Enable Global Dynamic Update</param>
        /// <param name="document">Document {if null active document}</param>
        public void EnableGlobalDynamicUpdate(bool enable, Document document = null)
        {
            if (!this.Valid()) return;
            Element e = this.GetProjectInformation(document);
            if (e == null) return;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e) { ReadOnly = false })
            {
                s.EnableDynamicUpdate = enable;
            }
        }

        /// <summary>
        /// Sets the Dynamic Update for Extension
        /// </summary>
        /// <param name="name">Extension name</param>
        /// <param name="enable">Enable Dynamic Update for Extension</param>
        /// <param name="document">Document {if null active document}</param>
        public void EnableGlobalDynamicUpdate(string name, bool enable, Document document = null)
        {
            if (!this.Valid()) return;
            Element e = this.GetProjectInformation(document);
            if (e == null) return;
            using (REXStorageProjectInformation s = new REXStorageProjectInformation(e) { ReadOnly = false })
            {
                // An existing entry is overwritten and a new one is added, so repeated calls never
                // throw on a duplicate key.
                if (s.DynamicUpdateExtensions.ContainsKey(name))
                    s.DynamicUpdateExtensions[name] = enable;
                else      
                    s.DynamicUpdateExtensions.Add(name, enable);
            }
        }

        #endregion
    }
}
