/*
 * Declares the contracts that REX extension code implements, with no behaviour of its own. The
 * extension callback interfaces form a chain in which each numbered version inherits the previous
 * one and adds members. Access, units-control, connector and context interfaces sit alongside that
 * chain. IREXStorageGeneral<T> covers selection, element identification and dynamic-update
 * switches, and IREXStorage<T> adds loading and saving data on hosts and the project, with one
 * Setup overload taking the name delegate. Enums supply close kinds, name contexts, GUID
 * categories and field shapes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;

using Autodesk.REX.Framework;

namespace REX.Common
{
    /// <summary>
    /// Any class implementing this must give a body to every callback, and the two OnCanClose
    /// overloads count as separate members, so both need one.
    /// </summary>
    public interface IREXExtension
    {
        bool OnInitialize();
        void OnCreate();
        void OnCreateDialogs();
        void OnCreateLayout();
        void OnSetDialogs();
        void OnSetData();
        void OnShowResults();
        void OnActivateLayout(REXLayoutItem LItem, bool Activate);
        void OnErrorSelected(REXErrorsEventArgs e);
        bool OnCanRun();
        void OnRun();
        bool OnCanClose();
        /// <summary>
        /// Overload that takes the close kind, matching the REXCanCloseType values Close, OK,
        /// Check and Hidden.
        /// </summary>
        bool OnCanClose(REXCanCloseType Type);
        void OnClose();
        void OnPreferencesChanged();
        string OnGetText(string Name);
        void OnUpdateDialogs();
        bool OnDataLoad();
        void OnDataLoaded(bool Result);
        bool OnDataSave();
        void OnDataSaved(bool Result);
        /// <summary>
        /// Because Implemented is an out parameter, every implementation must assign it before
        /// returning, so callers always get a value alongside the result.
        /// </summary>
        bool OnClear(out bool Implemented);
        bool OnLoadTemplate();
        bool OnSaveTemplate();
        /// <summary>
        /// CommandStruct and EventStruct are passed by ref, so an implementation may replace the
        /// caller's value and the caller must pass an assignable variable.
        /// </summary>
        object OnCommand(ref REXCommand CommandStruct);
        object OnEvent(ref REXEvent EventStruct);
    }

    public interface IREXExtension2 : IREXExtension
    {
        void OnRegionalSettingsChanged();
        bool OnCanActivateLayout(REXLayoutItem LItem);
        string OnGetExtensionName(REXExtensionNameContext nameContext);
    }

    /// <summary>
    /// Naming IREXExtension2 and IREXExtension again adds nothing beyond the inheritance already
    /// implied, and an implementer still supplies each inherited member once.
    /// </summary>
    public interface IREXExtension3 : IREXExtension2, IREXExtension
    {
        void OnSetContext(REXContext context);
    }

    public interface IREXExtension4 : IREXExtension3, IREXExtension2, IREXExtension
    {
        /// <summary>
        /// The nullable result allows three outcomes, true, false and null, so callers must handle
        /// null apart from false.
        /// </summary>
        bool? OnCheckValidity();
    }

    public interface IREXExtensionAccess
    {
        void Initialize();
        bool Create();
        void Update();
        bool Destroy();
    }

    public interface IREXExtensionAccess2 : IREXExtensionAccess
    {
        bool Event(REXAccess.REXAccessEvent Ev);
    }

    public interface IREXExtensionAccess3 : IREXExtensionAccess2, IREXExtensionAccess
    {
        void Detach();
    }

    public interface IREXExtensionAccessUnitsControl
    {
        bool Setup();
        /// <summary>
        /// A class implementing both this and IREXExtensionAccess can satisfy both Update members
        /// with one public method unless it implements them explicitly.
        /// </summary>
        void Update();
    }

    public interface IREXThisExtension
    {
        REXExtension ThisExtension { get; set; }
        REXApplication ThisApplication { get; }
        REXContext ThisContext { get; }
    }

    public interface IREXConnector
    {
        bool Connect();
        bool Connected { get; }
        bool Installed { get; }
        bool IsCOMObject { get; }
        /// <summary>
        /// Version is passed by ref, so it must be initialized before the call and may come back
        /// changed; the other overload omits the candidate list.
        /// </summary>
        bool VerifyVersion(ref string Version, List<string> Versions);
        bool VerifyVersion(ref string Version);
    }

    // RS2014  REX_CS - Extensions_IdsREXEGuidType_Class (Classe de constantes: guids do sistema)
    public enum REXGuidType
    {
        /// <summary>
        /// Starting at 1, the later members take 2, 3 and 4, so none of them equals zero, the
        /// default of an unassigned field of this type.
        /// </summary>
        Extensions = 1,
        ExtensionHeader,
        ExtensionData,
        ExtensionHost,
    }

    // RS2014  REX_CS - ExtensionCanCloseType_Class (Classe de constantes: tipos de verificação para poder fechar a extensão)
    public enum REXCanCloseType
    {
        /// <summary>
        /// Close is 0, OK 1, Check 2 and Hidden 3; inserting a member in the middle would shift the
        /// numeric values of those after it.
        /// </summary>
        Close,
        OK, // ícone ok
        Check, // ícone interrogação
        Hidden // fechamento sem janela
    }

    public enum REXExtensionNameContext
    {
        Name = 0, // Name
        DataSerialization, // Folder in UserData
        Icon, // Icon
        Level, // Level
        About, // Help/About
        Help, // Help
        FileName, // FileNameExpansion
        Description, // Description
        UniqueId // UniqueId
    }
}

namespace REX.Common.Parameters
{
    /// <summary>
    /// Any method taking a REXExtensionNameContext and returning a string fits here, which is how
    /// the IREXStorage Setup overloads receive a name source.
    /// </summary>
    public delegate string DelegateGetExtensionName(REXExtensionNameContext nameContext);
}

namespace REX.Common.Revit.Storage
{
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;
    using REX.Common.Parameters;

    public interface IREXStorageGeneral<T>
    {
        /// <summary>
        /// Application resolves to the Revit application type here, because this namespace's using
        /// of Autodesk.Revit.ApplicationServices is consulted before the file-level
        /// System.Windows.Forms import.
        /// </summary>
        bool Setup(Application revitApp);

        IList<T> GetElements();

        // GetExtensionIdFromElement
        string GetExtensionIdFromElement(T element, ref T hostElementRet);
        /// <summary>
        /// hostElementRet is a ref parameter, so the caller must assign it first; the shorter
        /// overload omits recognizeHost.
        /// </summary>
        string GetExtensionIdFromElement(T element, ref T hostElementRet, bool recognizeHost);

        // GetExtensionsIdFromElement
        List<string> GetExtensionsIdFromElement(T element, ref List<T> hostElementsRet);
        List<string> GetExtensionsIdFromElement(T element, ref List<T> hostElementsRet, bool recognizeHost);

        // GetExtensionIdFromSelection
        string GetExtensionIdFromSelection();
        string GetExtensionIdFromSelection(ref T hostElementRet);

        // GetExtensionsIdFromSelection
        string[] GetExtensionsIdFromSelection();
        string[] GetExtensionsIdFromSelection(ref T hostElementRet);

        List<string> GetExtensionsListIdFromSelection(ref T hostElementRet);
        List<string> GetExtensionsListIdFromSelection(ref List<T> hostElementsRet);
        List<string> GetExtensionsListIdFromSelection(ref List<T> hostElementsRet, bool explicite);

        /// <summary>
        /// The optional defaults, a null document and true, are compiled into each call site, so
        /// changing them here does not affect callers that were already built until they are
        /// recompiled.
        /// </summary>
        bool IsGlobalDynamicUpdateEnabled(Document document = null, bool defaultValue = true);
        bool IsGlobalDynamicUpdateEnabled(string name, Document document = null, bool defaultValue = true);
        void EnableGlobalDynamicUpdate(bool enable, Document document = null);
        void EnableGlobalDynamicUpdate(string name, bool enable, Document document = null);

        // GetHostElement
        T GetHostElement(T element);

        // IsExtensionsData
        bool IsExtensionsData(T element);

        // Multiselection
        bool Multiselection();
        bool Multiselection(bool hostsOnly);

        // On*Selection (Funções para verificar o elemento/lista de elementos selecionados)
        // NoSelection
        bool NoSelection();

        // Funções mantidas na interface para que sejam chamadas no módulo principal
        // SaveRegionalSettings / LoadRegionalSettings
        bool SaveRegionalSettings(IREXPreferences2 preferences);
        bool LoadRegionalSettings(IREXPreferences2 preferences);

        string GetValue(T element, REXParameter.ParameterType type);
        bool SetValue(T element, REXParameter.ParameterType type, ref string value);
        REXParameter.ParameterState State(T element);
    }

    public interface IREXStorage<T> : IREXStorageGeneral<T>
    {
        /// <summary>
        /// These overloads sit beside the inherited Setup that takes only the Revit application,
        /// and the last one adds a Remove flag.
        /// </summary>
        bool Setup(REXExtension extension);
        bool Setup(Application RevitApp, DelegateGetExtensionName GetExtensionName);
        bool Setup(Application RevitApp, DelegateGetExtensionName GetExtensionName, bool Remove);

        // ClearHost
        bool ClearHost(T element);

        // GetHost (Acesso ao host)
        Element GetHost(T element);

        // GetHostId (Verifica o id)
        int GetHostId(T element);

        // SetHostId (Grava o id)
        bool SetHostId(T hostElement, T element);

        // Dynamic update (element, module, global)
        bool IsDynamicUpdateEnabled(T element);
        void EnableDynamicUpdate(T element, bool enable);
        bool IsModuleDynamicUpdateEnabled();
        void EnableModuleDynamicUpdate(bool enable);

        bool LoadFromHost(T element);
        bool LoadFromHost(T element, REXSystem.DataOperationType operationType);
        bool LoadFromHost(T element, REXSystem.DataOperationType operationType, bool header);
        object LoadFromHost(T element, string name);
        bool LoadFromHost(T element, string name, Stream data);

        bool RemoveFromHost(T element);
        bool RemoveFromHost(T element, string name);

        bool SaveToHost(T element);
        bool SaveToHost(T element, REXSystem.DataOperationType operationType);
        bool SaveToHost(T element, string name, Stream data);
        bool SaveToHost(T element, string name, object obj);
        /// <summary>
        /// Unlike the other SaveToHost overloads, this one takes a Revit Element whatever T is,
        /// plus a saveData flag.
        /// </summary>
        bool SaveToHost(Element element, REXSystem.DataOperationType operationType, bool saveData);

        bool LoadFromProject(REXSystem.DataOperationType operationType);
        bool RemoveFromProject(REXSystem.DataOperationType operationType);
        bool SaveToProject(REXSystem.DataOperationType operationType);
    }

    /// <summary>
    /// Simple is 0, List 1 and Dictionary 2.
    /// </summary>
    public enum REXFieldType
    {
        Simple,
        List,
        Dictionary,
    };
}

namespace REX.Common
{
    // Classe de constantes: enumeradores das constantes utilizadas na extensão
    internal static class REXEnums
    {
        // Plataforma (32 ou 64 bits) do processo
        public enum ProcessArchitecture
        {
            x86,
            x64,
            Other
        }

        // Estado inicial (habilitado ou não) das ferramentas de entrada, controle e saída
        public class InitState
        {
            /// <summary>
            /// All three public fields start as false in a new instance, and the setters below only
            /// assign them, so writing the fields directly has the same effect.
            /// </summary>
            public bool In, Control, Out;

            public void SetIn(bool Value) { In = Value; }
            public void SetControl(bool Value) { Control = Value; }
            public void SetOut(bool Value) { Out = Value; }
        }
    }
}
