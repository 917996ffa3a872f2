/*
 * Keeps a registry of named parameter slots that an extension stores on host elements, and builds
 * typed helpers on the abstract GetValue and SetValue calls. There are two slot lists, a
 * compatibility layout and a current layout. The Parameters field points at whichever one is
 * active, so FindParameter, ParameterId and GetParameterName answer for that layout until
 * UseParameters switches it. State reads the Id, Extension and Extensions slots of an element to
 * tell whether its data belongs to the active extension, was copied from another element, is
 * missing, or belongs elsewhere. MustUpdate, LoadParametersVersion and SaveParametersVersion keep
 * a version string on the project element so callers can tell when stored data is older than
 * VersionCurrent.
 */
using REX.Common;
using REX.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace REX.Common.Parameters
{
    /// <summary>
    /// The helpers in this class all end in the element access members stubbed at the bottom, which
    /// throw here. They therefore work only through a type that overrides those members.
    /// </summary>
    public class REXParameters<TApplication, TElement> : REXAbstractParameters<TApplication, TElement>
    {
        /// <summary>
        /// Version number appended to ENG_DedicatedVersionName to build the string that
        /// SaveParametersVersion writes and MustUpdate compares against.
        /// </summary>
        public const Int32 VersionCurrent = 5;

        /// <summary>
        /// Fallback source of the extension name, asked with the DataSerialization context when no
        /// name was set through SetExtensionName.
        /// </summary>
        protected DelegateGetExtensionName GetExtensionName;
        protected String InternalExtensionName;
        protected TApplication AppRef;

        /// <summary>
        /// Points at either ParametersCompatible or ParametersCurrent and never holds a list of its
        /// own. Lookups read whichever list UseParameters last selected, and GetParameterName tells
        /// the two layouts apart by reference identity.
        /// </summary>
        protected List<REXParameter> Parameters;
        protected List<REXParameter> ParametersCompatible;
        protected List<REXParameter> ParametersCurrent;
        public int VersionLoaded = 1;
        protected Dictionary<int, Dictionary<REXParameter.ParameterType, string>> UpdateParametersCache;

        /// <summary>
        /// Fills both layouts and leaves the current layout active. The compatibility list holds 22
        /// slots, including Extension and the five Data slots. The current list holds 17 slots,
        /// adds Parameters and has neither Extension nor any Data slot, so lookups of those types
        /// in current mode find nothing.
        /// </summary>
        public REXParameters()
        {
            ParametersCompatible = new List<REXParameter>();
            ParametersCurrent = new List<REXParameter>();

            // Set compatible mode on.
            UseParameters(true);

            Parameters.Add(new REXParameter(REXParameter.ParameterType.Id));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Extension));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Data));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Data1));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Data2));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Data3));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Data4));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Group));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Position));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Extensions));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer1));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer2));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer3));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer4));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer5));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer6));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer7));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer8));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer9));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Tag));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.ViewId));

            // Switches Parameters to the current list so the additions that follow land there.
            UseParameters();

            Parameters.Add(new REXParameter(REXParameter.ParameterType.Parameters));

            Parameters.Add(new REXParameter(REXParameter.ParameterType.Id));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Group));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Position));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Extensions));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer1));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer2));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer3));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer4));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer5));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer6));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer7));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer8));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Buffer9));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.Tag));
            Parameters.Add(new REXParameter(REXParameter.ParameterType.ViewId));
            
        }

        /// <summary>
        /// Linear scan of the active layout that returns the first slot with that type. It returns
        /// null when the layout lacks the type, for example Data while the current layout is
        /// active.
        /// </summary>
        public REXParameter FindParameter(REXParameter.ParameterType Type)
        {
            foreach (REXParameter Parameter in Parameters)
                if (Parameter.Type == Type)
                    return Parameter;
                
            return null;
        }

        /// <summary>
        /// Same scan keyed by slot Guid; a Guid held only by the other layout is not found and
        /// yields null.
        /// </summary>
        public REXParameter FindParameter(Guid Id)
        {
            foreach (REXParameter Parameter in Parameters)
                if (Parameter.Id == Id)
                    return Parameter;

            return null;
        }

        public void UseParameters()
        {
            UseParameters(false);
        }

        /// <summary>
        /// true selects the compatibility layout and false the current one. The choice is shared
        /// state, so every later call on this instance sees it until it is switched again.
        /// </summary>
        public void UseParameters(bool Compatible)
        {
            if (Compatible)
                Parameters = ParametersCompatible;
            else
                Parameters = ParametersCurrent;
        }

        /// <summary>
        /// New always yields a fresh Guid. Other types return the Id of the first matching slot in
        /// the active layout. A type absent from that layout also gets a fresh Guid, so two calls
        /// for it return different values.
        /// </summary>
        public Guid ParameterId(REXParameter.ParameterType Type)
        {
            if (Type == REXParameter.ParameterType.New)
                return Guid.NewGuid();

            foreach (REXParameter Parameter in Parameters)
                if (Parameter.Type == Type)
                    return Parameter.Id;

            return Guid.NewGuid();
        }

        /// <summary>
        /// Picks the version name by which layout is active: the current layout uses
        /// ENG_DedicatedVersionName and the compatibility layout uses
        /// ENG_DedicatedCompatibileVersionName.
        /// </summary>
        protected String GetParameterName(String Name)
        {
            if (Parameters == ParametersCurrent)
                return GetParameterName(Name, REXConst.ENG_DedicatedVersionName);
            else
                return GetParameterName(Name, REXConst.ENG_DedicatedCompatibileVersionName);
        }

        /// <summary>
        /// A null or empty version name gives the prefix REX_ and any other gives Extensions., so
        /// Name Tag becomes either REX_Tag or Extensions.Tag. The text of VersionName never appears
        /// in the result.
        /// </summary>
        private String GetParameterName(String Name, String VersionName)
        {
            if (VersionName != "" && VersionName != null)
                return "Extensions." + Name;
            return "REX_" + Name;
        }

        /// <summary>
        /// Maps index 0 to Buffer and 1 through 9 to Buffer1 through Buffer9. Any other index,
        /// including negatives, writes nothing and returns false.
        /// </summary>
        public bool SetValueBuffer(TElement Element, ref string Value, int i)
        {
            switch (i)
            {
                case 0: return SetValue(Element, REXParameter.ParameterType.Buffer, ref Value);
                case 1: return SetValue(Element, REXParameter.ParameterType.Buffer1, ref Value);
                case 2: return SetValue(Element, REXParameter.ParameterType.Buffer2, ref Value);
                case 3: return SetValue(Element, REXParameter.ParameterType.Buffer3, ref Value);
                case 4: return SetValue(Element, REXParameter.ParameterType.Buffer4, ref Value);
                case 5: return SetValue(Element, REXParameter.ParameterType.Buffer5, ref Value);
                case 6: return SetValue(Element, REXParameter.ParameterType.Buffer6, ref Value);
                case 7: return SetValue(Element, REXParameter.ParameterType.Buffer7, ref Value);
                case 8: return SetValue(Element, REXParameter.ParameterType.Buffer8, ref Value);
                case 9: return SetValue(Element, REXParameter.ParameterType.Buffer9, ref Value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Uses the same index mapping as SetValueBuffer; an index outside 0 to 9 returns an empty
        /// string without reading the element.
        /// </summary>
        public string GetValueBuffer(TElement Element, int i)
        {
            switch (i)
            {
                case 0: return GetValue(Element, REXParameter.ParameterType.Buffer);
                case 1: return GetValue(Element, REXParameter.ParameterType.Buffer1);
                case 2: return GetValue(Element, REXParameter.ParameterType.Buffer2);
                case 3: return GetValue(Element, REXParameter.ParameterType.Buffer3);
                case 4: return GetValue(Element, REXParameter.ParameterType.Buffer4);
                case 5: return GetValue(Element, REXParameter.ParameterType.Buffer5);
                case 6: return GetValue(Element, REXParameter.ParameterType.Buffer6);
                case 7: return GetValue(Element, REXParameter.ParameterType.Buffer7);
                case 8: return GetValue(Element, REXParameter.ParameterType.Buffer8);
                case 9: return GetValue(Element, REXParameter.ParameterType.Buffer9);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Maps index 0 to Data and 1 through 4 to Data1 through Data4, and returns false for other
        /// indexes. The Data slots appear only in the compatibility layout's list.
        /// </summary>
        public bool SetValueData(TElement Element, ref string Value, int i)
        {
            switch (i)
            {
                case 0: return SetValue(Element, REXParameter.ParameterType.Data, ref Value);
                case 1: return SetValue(Element, REXParameter.ParameterType.Data1, ref Value);
                case 2: return SetValue(Element, REXParameter.ParameterType.Data2, ref Value);
                case 3: return SetValue(Element, REXParameter.ParameterType.Data3, ref Value);
                case 4: return SetValue(Element, REXParameter.ParameterType.Data4, ref Value);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Reads the Data slots with the same 0 to 4 mapping; other indexes yield an empty string.
        /// </summary>
        public string GetValueData(TElement Element, int i)
        {
            switch (i)
            {
                case 0: return GetValue(Element, REXParameter.ParameterType.Data);
                case 1: return GetValue(Element, REXParameter.ParameterType.Data1);
                case 2: return GetValue(Element, REXParameter.ParameterType.Data2);
                case 3: return GetValue(Element, REXParameter.ParameterType.Data3);
                case 4: return GetValue(Element, REXParameter.ParameterType.Data4);
                default:
                    return "";
            }
        }

        /// <summary>
        /// A null or empty Id means Missing. Otherwise ownership holds when the element's own
        /// Extension value matches ExtensionName, or when the Extensions list has a module of that
        /// name; if neither holds the result is Other. When ownership holds, the stored Id is
        /// compared with the element's own id as text: an element with id 42 storing 42 is Ok, and
        /// one storing 17 is Copied.
        /// </summary>
        public REXParameter.ParameterState State(TElement Element, bool Base)
        {
            String Id = GetValue(Element, REXParameter.ParameterType.Id);

            if (Id == null || Id == "")
                return REXParameter.ParameterState.Missing;

            String ExtensionNameLocal = GetValue(Element, REXParameter.ParameterType.Extension);

            if (ExtensionNameLocal == ExtensionName)
            {
                if (Id != (GetElementId(Element)).ToString())
                    return REXParameter.ParameterState.Copied;
                return REXParameter.ParameterState.Ok;
            }
            else
            {
                REXExtensionModule Module = GetExtensionModule(Element, ExtensionName);

                if (Module != null)
                {
                    if (Id != (GetElementId(Element)).ToString())
                        return REXParameter.ParameterState.Copied;
                    return REXParameter.ParameterState.Ok;
                }
                else
                    return REXParameter.ParameterState.Other;
            }
        }

        /// <summary>
        /// Default overload that LoadFromHost calls; a derived class can override it to change how
        /// ownership is judged.
        /// </summary>
        public virtual REXParameter.ParameterState State(TElement Element)
        {
            return State(Element, true);
        }

        public String[] GetExtensionsIdFromSelection(ref TElement HostElementRet)
        {
            return GetExtensionsListIdFromSelection(ref HostElementRet).ToArray();
        }

        /// <summary>
        /// Adapts a single host reference to the list overload. A non-null host goes in as the
        /// first entry, and after the call the first entry, if there is one, is written back. If
        /// the list comes back empty, the caller's reference is left unchanged.
        /// </summary>
        public List<String> GetExtensionsListIdFromSelection(ref TElement HostElementRet)
        {
            List<TElement> HostElementsRet = new List<TElement>();

            if (HostElementRet != null)
                HostElementsRet.Add(HostElementRet);

            List<String> Ids = GetExtensionsListIdFromSelection(ref HostElementsRet);

            if (HostElementsRet.Count > 0)
                HostElementRet = HostElementsRet[0];

            return Ids;
        }

        /// <summary>
        /// Returns the first module whose Name equals Name exactly, or null when none does.
        /// </summary>
        protected REXExtensionModule GetExtensionModule(TElement Element, String Name)
        {
            List<REXExtensionModule> Modules = GetExtensions(Element);

            for (int i = 0; i < Modules.Count; i++)
                if (Modules[i].Name == Name)
                    return Modules[i];

            return null;
        }

        /// <summary>
        /// Parses the element's Extensions slot into module objects through
        /// REXExtensionModule.GetExtensions.
        /// </summary>
        protected List<REXExtensionModule> GetExtensions(TElement Element)
        {
            return REXExtensionModule.GetExtensions(GetValue(Element, REXParameter.ParameterType.Extensions));
        }

        /// <summary>
        /// Serializes the modules back into one string, stores it in the Extensions slot and
        /// returns what SetValue reports.
        /// </summary>
        protected bool SetExtensions(TElement Element, ref List<REXExtensionModule> Extensions)
        {
            String Buf = REXExtensionModule.BuildExtensions(ref Extensions);
            return SetValue(Element, REXParameter.ParameterType.Extensions, ref Buf);
        }
        /// <summary>
        /// Returns true when the stored version is empty or lower than the current version string.
        /// Both strings go through System.Version, so a stored value it cannot parse throws instead
        /// of returning. When Valid is false, LoadParametersVersion returns the current string,
        /// which compares equal and gives false.
        /// </summary>
        protected bool MustUpdate()
        {
            String Buf = LoadParametersVersion();

            if (String.IsNullOrEmpty(Buf))
                return true;

            Version VersionRef = new Version(REXConst.ENG_DedicatedVersionName + "." + VersionCurrent.ToString());
            Version VersionProject = new Version(Buf);

            if (VersionProject < VersionRef)
                return true;

            return false;
        }

        /// <summary>
        /// Writes the current version string into the Parameters slot of the project element. It
        /// does nothing when Valid is false or there is no project element.
        /// </summary>
        protected void SaveParametersVersion()
        {
            if (!Valid())
                return;

            TElement Element = GetProjectElement();
            if (Element != null)
            {
                String Value = REXConst.ENG_DedicatedVersionName + "." + VersionCurrent.ToString();
                SetValue(Element, REXParameter.ParameterType.Parameters, ref Value);
            }
        }

        /// <summary>
        /// Returns the current version string when Valid is false and the stored Parameters value
        /// when one is present. It returns 1.0 when the project element is missing or holds
        /// nothing, so an unmarked project reads as version 1.0.
        /// </summary>
        protected String LoadParametersVersion()
        {
            if (!Valid())
                return REXConst.ENG_DedicatedVersionName + "." + VersionCurrent.ToString();
                
            TElement Element = GetProjectElement();
            if (Element != null)
            {
                String Value = GetValue(Element, REXParameter.ParameterType.Parameters);
                if (!String.IsNullOrEmpty(Value))
                    return Value;
            }
            
            return "1.0";
        }

        /// <summary>
        /// Resolution order is a name set through SetExtensionName, then the GetExtensionName
        /// delegate, then an empty string. State, SaveToHost and LoadFromHost all compare stored
        /// Extension values against this.
        /// </summary>
        protected String ExtensionName
        {
            get
            {
                if (!String.IsNullOrEmpty(InternalExtensionName))
                    return InternalExtensionName;
                if (GetExtensionName != null)
                    return GetExtensionName(REXExtensionNameContext.DataSerialization);
                return "";
            }
        }

        public void SetExtensionName(String ExtensionName)
        {
            InternalExtensionName = ExtensionName;
        }

        /// <summary>
        /// Clears the override so ExtensionName falls back to the delegate again.
        /// </summary>
        public void ResetExtensionName()
        {
            InternalExtensionName = null;
        }

        /* Abstract part */

        public override bool Setup(TApplication App, DelegateGetExtensionName GetExtensionName)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Exists(TApplication App)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool ValidParameter(TElement Element, REXParameter.ParameterType ParameterType)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Valid()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override TElement GetProjectElement()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override TElement GetElement(int Id)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override int GetElementId(TElement Element)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Multiselection()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override bool Multiselection(bool HostsOnly)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns true when GetExtensionIdFromElement, asked with RecognizeHost false, finds a
        /// non-empty id; the host reference it fills is discarded.
        /// </summary>
        public override bool IsExtensionsData(TElement Element)
        {
            TElement HostElementRet = default(TElement);

            String IdText = GetExtensionIdFromElement(Element, ref HostElementRet, false);

            if (String.IsNullOrEmpty(IdText))
                return false;

            return true;
        }

        public override bool NoSelection()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String GetExtensionIdFromSelection()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String GetExtensionIdFromSelection(ref TElement HostElementRet)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet, Boolean RecognizeHost)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String[] GetExtensionsIdFromSelection()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override List<String> GetExtensionsListIdFromSelection(ref List<TElement> HostElementsRet)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override List<String> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override List<String> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet, bool RecognizeHost)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// GetValue and SetValue are the storage calls that every slot helper in this class ends
        /// in.
        /// </summary>
        public override bool SetValue(TElement Element, REXParameter.ParameterType Type, ref String Value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String GetValue(TElement Element, REXParameter.ParameterType Type)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
