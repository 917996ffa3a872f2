/*
 * Keeps the data of several extensions in one host element. Each extension's strings are appended
 * to a shared character buffer spread over up to ten buffer slots, and the Extensions parameter
 * holds a module list with each extension's name, start, size and host id. SaveToElement and
 * LoadFromElement find the module by ExtensionName, then cut, append or read its section through
 * the virtual string hooks that subclasses override. Elements without an Extensions parameter go
 * to the base class. Several methods make a second attempt under UseParameters(true) and switch
 * back with UseParameters(), while the stream and name overloads set InternalStream and
 * InternalExtensionName for one call only.
 */
using System;
using System.Collections.Generic;
using REX.Common.Parameters;
using static REX.Common.REXSystem;
using static REX.Common.REXExtensionData;
using System.Runtime.Serialization.Formatters.Binary;

namespace REX.Common.Parameters
{
    public class REXParametersControl2<TApplication, TElement> : REXParametersControl<TApplication, TElement>
    {
        /// <summary>
        /// Subclasses override these hooks to check, read or write their own strings, and each
        /// default accepts by returning true. The header check replaces the load hook when
        /// LoadFromElement gets Header true.
        /// </summary>
        public virtual bool OnCheckExtensionModuleData(ref string[] Strings, DataOperationType OperationType, DataMode DataModeSet)
        {
            return true;
        }

        public virtual bool OnLoadFromString(ref string[] Strings, DataOperationType OperationType, DataMode DataModeSet)
        {
            return true;
        }

        public virtual bool OnSaveToString(ref string[] Strings, DataOperationType OperationType, DataMode DataModeSet)
        {
            return true;
        }

        /// <summary>
        /// Context hooks run last: the save hook only after the module list was stored and data was
        /// saved, and the load hook only after the section was read successfully.
        /// </summary>
        public virtual bool OnSaveContext(TElement element, DataOperationType OperationType, DataMode DataModeSet)
        {
            return true;
        }

        public virtual bool OnLoadContext(TElement element, DataOperationType OperationType, DataMode DataModeSet)
        {
            return true;
        }

        /// <summary>
        /// Non-null only inside the stream overloads of SaveToHost and LoadFromHost, which reset it
        /// in finally. While it is set, the internal hooks copy raw bytes to or from it instead of
        /// calling the subclass hooks.
        /// </summary>
        private System.IO.Stream InternalStream = null;

        public virtual bool OnInternalLoadFromString(ref string[] Strings, DataOperationType OperationType, DataMode DataModeSet)
        {
            // Copies the bytes of the reader built from Strings into the caller's stream, and
            // returns true even when no reader could be built.
            if (InternalStream != null)
            {
                System.IO.BinaryReader br = REXSerialization.CreateBinaryReader(ref Strings);
                if (br != null)
                {
                    byte[] buffer = br.ReadBytes((int)br.BaseStream.Length);
                    InternalStream.Write(buffer, 0, buffer.Length);
                }
                return true;
            }
            else
                return OnLoadFromString(ref Strings, OperationType, DataModeSet);
        }

        public virtual bool OnInternalSaveToString(ref string[] Strings, DataOperationType OperationType, DataMode DataModeSet)
        {
            // Hands a writer over the caller's stream to REXSerialization.SaveToString together
            // with Strings, and that call's result becomes the save result.
            if (InternalStream != null)
            {
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(InternalStream);
                return REXSerialization.SaveToString(ref Strings, bw);
            }
            else
                return OnSaveToString(ref Strings, OperationType, DataModeSet);
        }

        /// <summary>
        /// Project variants first check Valid, then work on the project element in project mode.
        /// </summary>
        public virtual bool SaveToProject(DataOperationType OperationType)
        {
            if (!Valid())
                return false;

            return SaveToElement(GetProjectElement(), OperationType, DataMode.ModeProject);
        }

        public virtual bool LoadFromProject(DataOperationType OperationType)
        {
            if (!Valid())
                return false;

            return LoadFromElement(GetProjectElement(), OperationType, DataMode.ModeProject);
        }

        public virtual bool RemoveFromProject(DataOperationType OperationType)
        {
            if (!Valid())
                return false;

            return RemoveFromElement(GetProjectElement());
        }

        /// <summary>
        /// Replaces InternalExtensionName with name for this call only, and the finally block
        /// restores it even when RemoveFromElement throws.
        /// </summary>
        public virtual bool RemoveFromHost(TElement element, string name)
        {
            string oldExtensionName = InternalExtensionName;
            InternalExtensionName = name;
            try
            {
                return RemoveFromElement(element);
            }
            finally
            {
                InternalExtensionName = oldExtensionName;
            }
        }

        public virtual object LoadFromHost(TElement element, string name)
        {
            // Fills a memory stream through the stream overload, then rewinds it because writing
            // leaves the position at the end. It deserializes with a binder built from this type's
            // assembly, and a failed load yields null.
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                bool result = LoadFromHost(element, name, ms);
                if (result)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new REXBlobBinder(GetType().Assembly);
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    return bf.Deserialize(ms);
                }
                else
                    return null;
            }
        }

        public virtual bool SaveToHost(TElement element, string name, object obj)
        {
            // A null object is rejected; otherwise it is serialized to memory and rewound to
            // offset 0 before being passed on.
            if (obj == null)
                return false;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return SaveToHost(element, name, ms);
            }
        }

        /// <summary>
        /// Saves the stream under the section named Name with all data in object mode.
        /// InternalStream routes the internal save hook to the stream, and both fields are restored
        /// in finally.
        /// </summary>
        public virtual bool SaveToHost(TElement Element, string Name, System.IO.Stream Data)
        {
            InternalStream = Data;
            string oldExtensionName = InternalExtensionName;
            InternalExtensionName = Name;
            try
            {
                return SaveToElement(Element, DataOperationType.All, DataMode.ModeObject);
            }
            finally
            {
                InternalExtensionName = oldExtensionName;
                InternalStream = null;
            }
        }

        public override bool SaveToHost(TElement Element, DataOperationType OperationType)
        {
            return SaveToHost(Element, OperationType, true);
        }

        /// <summary>
        /// Without an Extensions parameter the base class does the save. Otherwise an Extension
        /// value naming this extension, read under UseParameters(true), is cleared so LoadFromHost
        /// no longer takes the base path, and the data is saved as a module. If the last load
        /// succeeded only under UseParameters(true), that copy is removed after a successful save.
        /// </summary>
        public override bool SaveToHost(TElement Element, DataOperationType OperationType, bool SaveData)
        {
            if (Element == null)
                return false;

            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
                return base.SaveToHost(Element, OperationType, SaveData);

            UseParameters(true);

            string extensionName = GetValue(Element, REXParameter.ParameterType.Extension);
            if (extensionName == ExtensionName)
            {
                string value = "";
                SetValue(Element, REXParameter.ParameterType.Extension, ref value);
            }

            UseParameters();

            bool result = SaveToElement(Element, OperationType, DataMode.ModeObject, SaveData);
            if (result && RemoveCompatible)
            {
                UseParameters(true);
                RemoveFromElement(Element);
                UseParameters();
            }

            return result;
        }

        public virtual bool LoadFromHost(TElement Element, string Name, System.IO.Stream Data)
        {
            InternalStream = Data;
            string oldExtensionName = InternalExtensionName;
            InternalExtensionName = Name;
            try
            {
                return LoadFromElement(Element, DataOperationType.All, DataMode.ModeObject);
            }
            finally
            {
                InternalExtensionName = oldExtensionName;
                InternalStream = null;
            }
        }

        /// <summary>
        /// Set by LoadFromHost when data was found only under UseParameters(true) and reset at the
        /// start of each such load. SaveToHost reads it to remove that copy after saving.
        /// </summary>
        private bool RemoveCompatible = false;

        public override bool LoadFromHost(TElement Element, DataOperationType OperationType)
        {
            return LoadFromHost(Element, OperationType, false);
        }

        /// <summary>
        /// Tries the base class when there is no Extensions parameter, and a base data-only load
        /// when the Extension value read under UseParameters(true) names this extension. Otherwise
        /// it tries the module under default parameters, then under UseParameters(true). Each path
        /// that switched calls UseParameters() before returning or rethrowing.
        /// </summary>
        public override bool LoadFromHost(TElement Element, DataOperationType OperationType, bool Header)
        {
            RemoveCompatible = false;
            if (Element == null)
                return false;

            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
                return base.LoadFromHost(Element, OperationType, Header);

            UseParameters(true);

            string extensionName = GetValue(Element, REXParameter.ParameterType.Extension);
            if (extensionName == ExtensionName)
            {
                bool result = base.LoadFromHost(Element, DataOperationType.Data, Header);

                UseParameters();
                return result;
            }

            UseParameters();

            bool ret = LoadFromElement(Element, OperationType, DataMode.ModeObject, Header);

            if (!ret)
            {
                try
                {
                    UseParameters(true);

                    ret = LoadFromElement(Element, OperationType, DataMode.ModeObject, Header);

                    if (ret)
                        RemoveCompatible = true;

                }
                catch (Exception e)
                {
                    UseParameters();
                    throw e;
                }
                UseParameters();
            }
            return ret;
        }

        /// <summary>
        /// Returns false for a null element or one without an Extensions parameter. If the
        /// Extension value names this extension, the Extension, Id and data slots 0 to 4 are
        /// cleared and the result is true. Otherwise the module is removed under default
        /// parameters, and again under UseParameters(true) if that fails.
        /// </summary>
        public virtual bool RemoveFromHost(TElement Element)
        {
            if (Element == null)
                return false;

            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
                return false;

            bool result = true;
            UseParameters(true);

            string extensionName = GetValue(Element, REXParameter.ParameterType.Extension);
            if (extensionName == ExtensionName)
            {
                string value = "";
                SetValue(Element, REXParameter.ParameterType.Extension, ref value);
                SetValue(Element, REXParameter.ParameterType.Id, ref value);
                for (int i = 0; i < 5; i++)
                {
                    SetValueData(Element, ref value, i);
                }
            }
            else
            {
                UseParameters();
                result = RemoveFromElement(Element);
                if (!result)
                {
                    UseParameters(true);
                    result = RemoveFromElement(Element);
                }
            }

            UseParameters();
            return result;
        }

        /// <summary>
        /// Here the Extension value is checked before the Extensions parameter, and either leads to
        /// the base class. Otherwise the host's element id becomes this module's Id, and a missing
        /// module is added with Start and Size -1, so it has an id but no section.
        /// </summary>
        public override bool SetHostId(TElement HostElement, TElement Element)
        {
            if (HostElement == null || Element == null)
                return false;

            string extensionName = GetValue(Element, REXParameter.ParameterType.Extension);
            if (extensionName == ExtensionName)
                return base.SetHostId(HostElement, Element);

            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
                return base.SetHostId(HostElement, Element);

            List<REXExtensionModule> Extensions = GetExtensions(Element);
            REXExtensionModule module = null;
            for (int i = 0; i < Extensions.Count; i++)
            {
                if (Extensions[i].Name == ExtensionName)
                {
                    module = Extensions[i];
                    break;
                }
            }

            if (module == null)
            {
                module = new REXExtensionModule();
                module.Name = ExtensionName;
                module.Size = -1;
                module.Start = -1;
                Extensions.Add(module);
            }

            module.Id = GetElementId(HostElement);

            return SetExtensions(Element, ref Extensions);
        }

        /// <summary>
        /// Without an Extensions parameter the base id is used unless it is -1, which then falls
        /// through to the module lookup. A result of -1 means no id was found.
        /// </summary>
        public override int GetHostId(TElement Element)
        {
            if (Element == null)
                return -1;

            if (!ValidParameter(Element, REXParameter.ParameterType.Extensions))
            {
                int hostId = base.GetHostId(Element);
                if (hostId != -1)
                    return hostId;
            }

            REXExtensionModule module = GetExtensionModule(Element, ExtensionName);
            if (module != null)
            {
                return module.Id;
            }
            return -1;
        }

        /// <summary>
        /// Checks under default parameters and retries under UseParameters(true) only when that
        /// reports Invalid, switching back afterwards.
        /// </summary>
        public override REXParameter.ParameterState State(TElement Element)
        {
            UseParameters();
            REXParameter.ParameterState result = base.State(Element);
            if (result == REXParameter.ParameterState.Invalid)
            {
                UseParameters(true);
                result = base.State(Element);
                UseParameters();
            }

            return result;
        }

        /// <summary>
        /// Joins buffer slots 0 to 9 into one character list and stops at the first null or empty
        /// slot, so anything after a gap is not read.
        /// </summary>
        private void GetBuffer(TElement Element, ref List<char> Buffer)
        {
            Buffer = new List<char>();
            for (int i = 0; i < 10; i++)
            {
                string segment = GetValueBuffer(Element, i);
                if (segment == null || segment == "")
                    break;

                List<char> content = new List<char>(segment);
                Buffer.AddRange(content);
            }
        }

        /// <summary>
        /// Splits the characters into pieces of at most 2147483646 and writes slot i with piece i
        /// or an empty string, which clears slots left over from a longer buffer. Each slot is read
        /// back, and the first mismatch stops with false. Example: 300 characters go to slot 0 and
        /// slots 1 to 9 become empty. With ten or more pieces nothing is written and true is
        /// returned.
        /// </summary>
        private bool SetBuffer(TElement Element, ref List<char> Buffer)
        {
            bool result = true;
            char[] data = Buffer.ToArray();
            List<string> Strings = new List<string>();
            if (data.Length > 2147483646)
            {
                int i = 0;
                for (; i + 2147483646 < data.Length; i += 2147483646)
                {
                    Strings.Add(new string(data, i, 2147483646));
                }
                if (i < data.Length)
                {
                    Strings.Add(new string(data, i, data.Length - i));
                }
            }
            else
                Strings.Add(new string(data));

            if (Strings.Count > 0 && Strings.Count < 10)
            {
                string segment = "";
                for (int i = 0; i < 10; i++)
                {
                    segment = "";
                    if (i < Strings.Count)
                        segment = Strings[i];
                    SetValueBuffer(Element, ref segment, i);
                    if (GetValueBuffer(Element, i) != segment)
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Starts with a one-element array that the hook may replace, then appends its strings in
        /// order with no separator, stopping at the first empty one. This happens only for one to
        /// four strings. Example: a hook result of abc and de adds five characters, which
        /// LoadFromBuffer later passes back as the single string abcde.
        /// </summary>
        private bool SaveToBuffer(ref List<char> Buffer, DataOperationType Operation, DataMode DataModeSet)
        {
            string[] Strings = new string[1];
            bool Result = OnInternalSaveToString(ref Strings, Operation, DataModeSet);
            if (Result && Strings.Length > 0 && Strings.Length < 5)
            {
                string segment = "";
                for (int i = 0; i < 5; i++)
                {
                    segment = "";
                    if (i < Strings.Length)
                        segment = Strings[i];
                    if (segment == "")
                        break;

                    List<char> content = new List<char>(segment);
                    Buffer.AddRange(content);
                }
            }
            return Result;
        }

        private bool LoadFromBuffer(ref List<char> Buffer, DataOperationType Operation, DataMode DataModeSet)
        {
            return LoadFromBuffer(ref Buffer, Operation, DataModeSet, false);
        }

        /// <summary>
        /// Turns the section back into a string array, which is one string unless it exceeds
        /// 2147483646 characters. It passes the array to the header check when Header is true and
        /// to the internal load hook otherwise.
        /// </summary>
        private bool LoadFromBuffer(ref List<char> Buffer, DataOperationType Operation, DataMode DataModeSet, bool Header)
        {
            char[] data = Buffer.ToArray();
            List<string> Strings = new List<string>();
            if (data.Length > 2147483646)
            {
                int i = 0;
                for (; i + 2147483646 < data.Length; i += 2147483646)
                {
                    Strings.Add(new string(data, i, 2147483646));
                }
                if (i < data.Length)
                {
                    Strings.Add(new string(data, i, data.Length - i));
                }
            }
            else
                Strings.Add(new string(data));

            string[] Stringer = Strings.ToArray();

            if (Header)
                return OnCheckExtensionModuleData(ref Stringer, Operation, DataModeSet);
            else
                return OnInternalLoadFromString(ref Stringer, Operation, DataModeSet);
        }

        /// <summary>
        /// Cuts this extension's section out of the shared buffer and shifts each later module's
        /// Start down by its Size so the other ranges stay valid. Example: with A at 0 size 10 and
        /// B at 10 size 5, removing A leaves B at 0 size 5. Returns false when no module has this
        /// name.
        /// </summary>
        protected bool RemoveFromElement(TElement Element)
        {
            if (Element == null)
                return false;

            List<REXExtensionModule> Extensions = GetExtensions(Element);
            REXExtensionModule module = null;
            for (int i = 0; i < Extensions.Count; i++)
            {
                if (Extensions[i].Name == ExtensionName)
                {
                    module = Extensions[i];
                    break;
                }
            }

            if (module == null)
                return false;

            List<char> Buffer = null;
            GetBuffer(Element, ref Buffer);
            if (Buffer == null)
                return false;

            if (module.Start != -1)
            {
                Buffer.RemoveRange(module.Start, module.Size);
                for (int i = 0; i < Extensions.Count; i++)
                {
                    if (!module.Equals(Extensions[i]) && Extensions[i].Start > module.Start)
                        Extensions[i].Start -= module.Size;
                }
                module.Start = -1;
                module.Size = -1;
            }

            // The module leaves the list even when it had no section. The buffer is written first,
            // so a failure there returns false before the id and the list change.
            Extensions.Remove(module);

            if (!SetBuffer(Element, ref Buffer))
                return false;

            string value = GetElementId(Element).ToString();
            SetValue(Element, REXParameter.ParameterType.Id, ref value);
            return SetExtensions(Element, ref Extensions);
        }

        protected bool SaveToElement(TElement Element, DataOperationType Operation, DataMode DataModeSet)
        {
            return SaveToElement(Element, Operation, DataModeSet, true);
        }

        /// <summary>
        /// Finds or adds this extension's module. When SaveData is true it cuts the old section as
        /// RemoveFromElement does and appends new data at the end, so Start is the old length and
        /// Size the growth. Example: in a 15-character buffer with A at 0 size 10 and B at 10 size
        /// 5, saving A as 12 characters moves B to 0 and gives A start 5 and size 12 in 17
        /// characters. With SaveData false only the id, version and list are written.
        /// </summary>
        protected bool SaveToElement(TElement Element, DataOperationType Operation, DataMode DataModeSet, bool SaveData)
        {
            if (Element == null)
                return false;

            List<REXExtensionModule> Extensions = GetExtensions(Element);
            REXExtensionModule module = null;
            for (int i = 0; i < Extensions.Count; i++)
            {
                if (Extensions[i].Name == ExtensionName)
                {
                    module = Extensions[i];
                    break;
                }
            }

            if (module == null)
            {
                module = new REXExtensionModule();
                module.Name = ExtensionName;
                module.Size = -1;
                module.Start = -1;
                Extensions.Add(module);
            }

            if (SaveData)
            {
                List<char> Buffer = null;
                GetBuffer(Element, ref Buffer);
                if (Buffer == null)
                    return false;

                if (module.Start != -1)
                {
                    Buffer.RemoveRange(module.Start, module.Size);
                    for (int i = 0; i < Extensions.Count; i++)
                    {
                        if (!module.Equals(Extensions[i]) && Extensions[i].Start > module.Start)
                            Extensions[i].Start -= module.Size;
                    }
                    module.Start = -1;
                    module.Size = -1;
                }

                // After the cut Start is always -1, so the new section always begins at the
                // current end of the buffer.
                if (module.Start == -1)
                    module.Start = Buffer.Count;

                if (!SaveToBuffer(ref Buffer, Operation, DataModeSet))
                    return false;

                if (module.Size == -1)
                    module.Size = Buffer.Count - module.Start;

                if (!SetBuffer(Element, ref Buffer))
                    return false;
            }

            string value = GetElementId(Element).ToString();
            SetValue(Element, REXParameter.ParameterType.Id, ref value);

            // Stored as name, a dot, then version; LoadFromElement parses the part after the first
            // dot into VersionLoaded.
            value = REXConst.ENG_DedicatedVersionName + "." + VersionCurrent.ToString();
            SetValue(Element, REXParameter.ParameterType.Parameters, ref value);

            bool result = SetExtensions(Element, ref Extensions);
            if (result)
            {
                if (SaveData)
                    result &= OnSaveContext(Element, Operation, DataModeSet);
            }

            return result;
        }

        protected bool LoadFromElement(TElement Element, DataOperationType Operation, DataMode DataModeSet)
        {
            return LoadFromElement(Element, Operation, DataModeSet, false);
        }

        /// <summary>
        /// Requires a base state of Ok or Copied. An element without this module counts as loaded
        /// and returns true with nothing read, while a module without a section, such as one added
        /// by SetHostId, returns false.
        /// </summary>
        protected bool LoadFromElement(TElement Element, DataOperationType Operation, DataMode DataModeSet, bool Header)
        {
            if (Element == null)
                return false;

            REXParameter.ParameterState state = base.State(Element);
            if (state != REXParameter.ParameterState.Ok && state != REXParameter.ParameterState.Copied)
                return false;

            REXExtensionModule module = GetExtensionModule(Element, ExtensionName);
            if (module == null)
                return true;

            string value = GetValue(Element, REXParameter.ParameterType.Parameters);
            if (value != null && value != "")
            {
                string[] strings = value.Split('.');
                // TryParse sets VersionLoaded to 0 when that part is not a number; with no dot,
                // VersionLoaded keeps its previous value.
                if (strings != null && strings.Length > 1)
                    Int32.TryParse(strings[1], out VersionLoaded);
            }

            List<char> Buffer = null;
            GetBuffer(Element, ref Buffer);
            if (Buffer == null)
                return false;

            List<char> BufferSection = null; ;
            if (module.Start != -1)
                BufferSection = Buffer.GetRange(module.Start, module.Size);
            if (BufferSection == null)
                return false;

            bool Res = LoadFromBuffer(ref BufferSection, Operation, DataModeSet, Header);
            if (Res)
                Res &= OnLoadContext(Element, Operation, DataModeSet);

            return Res;
        }
    }
}
