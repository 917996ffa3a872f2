/*
 * Connects the shared Revit parameter storage to one REX extension. Setup(REXExtension) stores the
 * extension, runs the base setup with the Revit application and the extension's name callback,
 * then loads regional settings. After that, the On... overrides pass data loading, saving and
 * checks to the extension's REXSystem and report binding progress through its progress tool. The
 * wrappers without an application argument take the Revit application from ThisExtension, so they
 * need it set first. The dynamic-update members keep no state and return fixed or default values.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;

using Autodesk.REX.Framework;

using REX.Common;
using REX.Common.Revit.Parameters;

namespace REX.Common.Revit.Parameters
{
    public class REXParameters : REXBaseParameters, REX.Common.Revit.Storage.IREXStorage<Autodesk.Revit.DB.Element>, REX.Common.Revit.Storage.IREXStorageGeneral<Autodesk.Revit.DB.Element>
    {
        #region Handler

        /// <summary>
        /// Set by Setup(REXExtension) or handed on by the storage that creates this object; every
        /// override and wrapper in this class needs it.
        /// </summary>
        protected internal REXExtension ThisExtension = null;

        #endregion

        #region Public methods

        /// <summary>
        /// ThisExtension is assigned before anything else, so overrides that the base setup calls
        /// can already reach the extension.
        /// </summary>
        public virtual bool Setup(REXExtension Ext)
        {
            ThisExtension = Ext;

            Autodesk.Revit.ApplicationServices.Application revitApp = Ext.Revit.Application();
            bool Result = true;
            // When the first base setup returns false, it is run once more with the same
            // arguments, and the outcome of that second run becomes the result.
            if (Setup(revitApp, new REX.Common.Parameters.DelegateGetExtensionName(Ext.OnGetExtensionName)) == false)
            {
                Result = Setup(revitApp, new REX.Common.Parameters.DelegateGetExtensionName(Ext.OnGetExtensionName));
            }
            if (Result == true)
            {
                // The preferences are cast with "as", so RegionalSettingsLoad receives null when
                // they do not implement IREXPreferences2. Regional settings load only after a
                // successful setup.
                RegionalSettingsLoad((Ext.Context.Engine.Preferences as IREXPreferences2));
            }
            return Result;
        }

        #region Overrides

        /// <summary>
        /// The overloads taking a DataMode go to the ...Ex methods of REXSystem, and those without
        /// it go to the plain methods. Each returns that method's result.
        /// </summary>
        public override bool OnLoadFromString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return ThisExtension.System.LoadFromStringEx(ref Strings, OperationType, DataModeSet);
        }
        public override bool OnSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return ThisExtension.System.SaveToStringEx(ref Strings, OperationType, DataModeSet);
        }
        /// <summary>
        /// Both context hooks leave the element untouched and report success.
        /// </summary>
        public override bool OnLoadContext(Autodesk.Revit.DB.Element element, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet) { return true; }
        public override bool OnSaveContext(Autodesk.Revit.DB.Element element, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet) { return true; }
        public override bool OnLoadFromString(ref string[] Strings, REXSystem.DataOperationType OperationType)
        {
            return ThisExtension.System.LoadFromString(ref Strings, OperationType);
        }
        public override bool OnSaveToString(ref string[] Strings, REXSystem.DataOperationType OperationType)
        {
            return ThisExtension.System.SaveToString(ref Strings, OperationType);
        }
        public override bool OnCheckExtensionModuleData(ref string[] Strings, REXSystem.DataOperationType OperationType)
        {
            return ThisExtension.System.CheckExtensionModuleData(ref Strings, OperationType);
        }
        public override bool OnCheckExtensionModuleData(ref string[] Strings, REXSystem.DataOperationType OperationType, REXExtensionData.DataMode DataModeSet)
        {
            return ThisExtension.System.CheckExtensionModuleDataEx(ref Strings, OperationType, DataModeSet);
        }

        /// <summary>
        /// Opens the progress window over the extension's parent window with Length steps, then
        /// sets the header and text from resources. OnStepBinding should then be called up to
        /// Length times, and OnEndBinding once to close it.
        /// </summary>
        public override void OnStartBinding(int Length)
        {
            ThisExtension.System.SystemBase.Tools.Progress.Show(ThisExtension.GetWindowForParent(), Length);
            ThisExtension.System.SystemBase.Tools.Progress.Header = ThisExtension.System.SystemBase.Resources.Text(REXTexts.REXInitialization);
            ThisExtension.System.SystemBase.Tools.Progress.Text = ThisExtension.System.SystemBase.Resources.Text(REXTexts.REXParametersBinding);
        }
        public override void OnStepBinding()
        {
            ThisExtension.System.SystemBase.Tools.Progress.Step();
        }
        /// <summary>
        /// Steps is reset to 0 before hiding, so the next Show starts from a cleared count.
        /// </summary>
        public override void OnEndBinding()
        {
            ThisExtension.System.SystemBase.Tools.Progress.Steps = 0;
            ThisExtension.System.SystemBase.Tools.Progress.Hide();
        }

        /// <summary>
        /// Each wrapper below calls the base method of the same purpose with
        /// ThisExtension.Revit.Application() added in front. It returns that method's result
        /// unchanged.
        /// </summary>
        public Dictionary<int, string> LoadGeneratedElements()
        {
            return LoadGeneratedElements(ThisExtension.Revit.Application());
        }
        public bool SaveGeneratedSelectedElements()
        {
            return SaveGeneratedSelectedElements(ThisExtension.Revit.Application());
        }
        public bool SaveGeneratedElements(List<int> Elements)
        {
            return SaveGeneratedElements(ThisExtension.Revit.Application(), Elements);
        }
        public bool SaveGeneratedElements(List<int> Elements, bool VerifyDeleted)
        {
            return SaveGeneratedElements(ThisExtension.Revit.Application(), Elements, VerifyDeleted);
        }
        public bool FreeGeneratedElements(List<int> Elements)
        {
            return FreeGeneratedElements(ThisExtension.Revit.Application(), Elements);
        }
        /// <summary>
        /// The base call is named explicitly here. The overload taking a bool passes All through to
        /// the two-argument base method.
        /// </summary>
        public bool ClearGeneratedElements()
        {
            return base.ClearGeneratedElements(ThisExtension.Revit.Application());
        }
        public bool ClearGeneratedElements(bool All)
        {
            return ClearGeneratedElements(ThisExtension.Revit.Application(), All);
        }
        public bool VerifyGeneratedElements()
        {
            return VerifyGeneratedElements(ThisExtension.Revit.Application());
        }

        /// <summary>
        /// For each non-null selected element, it runs load, save, load and remove against that
        /// element, then sets the element as its own host id and reads it back. It also reads
        /// extension ids from the selection and saves and reloads the project data. All return
        /// values are discarded.
        /// </summary>
        public void TestSaveLoad()
        {
            ElementSet esel = ThisExtension.Revit.UIApplication.ActiveUIDocument.Selection.Elements;
            foreach (Element el in esel)
            {
                if (el != null)
                {
                    LoadFromHost(el, REXSystem.DataOperationType.All);
                    SaveToHost(el, REXSystem.DataOperationType.All);
                    LoadFromHost(el, REXSystem.DataOperationType.All);
                    this.RemoveFromHost(el);

                    SetHostId(el, el);
                    GetHostId(el);
                    GetExtensionsIdFromSelection();

                    SaveToProject(REXSystem.DataOperationType.All);
                    LoadFromProject(REXSystem.DataOperationType.All);
                }
            }
        }

        #endregion

        #region Setup

        /// <summary>
        /// Returns true without using revitApp. This overload takes no name callback, unlike the
        /// one that Setup(REXExtension) calls.
        /// </summary>
        public bool Setup(Autodesk.Revit.ApplicationServices.Application revitApp)
        {
            return true;
        }
        #endregion

        #region Dynamic update

        /// <summary>
        /// Reports every element as enabled, whatever element is passed.
        /// </summary>
        public bool IsDynamicUpdateEnabled(Autodesk.Revit.DB.Element element)
        {
            return true;
        }
        public void EnableDynamicUpdate(Autodesk.Revit.DB.Element element, bool enable)
        {
        }
        /// <summary>
        /// Both forms ignore the name and the document and return defaultValue, so the result is
        /// true unless the caller passes false.
        /// </summary>
        public bool IsGlobalDynamicUpdateEnabled(Autodesk.Revit.DB.Document document = null, bool defaultValue = true)
        {
            return defaultValue;
        }
        public bool IsGlobalDynamicUpdateEnabled(string name, Autodesk.Revit.DB.Document document = null, bool defaultValue = true)
        {
            return defaultValue;
        }
        /// <summary>
        /// The Enable... methods accept their arguments and do nothing, so a later Is... call still
        /// returns its fixed or default value.
        /// </summary>
        public void EnableGlobalDynamicUpdate(bool enable, Autodesk.Revit.DB.Document document = null)
        {
        }
        public void EnableGlobalDynamicUpdate(string name, bool enable, Autodesk.Revit.DB.Document document = null)
        {
        }
        public bool IsModuleDynamicUpdateEnabled()
        {
            return true;
        }
        public void EnableModuleDynamicUpdate(bool enable)
        {
        }
        #endregion

        #endregion
    }
}
