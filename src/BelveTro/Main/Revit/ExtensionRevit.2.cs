using System;

using Autodesk.REX.Framework;
using Autodesk.Revit.DB;

using REX.Common;

namespace REX.BelveTro.Main.Revit
{
    /// <summary>
    /// Revit-context part of the extension. Every callback is a no-op that reports success, so the
    /// host's default flow runs unchanged.
    /// </summary>
    class ExtensionRevit : REX.Common.REXExtensionObject, REX.Common.IREXExtension
    {
        /// <summary>
        /// ExtensionRevit class constructor
        /// </summary>
        /// <param name="Ext">Reference to Extension class object</param>
        public ExtensionRevit(REX.Common.REXExtension Ext)
            : base(Ext)
        {
        }

        /// <summary>
        /// Throws InvalidCastException if ThisExtension is not an Extension.
        /// </summary>
        internal Extension ThisMainExtension
        {
            get
            {
                return (Extension)ThisExtension;
            }
        }

        #region IREXExtension

        /// <summary>
        /// Performs Initialize task
        /// </summary>
        /// <returns>boolean</returns>
        public bool OnInitialize()
        {
            return true;
        }

        /// <summary>
        /// Performs Create task
        /// </summary>
        public void OnCreate()
        {
        }

        /// <summary>
        /// Performs CreateDialogs task
        /// </summary>
        public void OnCreateDialogs()
        {
        }
        /// <summary>
        /// Performs CreateLayout task
        /// </summary>
        public void OnCreateLayout()
        {
        }

        /// <summary>
        /// Performs SetDialogs task
        /// </summary>
        public void OnSetDialogs()
        {
        }

        /// <summary>
        /// Performs SetData task
        /// </summary>
        public void OnSetData()
        {

        }

        /// <summary>
        /// Performs ShowResults task
        /// </summary>
        public void OnShowResults()
        {
        }

        /// <summary>
        /// Performs Show/Hide Layout Item task
        /// </summary>
        /// <param name="LItem">REXLayoutItem</param>
        /// <param name="Activate">know whether to show or hide item</param>
        public void OnActivateLayout(REX.Common.REXLayoutItem LItem, bool Activate)
        {
        }

        /// <summary>
        /// Operations when REXErrors is selected.
        /// </summary>
        /// <param name="e">REXErrorsEventArgs</param>
        public void OnErrorSelected(REXErrorsEventArgs e)
        {
        }

        /// <summary>
        /// Checks if Extension can run
        /// </summary>
        /// <returns>TRUE if Extension can run. FALSE if Extension cannot run</returns>
        public bool OnCanRun()
        {
            return true;
        }

        /// <summary>
        /// Performs RunExtension task
        /// </summary>
        public void OnRun()
        {
        }

        /// <summary>
        /// Performs CanClose task
        /// </summary>
        /// <returns>TRUE if extension can close, FALSE otherwise</returns>
        public bool OnCanClose()
        {
            return true;
        }

        /// <summary>
        /// Performs CanClose Type task
        /// </summary>
        /// <returns>TRUE if extension can close, FALSE otherwise</returns>
        public bool OnCanClose(REX.Common.REXCanCloseType Type)
        {
            return true;
        }

        /// <summary>
        /// Performs Close task
        /// </summary>
        public void OnClose()
        {
        }
        /// <summary>
        /// Performs PreferencesChanged task
        /// </summary>
        public void OnPreferencesChanged()
        {
        }

        /// <summary>
        /// Return Managed Extension LayoutItems text
        /// </summary>
        /// <param name="Name">Name of the LayoutItem</param>
        /// <returns>Text of given LayoutItem</returns>
        public string OnGetText(string Name)
        {
            return "";
        }

        #endregion

        #region Events

        #region IExtensionUserInterface Events

        /// <summary>
        /// Returns null, meaning the command is not handled here.
        /// </summary>
        public object OnCommand(ref REXCommand CommandStruct)
        {
            return null;
        }

        #endregion

        #region IExtensionEvents Events

        /// <summary>
        /// Returns null, meaning the event is not handled here.
        /// </summary>
        public object OnEvent(ref REXEvent EventStruct)
        {
            return null;
        }

        /// <summary>
        /// Performs UpdateDialogs task
        /// </summary>
        public void OnUpdateDialogs()
        {

        }

        #endregion

        #region IExtensionStorage Events

        /// <summary>
        /// Performs DataLoading task
        /// </summary>
        /// <returns>TRUE if successful, FALSE otherwise</returns>
        public bool OnDataLoad()
        {
            return true;
        }

        /// <summary>
        /// Performs DataLoaded task
        /// </summary>
        /// <param name="Result">boolean</param>
        public void OnDataLoaded(bool Result)
        {

        }

        /// <summary>
        /// Performs DataSaving task
        /// </summary>
        /// <returns>TRUE if successful, FALSE otherwise</returns>
        public bool OnDataSave()
        {
            return true;
        }

        /// <summary>
        /// Performs DataSaved task
        /// </summary>
        /// <param name="Result">boolean</param>
        public void OnDataSaved(bool Result)
        {
        }

        #endregion

        #region IExtensionTemplateStorage Events

        /// <summary>
        /// Performs OnClear task
        /// </summary>
        /// <returns>TRUE if OnClear is called successfully, FALSE otherwise</returns>
        public bool OnClear(out bool Implemented)
        {
            Implemented = false;
            return true;
        }

        /// <summary>
        /// Performs OnLoadTemplate task
        /// </summary>
        /// <returns>TRUE if OnLoadTemplate is called successfully, FALSE otherwise</returns>
        public bool OnLoadTemplate()
        {
            return true;
        }

        /// <summary>
        /// Performs OnSaveTemplate task
        /// </summary>
        /// <returns>TRUE if OnSaveTemplate is called successfully, FALSE otherwise</returns>
        public bool OnSaveTemplate()
        {
            return true;
        }
        #endregion
        #endregion
    }
}
