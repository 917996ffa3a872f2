/*
 * Connects an extension's string serialization hooks to the Data slots of host elements, and
 * records which host an element belongs to. SaveToHost asks OnSaveToString for strings, writes
 * them into the Data slots and stamps Id and Extension. LoadFromHost checks State and Extension,
 * gathers the Data slots and hands them to OnLoadFromString or OnCheckExtensionModuleData.
 * SetHostId, GetHostId and GetHost use the Id slot as a link from an element to its host.
 */
using System;
using REX.Common;
using REX.Controls;
using System.Collections.Generic;

namespace REX.Common.Parameters
{
    public class REXParametersControl<TApplication, TElement> : REXParameters<TApplication, TElement>
    {
        /// <summary>
        /// Hooks that derived classes override; the defaults return true without touching the
        /// strings.
        /// </summary>
        public virtual bool OnLoadFromString(ref String[] Strings, REXSystem.DataOperationType OperationType)
        {
            return true;
        }

        public virtual bool OnSaveToString(ref String[] Strings, REXSystem.DataOperationType OperationType)
        {
            return true;
        }

        public virtual bool OnCheckExtensionModuleData(ref String[] Strings, REXSystem.DataOperationType OperationType)
        {
            return true;
        }

        public virtual bool SaveToHost(TElement Element)
        {
            return SaveToHost(Element, REXSystem.DataOperationType.Data);
        }

        public virtual bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return SaveToHost(Element, OperationType, true);
        }

        /// <summary>
        /// Accepts one to four strings from OnSaveToString. All five Data slots are written, unused
        /// ones as empty, and each is read back; the first mismatch stops the loop with failure.
        /// For two strings a and b, Data and Data1 hold them and Data2 to Data4 become empty. With
        /// SaveData false nothing is written to Data, and only the Id and Extension stamps run. On
        /// success Id receives the element's own id, which State later reads as Ok.
        /// </summary>
        public virtual bool SaveToHost(TElement Element, REXSystem.DataOperationType OperationType, bool SaveData)
        {
            if (Element == null)
                return false;

            Boolean Res = true;

            if (SaveData)
            {
                String[] Strings = new string[1];

                Res = OnSaveToString(ref Strings, OperationType);

                if (Res && Strings.Length > 0 && Strings.Length < 5)
                {

                    String Val = "";

                    for (int i = 0; i < 5; i++)
                    {
                        Val = "";

                        if (i < Strings.Length)
                            Val = Strings[i];

                        SetValueData(Element, ref Val, i);

                        if (GetValueData(Element, i) != Val)
                        {
                            Res = false;
                            break;
                        }
                    }
                }
                else
                    Res = false;
            }

            if (Res)
            {
                String Val = GetElementId(Element).ToString();
                SetValue(Element, REXParameter.ParameterType.Id, ref Val);

                Val = ExtensionName;
                SetValue(Element, REXParameter.ParameterType.Extension, ref Val);
            }

            if (!Res)
            {
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.ERROR, "Error on setting REX parameters!");
            }

            return Res;
        }

        public virtual bool LoadFromHost(TElement Element)
        {
            return LoadFromHost(Element, false);
        }

        public virtual bool LoadFromHost(TElement Element, bool Header)
        {
            return LoadFromHost(Element, REXSystem.DataOperationType.Data, Header);
        }

        public virtual bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return LoadFromHost(Element, OperationType, false);
        }

        /// <summary>
        /// Loads only when State is Ok or Copied and the element's own Extension value equals
        /// ExtensionName, so ownership found only through the Extensions list returns false. Data
        /// slots are read in order until the first empty one, so a, empty, c yields just a. When
        /// there are no strings it returns true without calling a hook; Header chooses the check
        /// hook over the load hook.
        /// </summary>
        public virtual bool LoadFromHost(TElement Element, REXSystem.DataOperationType OperationType, bool Header)
        {
            if (Element == null)
                return false;

            REXParameter.ParameterState elState = State(Element);

            if (elState == REXParameter.ParameterState.Ok || elState == REXParameter.ParameterState.Copied)
            {
                String elExt = GetValue(Element, REXParameter.ParameterType.Extension);

                if (elExt == ExtensionName)
                {
                    List<String> lst = new List<string>();

                    int i;
                    String tmp;

                    for (i = 0; i < 5; i++)
                    {
                        tmp = GetValueData(Element, i);

                        if (tmp == null || tmp == "")
                            break;

                        lst.Add(tmp);
                    }

                    String[] Strings = lst.ToArray();

                    if (Strings.Length > 0)
                    {
                        if (Header)
                            return OnCheckExtensionModuleData(ref Strings, REXSystem.DataOperationType.Data);
                        else
                            return OnLoadFromString(ref Strings, REXSystem.DataOperationType.Data);
                    }

                    return true;
                }
            }

            return false;
        }

        public virtual bool CheckExtensionModuleData(TElement Element)
        {
            return CheckExtensionModuleData(Element, REXSystem.DataOperationType.Data);
        }

        /// <summary>
        /// Runs LoadFromHost in header mode, so OnCheckExtensionModuleData receives the stored
        /// strings instead of OnLoadFromString.
        /// </summary>
        public virtual bool CheckExtensionModuleData(TElement Element, REXSystem.DataOperationType OperationType)
        {
            return LoadFromHost(Element, REXSystem.DataOperationType.Data, true);
        }

        /// <summary>
        /// Blanks every slot twice, first in the compatibility layout and then in the current one,
        /// and leaves the current layout active afterwards.
        /// </summary>
        public virtual bool ClearHost(TElement Element)
        {
            if (Element == null)
                return false;

            for (byte i = 0; i < 2; i++ )
            {
                UseParameters(i == 0);

                String Value = "";

                for (int j = 0; j < 5; j++)
                    SetValueData(Element, ref Value, j);

                for (int j = 0; j < 10; j++)
                    SetValueBuffer(Element, ref Value, j);

                SetValue(Element, REXParameter.ParameterType.Id, ref Value);
                SetValue(Element, REXParameter.ParameterType.Extension, ref Value);
                SetValue(Element, REXParameter.ParameterType.Group, ref Value);
                SetValue(Element, REXParameter.ParameterType.New, ref Value);
                SetValue(Element, REXParameter.ParameterType.Position, ref Value);
                SetValue(Element, REXParameter.ParameterType.Extensions, ref Value);
                SetValue(Element, REXParameter.ParameterType.Parameters, ref Value);
                SetValue(Element, REXParameter.ParameterType.Tag, ref Value);
                SetValue(Element, REXParameter.ParameterType.ViewId, ref Value);
            }

            return true;
        }

        /// <summary>
        /// Stamps Element with the active extension name and the host's id. When the host is a
        /// different element, that id differs from Element's own, so State then reports Element as
        /// Copied. Only the result of the Id write is returned.
        /// </summary>
        public virtual bool SetHostId(TElement HostElement, TElement Element)
        {
            if (HostElement == null || Element == null)
                return false;

            String Value = ExtensionName;
            SetValue(Element, REXParameter.ParameterType.Extension, ref Value);

            Value = GetElementId(HostElement).ToString();
            return SetValue(Element, REXParameter.ParameterType.Id, ref Value);
        }

        /// <summary>
        /// Returns -1 for a null element or for an Id slot that does not parse as an integer, such
        /// as an empty one.
        /// </summary>
        public virtual int GetHostId(TElement Element)
        {
            if (Element == null)
                return -1;

            String IdText = GetValue(Element, REXParameter.ParameterType.Id);

            int Id = -1;
            if (int.TryParse(IdText, out Id))
                return Id;

            return -1;
        }

        /// <summary>
        /// Resolves the stored host id through GetElement, and returns the default element when
        /// GetHostId gives -1.
        /// </summary>
        public virtual TElement GetHost(TElement Element)
        {
            if (Element == null)
                return default(TElement);

            int Id = GetHostId(Element);

            if (Id != -1)
                return GetElement(Id);

            return default(TElement);
        }
    }
}
