/*
 * Saves, loads and removes an extension's serialized data on Revit elements, such as the active
 * document's project information element. Each element holds a name-to-id mapping plus data,
 * header and common records keyed by that id. GetExtensionId and GetExtensionName take the id and
 * name either from the bound extension (ThisExtension) or from the getExtensionName delegate given
 * to Setup. When the records hold nothing, reads fall back to the parameters store, and the next
 * full save then clears that parameter data through the remove flag. Selection, regional setting
 * and dynamic update queries pass straight to generalStorage.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.ApplicationServices;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;



namespace REX.Common.Revit.Storage
{
    public class REXStorage : REXExtensionObject, IREXStorage<Element>, IREXStorageGeneral<Element>
    {
        /// <summary>
        /// When set, GetExtensionId, GetExtensionName and RemoveFromElement take the delegate path.
        /// When it is null and ThisExtension is set, the extension identifies itself.
        /// </summary>
        private Common.Parameters.DelegateGetExtensionName getExtensionName = null;
       
        /// <summary>
        /// Set by the application-based Setup overloads; otherwise Valid fills it on first use from
        /// ThisExtension.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application revitApp = null;
        /// <summary>
        /// Created once by Valid from revitApp and then reused for every active document check.
        /// </summary>
        private Autodesk.Revit.UI.UIApplication revitAppUI = null;

        /// <summary>
        /// Fallback store for data kept in parameters. Every use is null-checked, so a null value
        /// simply disables the fallback.
        /// </summary>
        private Common.Revit.Parameters.REXParameters parameters = null;
        /// <summary>
        /// Created in both constructors, so every Setup overload can configure it without a null
        /// check.
        /// </summary>
        private REXStorageGeneral generalStorage = null;

        /// <summary>
        /// Set when LoadFromElement had to read from parameters. The next SaveToElement that writes
        /// data removes the parameter data from the element and clears the flag again.
        /// </summary>
        private bool remove = false;


        #region Constructors

        /// <summary>
        /// Without an extension, parameters is created here at once, so the fallback exists even if
        /// no Setup overload later finds parameter data.
        /// </summary>
        public REXStorage() : base(null)
        {
            parameters = new Common.Revit.Parameters.REXParameters();
            generalStorage = new REXStorageGeneral();
        }

        /// <summary>
        /// parameters stays null here until a Setup overload finds parameter data.
        /// </summary>
        public REXStorage(REXExtension extension) : base(extension)
        {
            generalStorage = new REXStorageGeneral();
        }

        /// <summary>
        /// Binds the extension and configures generalStorage from its Revit application. revitApp
        /// is not set here, so Valid later takes it from ThisExtension. Regional settings are then
        /// loaded from the engine preferences cast to IREXPreferences2, and true is returned in
        /// every case.
        /// </summary>
        public bool Setup(REXExtension extension)
        {
			ThisExtension = extension;

            generalStorage.Setup(extension.Revit.Application());

			// Each Setup call that finds parameter data replaces parameters with a fresh instance;
			// when none is found, any earlier instance is kept.
			if (generalStorage.ParametersExists(null))
            {
                parameters = new Common.Revit.Parameters.REXParameters();

                parameters.Setup(extension);
			}

            LoadRegionalSettings(extension.Context.Engine.Preferences as Autodesk.REX.Framework.IREXPreferences2);

			return true;
        }

        /// <summary>
        /// Application-only setup stores no delegate. Unless the extension was passed to the
        /// constructor, GetExtensionId and GetExtensionName both return empty, and element save and
        /// load report false.
        /// </summary>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            this.revitApp = revitApp;
            
            generalStorage.Setup(revitApp);

            if (generalStorage.ParametersExists(null))
            {
                parameters = new Common.Revit.Parameters.REXParameters();

                parameters.Setup(revitApp);
            }

            return true;
        }

		/// <summary>
		/// Client setup: the delegate supplies the extension name and unique id used to address the
		/// records on elements.
		/// </summary>
		public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp, Common.Parameters.DelegateGetExtensionName getExtensionName)
        {
            this.revitApp = revitApp;

            generalStorage.Setup(revitApp);

            this.getExtensionName = getExtensionName;

			if (generalStorage.ParametersExists(null))
            {
                parameters = new Common.Revit.Parameters.REXParameters();

                parameters.Setup(revitApp, getExtensionName);
            }
			
            return true;
        }

        /// <summary>
        /// The remove argument goes only to parameters.Setup; the remove field of this class is
        /// left unchanged.
        /// </summary>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp, Common.Parameters.DelegateGetExtensionName getExtensionName, bool remove)
        {
            this.revitApp = revitApp;

            generalStorage.Setup(revitApp);

            this.getExtensionName = getExtensionName;

			if (generalStorage.ParametersExists(null))
            {
                // Unlike the other overloads, the new parameters instance receives this object's
                // ThisExtension.
                parameters = new Common.Revit.Parameters.REXParameters { ThisExtension = ThisExtension };

                parameters.Setup(revitApp, getExtensionName, remove);
            }

			return true;
        }
        #endregion Constructors

        #region Base
        /// <summary>
        /// Prepares revitApp and revitAppUI and reports whether an active UI document with a
        /// document exists. The project-level methods stop with false when it does not.
        /// </summary>
        private bool Valid()
        {
            if (this.revitApp == null)
            {
                // Lazy fill from the bound extension, used when only the extension-based Setup
                // ran.
                if (ThisExtension != null)
                {
                    this.revitApp = ThisExtension.Revit.Application();
                }

                if (this.revitApp == null)
                    return false;
            }

            if (this.revitAppUI == null)
            {
                this.revitAppUI = new Autodesk.Revit.UI.UIApplication(this.revitApp);
            }


            if (this.revitAppUI == null)
                return false;

            // Without an active document there is no ProjectInformation element to use.
            if (this.revitAppUI.ActiveUIDocument == null)
                return false;

            if (this.revitAppUI.ActiveUIDocument.Document == null)
                return false;

            return true;
        }

        /// <summary>
        /// Resolves the id that keys this extension's records on an element, trying three sources
        /// in order. First comes ThisApplication.GetUniqueId() when ThisExtension is bound and no
        /// delegate is set. Next is the id already mapped on the element under the delegate's
        /// serialization name. Last is the delegate's UniqueId value if it looks like a GUID. An
        /// empty result means none applied, and SaveToElement and LoadFromElement treat it as
        /// failure.
        /// </summary>
        private string GetExtensionId(Element element = null)
        {
            // The development enviroment.
            if (ThisExtension != null)
            {
                if (getExtensionName == null)
                {
                    return ThisApplication.GetUniqueId().ToString();
                }
            }

            if (element != null)
            {
                if (getExtensionName != null)
                {
                    using (REXStorageExtensions storageExt = new REXStorageExtensions(element))
                    {
                        string v = "";

                        // Exists on repository mapping.
                        storageExt.Extensions.TryGetValue(getExtensionName(REXExtensionNameContext.DataSerialization), out v);

                        if (!string.IsNullOrEmpty(v))
                        {
                            return v;
                        }
                    }
                }
            }

            // The client enviroment.
            if (getExtensionName != null)
            {
                // Trying recognize GUID from extension name requested.
                string v = getExtensionName(REXExtensionNameContext.UniqueId);

                if (!string.IsNullOrEmpty(v))
                {
                    // Accepts only text that splits into five parts at '-', as the hyphenated GUID
                    // form with its four hyphens does. A name without hyphens gives one part and
                    // is rejected.
                    if (v.Split('-').Length == 5)
                    {
                        return v;
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the name used as key in the element's extension mapping. With a delegate the
        /// element must be non-null, so a null element gives empty even though GetExtensionId can
        /// still succeed without it.
        /// </summary>
        private string GetExtensionName(Element element = null)
        {
            // The development enviroment.
            if (ThisExtension != null)
            {
                if (getExtensionName == null)
                {
                    return ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization);
                }
            }

            if (element != null)
            {
                if (getExtensionName != null)
                {
                    return getExtensionName(REXExtensionNameContext.DataSerialization);
                }
            }

            return "";
        }

        /// <summary>
        /// Records which host the element belongs to, in the data record under this extension's id,
        /// and adds the name-to-id mapping if it is absent. Returns true in every case.
        /// </summary>
        public virtual bool SetHostId(Element hostElement, Element element)
        {
            // Element which provides identification on synchronization.
            using (REXStorageExtensionData mainData = new REXStorageExtensionData(element, GetExtensionId(element)))
            {
                mainData.ReadOnly = false;

                mainData.HostElementId = hostElement.Id;
                // The integer form stored here is what GetHostId returns and what GetHost turns
                // back into an ElementId.
                mainData.HostId = hostElement.Id.IntegerValue;
            }

            string extensionName = GetExtensionName(element);

            if (!string.IsNullOrEmpty(extensionName))
            {
                using (REXStorageExtensions storageExt = new REXStorageExtensions(element))
                {
                    storageExt.ReadOnly = false;

                    // An existing entry is not overwritten, so the element keeps the id first
                    // mapped for this name.
                    if (!storageExt.Extensions.ContainsKey(extensionName))
                    {
                        storageExt.Extensions.Add(extensionName, GetExtensionId(element)); // save serialized data mapped to extension
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the host id from the data record; if that record is not loaded, it asks parameters
        /// instead. Returns -1 when neither source exists.
        /// </summary>
        public virtual int GetHostId(Element element)
        {
            using (REXStorageExtensionData mainData = new REXStorageExtensionData(element, GetExtensionId(element)))
            {
                if (mainData.IsLoaded)
                {
                    return mainData.HostId;
                }
                else
                {
                    if (parameters != null)
                    {
                        return parameters.GetHostId(element);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null for a null element or when no host id is stored.
        /// </summary>
        public virtual Element GetHost(Element element)
        {
            if (element == null)
            {
                return null;
            }

            // -1 is GetHostId's not-found value. Any other value is looked up in the element's own
            // document, which gives null if no such element exists.
            int hostId = GetHostId(element);

            if (hostId != -1)
            {
                ElementId hostElementId = new ElementId(hostId);

                return element.Document.GetElement(hostElementId);
            }

            return null;
        }

        /// <summary>
        /// Strips every extension's records from the element, not only this extension's. Each
        /// mapped id loses its header and data records, then the mapping and the common record are
        /// removed, then the parameter data. Returns true in every case.
        /// </summary>
        public virtual bool ClearHost(Element element)
        {
            using (REXStorageExtensions extensions = new REXStorageExtensions(element))
            {
                extensions.ReadOnly = false;

                // Remove sync by cleaning mapping sync.
                foreach (string key in extensions.Extensions.Keys)
                {
                    // These objects are built and dropped at once, so their effect comes from the
                    // constructor with its trailing true arguments. Every removal path in this
                    // class uses the same pattern.
                    new REXStorageExtensionHeader(element, extensions.Extensions[key], true, true);

                    new REXStorageExtensionData(element, extensions.Extensions[key], true);
                }
            }

            // Application extensions mapping is clear.
            new REXStorageExtensions(element, true);

            // Element mapping is clear.
            new REXStorageCommon(element, true);

            if (parameters != null)
            {
                parameters.ClearHost(element);
            }

            return true;
        }
        #endregion Base

        #region ProjectInfo
        /// <summary>
        /// Project-level save needs an active document and a bound extension, and writes to the
        /// document's ProjectInformation element in ModeProject.
        /// </summary>
        public virtual bool SaveToProject(REXSystem.DataOperationType operationType)
        {
            if (!Valid()) return false;

            if (ThisExtension == null) return false;

            // ProjectInformation is a single element per document, so project data always lands on
            // that one element.
            Autodesk.Revit.DB.Element projectInfoElement = revitAppUI.ActiveUIDocument.Document.ProjectInformation;

            return SaveToElement(projectInfoElement, operationType, REXExtensionData.DataMode.ModeProject);
        }

        public virtual bool LoadFromProject(REXSystem.DataOperationType operationType)
        {
            if (!Valid()) return false;

            if (ThisExtension == null) return false;

            Autodesk.Revit.DB.Element projectInfoElement = revitAppUI.ActiveUIDocument.Document.ProjectInformation;

            return LoadFromElement(projectInfoElement, operationType, REXExtensionData.DataMode.ModeProject);
        }

        /// <summary>
        /// operationType is not used; all of this extension's records on the project information
        /// element are removed.
        /// </summary>
        public virtual bool RemoveFromProject(REXSystem.DataOperationType operationType)
        {
            if (!Valid()) return false;

            if (ThisExtension == null) return false;

            Autodesk.Revit.DB.Element projectInfoElement = revitAppUI.ActiveUIDocument.Document.ProjectInformation;

            return RemoveFromElement(projectInfoElement);
        }
        #endregion ProjectInfo
        
        #region File
        /// <summary>
        /// Removes the records mapped under an explicit name rather than the resolved extension
        /// name, then asks parameters to remove data under the same name. Returns false only for a
        /// null element, and true whether or not the name was mapped.
        /// </summary>
        public virtual bool RemoveFromHost(Element element, string name)
        {
            if (element == null)
            {
                return false;
            }

            using (REXStorageExtensions extensions = new REXStorageExtensions(element))
            {
                extensions.ReadOnly = false;

                if (extensions.Extensions.ContainsKey(name))
                {
                    new REXStorageExtensionData(element, extensions.Extensions[name], true);

                    new REXStorageExtensionHeader(element, extensions.Extensions[name], true, true);

                    extensions.Extensions.Remove(name);
                }
            }

            if (parameters != null)
            {
                parameters.RemoveFromHost(element, name);
            }

            return true;
        }
        #endregion File

        #region Low specification serialization
        /// <summary>
        /// Reads the raw bytes saved under name into a memory stream and deserializes one object
        /// from them. Returns null when nothing was found.
        /// </summary>
        public virtual object LoadFromHost(Element element, string name)
        {
            using (MemoryStream mem = new MemoryStream())
            {
                // Load from project element.
                bool ok = LoadFromHost(element, name, mem);

                if (ok)
                {
                    // Assign to input object.
                    BinaryFormatter formatter = new BinaryFormatter();

                    // Only the extension's own types and plain values are read back.
                    formatter.Binder = new Common.Parameters.REXBlobBinder(ThisExtension != null ? ThisExtension.GetType().Assembly : GetType().Assembly);

                    // Go to begin of memory stream.
                    mem.Seek(0, System.IO.SeekOrigin.Begin);

                    // The binder is chosen from the bound extension's assembly, or from this
                    // class's assembly when none is bound. The stream was rewound first because
                    // LoadFromHost leaves its position at the end of the bytes it wrote.
                    return formatter.Deserialize(mem);
                }
            }

            return null;
        }

        /// <summary>
        /// Serializes obj with BinaryFormatter into memory and stores the bytes under name; a null
        /// obj gives false. No binder is set on this side, so whether an object loads back depends
        /// on the binder used by LoadFromHost.
        /// </summary>
        public virtual bool SaveToHost(Element element, string name, object obj)
        {
            if (obj == null)
            {
                return false;
            }

            using (MemoryStream mem = new MemoryStream())
            {
                // Assign to input object.
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(mem, obj);

                // Go to begin of memory stream.
                mem.Seek(0, System.IO.SeekOrigin.Begin);

                // The stream is rewound first so the stream overload below reads the serialized
                // bytes from their start.
                return SaveToHost(element, name, mem);
            }
        }

        /// <summary>
        /// Turns the stream into strings through REXSerialization.SaveToString and stores only
        /// strings[0] in the data record. Returns false when the conversion fails or yields no
        /// strings.
        /// </summary>
        public virtual bool SaveToHost(Element element, string name, Stream data)
        {
            string[] strings = null;

            BinaryWriter binaryWriter = new BinaryWriter(data);

            if (REXSerialization.SaveToString(ref strings, binaryWriter))
            {
                // A fresh id is generated but used only when name is not yet mapped. A repeat save
                // under the same name reuses the mapped id and so overwrites the same records.
                Guid optUniqueId = REXGuid.NewGuid(Guid.NewGuid());

                if (strings != null)
                {
                    if (strings.Length > 0)
                    {
                        using (REXStorageExtensions extensions = new REXStorageExtensions(element))
                        {
                            extensions.ReadOnly = false;

                            if (!extensions.Extensions.ContainsKey(name))
                            {
                                extensions.Extensions.Add(name, optUniqueId.ToString());
                            }
                            // The mapped value is parsed back as a Guid, so new Guid throws
                            // FormatException if that text is not in GUID format.
                            optUniqueId = new Guid(extensions.Extensions[name]);
                        }

                        // Save data and data header.
                        using (REXStorageExtensionData data2 = new REXStorageExtensionData(element, optUniqueId.ToString()))
                        {
                            data2.ReadOnly = false;

                            data2.Buffer = strings[0];
                        }

                        // The header record is only opened writable under the same id; nothing is
                        // assigned to it here.
                        using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, optUniqueId.ToString(), false, false))
                        {
                            head.ReadOnly = false;
                        }
                        
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the bytes saved under name into data at its current position and returns true,
        /// taking the id from the element's mapping. If there is no mapping, or no reader can be
        /// made from the stored buffer, parameters is asked instead. Without parameters the result
        /// is false.
        /// </summary>
        public virtual bool LoadFromHost(Element element, string name, Stream data)
        {
            string extensionOptions_GUID = REXStorageExtensions.GetExtensionGuid(element, name);

            if (!string.IsNullOrEmpty(extensionOptions_GUID))
            {
                using (REXStorageExtensionHeader mainDataHeader = new REXStorageExtensionHeader(element, extensionOptions_GUID, false, true)) { };

                using (REXStorageExtensionData data2 = new REXStorageExtensionData(element, extensionOptions_GUID))
                {
                    // The stored buffer is a single string, wrapped in an array for
                    // CreateBinaryReader.
                    string[] strings = new string[] {data2.Buffer};

                    BinaryReader binaryReader = REXSerialization.CreateBinaryReader(ref strings);

                    if (binaryReader != null)
                    {
                        Byte[] buffer = binaryReader.ReadBytes((int)binaryReader.BaseStream.Length);

                        // The caller's stream is not rewound here; LoadFromHost(element, name)
                        // does that before deserializing.
                        data.Write(buffer, 0, buffer.Length);
                        
                        return true;
                    }
                }
            }

            if (parameters != null)
            {
                return parameters.LoadFromHost(element, name, data);
            }

            return false;
        }

        /// <summary>
        /// These wrappers fix ModeObject for element-level data. saveData false stores only the
        /// header and the common record, and header true loads only the header.
        /// </summary>
        public virtual bool SaveToHost(Element element, REXSystem.DataOperationType operationType)
        {
            return SaveToElement(element, operationType, REXExtensionData.DataMode.ModeObject);
        }

        public virtual bool SaveToHost(Element element, REXSystem.DataOperationType operationType, bool saveData)
        {
            return SaveToElement(element, operationType, REXExtensionData.DataMode.ModeObject, saveData);
        }

        public virtual bool LoadFromHost(Element element, REXSystem.DataOperationType operationType)
        {
            return LoadFromElement(element, operationType, REXExtensionData.DataMode.ModeObject);
        }

        public virtual bool LoadFromHost(Element element, REXSystem.DataOperationType operationType, bool header)
        {
            return LoadFromElement(element, operationType, REXExtensionData.DataMode.ModeObject, header);
        }

        public virtual bool RemoveFromHost(Element element)
        {
			return RemoveFromElement(element);
        }
        #endregion Low specification serialization

        #region External data source

        public virtual REXParameter.ParameterState State(Element element)
        {
            return generalStorage.State(element);
        }
        #endregion External data source

        #region Low level serialization

        /// <summary>
        /// Removes this extension's records from the element. With a delegate, the mapping entry is
        /// found by the delegate's serialization name; otherwise it is found by the resolved id
        /// among the mapping values. Parameter data is then removed in either case, and true is
        /// returned even if nothing was mapped.
        /// </summary>
        public virtual bool RemoveFromElement(Element element)
        {
            if (element == null)
            {
                return false;
            }

            using (REXStorageExtensions extensions = new REXStorageExtensions(element))
            {
                extensions.ReadOnly = false;

                if (getExtensionName != null)
                {
                    string extensionName = getExtensionName(REXExtensionNameContext.DataSerialization);

                    if (extensions.Extensions.ContainsKey(extensionName))
                    {
                        new REXStorageExtensionData(element, extensions.Extensions[extensionName], true);

                        new REXStorageExtensionHeader(element, extensions.Extensions[extensionName], true, true);

                        extensions.Extensions.Remove(extensionName);
                    }
                }
                else
                {
                    string extensionId = GetExtensionId(element);

                    if (!string.IsNullOrEmpty(extensionId))
                    {
                        // Mapping values are ids, so the matching key has to be searched for;
                        // ContainsValue guarantees the loop below finds one.
                        if (extensions.Extensions.ContainsValue(extensionId))
                        {
                            new REXStorageExtensionData(element, extensionId, true);

                            new REXStorageExtensionHeader(element, extensionId, true, true);

                            string key = "";

                            foreach (string e in extensions.Extensions.Keys)
                            {
                                if (extensions.Extensions[e] == extensionId)
                                {
                                    key = e;
                                    break;
                                }
                            }

                            // Removal waits until the loop has ended, so the collection is not
                            // changed while it is being enumerated.
                            extensions.Extensions.Remove(key);
                        }
                    }
                }
            }

			if (parameters != null)
            {
                parameters.RemoveFromHost(element);
			}

            return true;
        }

        /// <summary>
        /// Saves object (options) to element.
        /// </summary>
        /// <param name="element">Element to save object.</param>
        public virtual bool SaveToElement(Autodesk.Revit.DB.Element element, REXSystem.DataOperationType operation, REXExtensionData.DataMode dataModeSet, bool saveData = true)
        {
            // Both the id and the name must resolve, or nothing is written and false is returned.
            string extensionId = GetExtensionId(element);

            if (string.IsNullOrEmpty(extensionId))
            {
                return false;
            }

            string extensionName = GetExtensionName(element);

            if (string.IsNullOrEmpty(extensionName))
            {
                return false;
            }

            // Header-only save writes the extension's header and the element's integer id into the
            // common record. The data record and the mapping are left as they are.
            if (!saveData)
            {
                using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, extensionId, false, false))
                {
                    head.ReadOnly = false;

                    if (ThisExtension != null)
                    {
                        ThisExtension.GetData().SaveHeader(head);
                    }
                }

                using (REXStorageCommon common = new REXStorageCommon(element))
                {
                    common.ReadOnly = false;

                    common.ElementId = element.Id.IntegerValue;
                }

                return true;
            }

            string[] strings = null;
            bool saved;

            // NoHeader is switched on only around the SaveToStringEx call; the header itself is
            // written into its own record further down.
            if (ThisExtension != null)
            {
                ThisExtension.GetData().NoHeader = true; // The header can has individual part.

                saved = ThisExtension.System.SaveToStringEx(ref strings, operation, dataModeSet);

                ThisExtension.GetData().NoHeader = false;
            }
            else
            {
                // Without a bound extension, the virtual OnSaveToString supplies the strings. It
                // returns false in this class, so this path saves nothing unless a subclass
                // overrides it.
                saved = this.OnSaveToString(ref strings, REXSystem.DataOperationType.All);
            }

            // Only the first string is stored; a null or empty array counts as failure.
            if (saved && strings != null)
            {
                if (strings.Length > 0)
                {
                    using (REXStorageExtensions extensions = new REXStorageExtensions(element))
                    {
                        extensions.ReadOnly = false;

                        // An existing mapping is kept, so the element's id for this name stays the
                        // same across saves.
                        if (!extensions.Extensions.ContainsKey(extensionName))
                        {
                            extensions.Extensions.Add(extensionName, extensionId); // save serialized data mapped to extension
                        }
                    }

                    // Save serialized data.
                    using (REXStorageExtensionData data = new REXStorageExtensionData(element, extensionId))
                    {
                        data.ReadOnly = false;

                        data.Buffer = strings[0];
                    }

                    using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, extensionId, false, false))
                    {
                        head.ReadOnly = false;

                        if (ThisExtension != null)
                        {
                            ThisExtension.GetData().SaveHeader(head);
                        }
                    }

                    using (REXStorageCommon common = new REXStorageCommon(element))
                    {
                        common.ReadOnly = false;

                        common.ElementId = element.Id.IntegerValue;
                    }

                    // Consumes the remove flag set by LoadFromElement's parameter fallback. The
                    // parameter copy is dropped once the data sits in the records, and the flag is
                    // reset so later saves skip this step.
                    if (parameters != null)
                    {
                        if(remove)
                        {
                            parameters.RemoveFromHost(element);
                            remove = false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads object (options) from element.
        /// </summary>
        /// <param name="element">Element to load object from.</param>
        /// <param name="operation">Type of data which be loaded.</param>
        /// <returns></returns>
        public virtual bool LoadFromElement(Autodesk.Revit.DB.Element element, REXSystem.DataOperationType operation, REXExtensionData.DataMode dataModeSet)
        {
            // Loads the header and the data, not the header alone.
            return LoadFromElement(element, operation, dataModeSet, false);
        }

        /// <summary>
        /// Loads object (options) from element.
        /// </summary>
        /// <param name="element">Element to load object from.</param>
        /// <param name="operation">Type of data which be loaded.</param>
        /// <param name="header">If true only header data is loaded.</param>
        /// <returns></returns>
        public virtual bool LoadFromElement(Autodesk.Revit.DB.Element element, REXSystem.DataOperationType operation, REXExtensionData.DataMode dataModeSet, bool header)
        {
            // Needs both the id and the name, as SaveToElement does; otherwise it returns false
            // without reading the element.
            string extensionId = GetExtensionId(element);

            if (string.IsNullOrEmpty(extensionId))
            {
                return false;
            }

            string extensionName = GetExtensionName(element);

            if (string.IsNullOrEmpty(extensionName))
            {
                return false;
            }

            using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, extensionId, false, true))
            {
                // A stored header is handed to the extension before anything else, and header-only
                // requests stop here.
                if (head.IsLoaded)
                {
                    if (ThisExtension != null)
                    {
                        ThisExtension.GetData().LoadHeader(head);
                    }

                    if (header == true)
                    {
                        // Load only header.
                        return true;
                    }
                }
                else
                {
                    // With no header record, a header-only request goes to parameters. When
                    // parameters is null, execution continues into the full data load below.
                    if (header)
                    {
                        if (parameters != null)
                        {
                            return parameters.LoadFromHost(element, operation, header);
                        }
                    }
                }
            }

            using (REXStorageExtensionData data = new REXStorageExtensionData(element, extensionId))
            {
                // The extension parses the data with NoHeader on, mirroring SaveToElement. Without
                // an extension, OnLoadFromString is used, which returns false in this class.
                if (data.IsLoaded)
                {
                    if (ThisExtension != null)
                    {
                        ThisExtension.GetData().NoHeader = true; // The header can has individual part.

                        string[] strings = new string[] { data.Buffer };
                        bool result = ThisExtension.System.LoadFromStringEx(ref strings, operation, dataModeSet);

                        ThisExtension.GetData().NoHeader = false;

                        return result;
                    }
                    else
                    {
                        string[] strings = new string[] { data.Buffer };

                        return this.OnLoadFromString(ref strings, REXSystem.DataOperationType.All);
                    }
                }
                else
                {
                    if (parameters != null)
                    {
                        // The flag is set before the parameters call, whatever that call returns.
                        remove = true; // SaveToElement will remove parameter.

                        return parameters.LoadFromHost(element, operation, header);
                    }
                }
            }

            return false;
        }

        #endregion Low level serialization

        #region High level serialization

            #region External interface
        /// <summary>
        /// The default load passes DataOperationType.Data, while SaveToHost(element) writes All.
        /// </summary>
        public virtual bool LoadFromHost(Element element)
        {
            return LoadFromElement(element, REXSystem.DataOperationType.Data, REXExtensionData.DataMode.ModeObject);
        }

        public virtual bool SaveToHost(Element element)
        {
            return SaveToElement(element, REXSystem.DataOperationType.All, REXExtensionData.DataMode.ModeObject);
        }
            #endregion External interface

        #endregion High level serialization

        #region Helpers
        /// <summary>
        /// Exists any task ready for data managing.
        /// Element must have serialized objects.
        /// </summary>
        /// <returns>Return true if any task exists.</returns>
        public virtual bool Multiselection()
        {
            // This helper and the ones that follow, up to GetElements, forward to generalStorage
            // unchanged.
            return generalStorage.Multiselection();
        }

        public Element GetHostElement(Element element)
        {
            return generalStorage.GetHostElement(element);
        }

        /// <summary>
        /// Exists any task ready for data managing.
        /// Element must have serialized objects.
        /// </summary>
        /// <param name="hostsOnly">The main object is host only.</param>
        /// <returns>Return true if any task exists.</returns>
        public virtual bool Multiselection(bool hostsOnly)
        {
            return generalStorage.Multiselection(hostsOnly);
        }

        /// <summary>
        /// Element is extensions data.
        /// </summary>
        /// <param name="element">Provide Selected element.</param>
        /// <returns></returns>
        public virtual bool IsExtensionsData(Element element)
        {
            return generalStorage.IsExtensionsData(element);
        }

        /// <summary>
        /// Returns true if no selection exists.
        /// </summary>
        /// <returns></returns>
        public virtual bool NoSelection()
        {
            return generalStorage.NoSelection();
        }

        /// <summary>
        /// Gets extension GUID from selected element.
        /// </summary>
        /// <returns></returns>
        public virtual string GetExtensionIdFromSelection()
        {
            return generalStorage.GetExtensionIdFromSelection();
        }

        public virtual string GetExtensionIdFromSelection(ref Element hostElementRet)
        {
            return generalStorage.GetExtensionIdFromSelection(ref hostElementRet);
        }

        public virtual string GetExtensionIdFromElement(Element element, ref Element hostElementRet)
        {
            return generalStorage.GetExtensionIdFromElement(element, ref hostElementRet);
        }        
		
		public virtual string GetExtensionIdFromElement(Element element, ref Element hostElementRet, bool recognizeHost)
        {
            return generalStorage.GetExtensionIdFromElement(element, ref hostElementRet, recognizeHost);
        }
	
		/// <summary>
		/// If more extensions
		/// Gets extension GUID from selected element.
        /// </summary>
        /// <returns></returns>
        public virtual string[] GetExtensionsIdFromSelection()
        {
            return generalStorage.GetExtensionsIdFromSelection();
        }

        public virtual string[] GetExtensionsIdFromSelection(ref Element hostElementRet)
        {
            return generalStorage.GetExtensionsIdFromSelection(ref hostElementRet);
        }

		public virtual List<string> GetExtensionsListIdFromSelection(ref Element hostElementRet)
        {
            return generalStorage.GetExtensionsListIdFromSelection(ref hostElementRet);
        }
	
		public virtual List<string> GetExtensionsListIdFromSelection(ref List<Element> hostElementsRet)
        {
            return generalStorage.GetExtensionsListIdFromSelection(ref hostElementsRet);
        }

		public virtual List<string> GetExtensionsListIdFromSelection(ref List<Element> hostElementsRet, bool explicite)
        {
            return generalStorage.GetExtensionsListIdFromSelection(ref hostElementsRet, explicite);
        }

		public virtual List<string> GetExtensionsIdFromElement(Element element, ref List<Element> hostElementsRet)
        {
            return generalStorage.GetExtensionsIdFromElement(element, ref hostElementsRet);
        }				
		
		public virtual List<string> GetExtensionsIdFromElement(Element element, ref List<Element> hostElementsRet, bool recognizeHost)
        {
            return generalStorage.GetExtensionsIdFromElement(element, ref hostElementsRet, recognizeHost);
        }		

        public virtual bool SetValue(Element element, REXParameter.ParameterType type, ref string value)
        {
            return generalStorage.SetValue(element, type, ref value);
        }

        public virtual string GetValue(Element element, REXParameter.ParameterType type)
        {
            return generalStorage.GetValue(element, type);
        }

        public virtual bool SaveRegionalSettings(Autodesk.REX.Framework.IREXPreferences2 preferences)
        {
            return generalStorage.SaveRegionalSettings(preferences);
        }

		public virtual bool LoadRegionalSettings(Autodesk.REX.Framework.IREXPreferences2 preferences)
        {
            return generalStorage.LoadRegionalSettings(preferences);
        }

        public IList<Element> GetElements()
        {
            return generalStorage.GetElements();
        }

        /// <summary>
        /// Opens the header by the bound extension rather than by an id from GetExtensionId, then
        /// reads its dynamic update flag.
        /// </summary>
        public bool IsDynamicUpdateEnabled(Element element)
        {
            using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, this.ThisExtension, false, true))
            {
                return head.EnableDynamicUpdate;
            }
        }

        /// <summary>
        /// Uses the same header lookup as IsDynamicUpdateEnabled, made writable before the flag is
        /// set.
        /// </summary>
        public void EnableDynamicUpdate(Element element, bool enable)
        {
            using (REXStorageExtensionHeader head = new REXStorageExtensionHeader(element, this.ThisExtension, false, true))
            {
                head.ReadOnly = false;

                head.EnableDynamicUpdate = enable;
            }
        }

        /// <summary>
        /// Keyed by the bound extension's serialization name, so ThisExtension must be set or this
        /// throws NullReferenceException; EnableModuleDynamicUpdate below has the same need.
        /// </summary>
        public bool IsModuleDynamicUpdateEnabled()
        {
            return generalStorage.IsGlobalDynamicUpdateEnabled(this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization));
        }

        public void EnableModuleDynamicUpdate(bool enable)
        {
            generalStorage.EnableGlobalDynamicUpdate(this.ThisExtension.OnGetExtensionName(REXExtensionNameContext.DataSerialization), enable);
        }

        public bool IsGlobalDynamicUpdateEnabled(Document document = null, bool defaultValue = true)
        {
            return generalStorage.IsGlobalDynamicUpdateEnabled(document, defaultValue);
        }

        public bool IsGlobalDynamicUpdateEnabled(string name, Document document = null, bool defaultValue = true)
        {
            return generalStorage.IsGlobalDynamicUpdateEnabled(name, document, defaultValue);
        }

        public void EnableGlobalDynamicUpdate(bool enable, Document document = null)
        {
            generalStorage.EnableGlobalDynamicUpdate(enable, document);
        }

        public void EnableGlobalDynamicUpdate(string name, bool enable, Document document = null)
        {
            generalStorage.EnableGlobalDynamicUpdate(name, enable, document);
        }

        /// <summary>
        /// Default string source for SaveToElement when no extension is bound. Returning false
        /// makes that save fail unless a subclass overrides it.
        /// </summary>
        public virtual bool OnSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType)
        {
            return false;
        }

        /// <summary>
        /// Load counterpart used by LoadFromElement when no extension is bound. Returning false
        /// here means such a load fails unless a subclass overrides it.
        /// </summary>
        public virtual bool OnLoadFromString(ref string[] Strings, REXSystem.DataOperationType OperationType)
        {
            return false;
        }
        #endregion Helpers
    }
}
