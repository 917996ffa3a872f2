using System;
using Autodesk.REX.Framework;
using System.Collections.Generic;
using System.Windows.Forms;
using REX.Common;
using Microsoft.Win32;
using System.IO;
using REX.BelveTro.Resources.Strings;

namespace REX.BelveTro
{
	/// <summary>
	/// Platform-neutral extension; each lifecycle override calls the base class and then forwards
	/// to ExtensionRef, which is set only when the host product is Revit.
	/// </summary>
	internal class Extension : REXExtension
	{
        //! \brief   Data object
        private Data DataRef;

        //! \brief   Results object
        private Results ResultsRef;

        //! \brief   Reference to form form
        private REX.BelveTro.Resources.Dialogs.MainForm FormRef;

        //! \brief   Reference to form controls
        private REX.BelveTro.Resources.Dialogs.MainControl ControlRef;

        //! \brief   Reference to extension settings object
        private ExtensionSettings ExtensionSettingsRef;

        //! \brief   Reference to extension public API object
        private ExtensionAPI ExtensionAPIRef;

        //! \brief   Reference to platform specific object
        private REX.Common.IREXExtension ExtensionRef;

        //! \brief   Main constructor
        public Extension(REXApplication App)
            : base(App)
        {
            DataRef = new Data(this);
            ResultsRef = new Results(this);
        }

        //! \brief   Extension initialization
        public override bool OnInitialize()
        {
            // ExtensionRef stays null for any other host, so every forwarding call below is
            // guarded by a null check.
            if (ThisApplication.Context2.Product.Type == REXInterfaceType.Revit)
                ExtensionRef = new REX.BelveTro.Main.Revit.ExtensionRevit(this);

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                if (!ExtensionRef.OnInitialize())
                    return false;

            // The base initialization is skipped when the platform object refuses to initialize.
            return base.OnInitialize();
        }

        //! \brief   Extension create
        //! \remarks This method is called once after the extension has been loaded.
        public override void OnCreate()
        {
            base.OnCreate();

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnCreate();
        }

        //! \brief   Create dialogs of extension
        //! \remarks This method is called when user open extension for first time.
        public override void OnCreateDialogs()
        {
            base.OnCreateDialogs();
        }

        //! \brief   Create layout of extension
        //! \remarks This method is called when extension open and after reset of layout.
        public override void OnCreateLayout()
        {
            base.OnCreateLayout();

            System.SetCaption();
            UI.SetLogo(REX.BelveTro.Properties.Resources.REX_logo);

            // Layout option bits are combined with OR, so both masks stay set: 14336 | 642 =
            // 14978.
            Layout.ConstOptions = 14336L;
            Layout.ConstOptions |= 642L;
            Layout.AddLayout(new REXLayoutItem(REXLayoutItem.LayoutType.Layout, "Layout", "", "Layout",
                                               0L, null, null, REX.BelveTro.Properties.Resources.REX_logo));

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnCreateLayout();
        }

        //! \brief    Set dialogs of extension
        //! \remarks  This method is called before layout is activated. All your dialogs should be set in this method.
        public override void OnSetDialogs()
        {
            base.OnSetDialogs();

            Layout.SelectLayout("Layout");

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnSetDialogs();
        }

        //! \brief    Set data to dialogs of extension
        public override void OnSetData()
        {
            base.OnSetData();

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnSetData();
        }

        //! \brief   Load data from active Revit document to internal data container
        public override bool OnDataLoad()
        {
            return true;
        }

        //! \brief A read operation was completed
        public override void OnDataLoaded(bool Result)
        {
        }

        //! \brief   Save data from internal data containers into active Revit document
        public override bool OnDataSave()
        {
            return true;
        }

        //! \brief A write operation was completed
        public override void OnDataSaved(bool Result)
        {
        }

        //! \brief Clear the data in the extension
        public override bool OnClear(out bool Implemented)
        {
            Implemented = false;

            return true;
        }

        //! \brief    Load REX template(s) 
        //! \behavior Only REX specific
        public override bool OnLoadTemplate()
        {
            return true;
        }

        //! \brief    Save REX template(s) 
        //! \behavior Only REX specific
        public override bool OnSaveTemplate()
        {
            return true;
        }

        //! \brief    Determine whether the extension has valid data for execute calculation
        //! \remarks   This method is called by the system whenever run button is pushed.
        public override bool OnCanRun()
        {
            // Running is allowed unless the platform object vetoes it; &= keeps a single false.
            bool bCanRun = true;

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                bCanRun &= ExtensionRef.OnCanRun();

            return bCanRun;
        }

        //! \brief   Run method
        //! \remarks  This method is called by the system when the computation of module is invoked.
        public override void OnRun()
        {
            base.OnRun();

            // Any answer other than No continues, including the dialog being closed by other
            // means.
            DialogResult result = MessageBox.Show(GetWindowForParent(), "The module will clean all objects from REX data. Would you like to continue?", Texts.REX_ModuleDescription, MessageBoxButtons.YesNo);

            if (result != DialogResult.No)
            {
                // REVIT Parameters
                Revit.Parameters.Setup(Revit.Application(), OnGetExtensionName, true);

                Autodesk.REX.Framework.IREXProgress oREXProgress;
				oREXProgress = System.SystemBase.Tools.Progress;
				oREXProgress.Show(GetWindowForParent());
                oREXProgress.Header = "Clean Project from REX Data ...";
                oREXProgress.Text = "";
                oREXProgress.Steps = 6;

                oREXProgress.Step("RM Link");
                // Each group name is paired with its own definition file in the Revit bin folder;
                // a missing file skips that group silently.
                RemoveParameters("RM Link", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\RMParams.txt");

                oREXProgress.Step("Extensions.2010");
                RemoveParameters("Extensions.2010", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\REXParams.2010.txt");

                oREXProgress.Step("Extensions.2011");
                RemoveParameters("Extensions.2011", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\REXParams.2011.txt");

                oREXProgress.Step("Extensions.2012");
                RemoveParameters("Extensions.2012", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\REXParams.2012.txt");

                oREXProgress.Step("Extensions.2013");
                RemoveParameters("Extensions.2013", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\REXParams.2013.txt");

                oREXProgress.Step("Extensions.2014");
                RemoveParameters("Extensions.2014", REXEnvironment.Current.GetPath(REXEnvironment.PathType.Bin, "Revit") + "\\REXParams.2014.txt");

				oREXProgress.Hide();
            }

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnRun();
        }

        /// <summary>
        /// Removes from the active document's parameter bindings every definition in the named
        /// group of the given shared parameter file. It does nothing if the file or the group is
        /// missing.
        /// </summary>
        private void RemoveParameters(string groupName, string definitionFile)
        {
            if (File.Exists(definitionFile))
            {
                Autodesk.Revit.DB.DefinitionGroup dGroup = null;

                // Switches the application's shared parameter file to this path and restores the
                // previous setting afterwards.
                string strOldFile = Revit.Application().SharedParametersFilename;
                Revit.Application().SharedParametersFilename = definitionFile;
                Autodesk.Revit.DB.DefinitionFile defFile = Revit.Application().OpenSharedParameterFile();

                // Only the first group with an exact, case-sensitive name match is used.
                foreach (Autodesk.Revit.DB.DefinitionGroup definitionGroup in defFile.Groups)
                {
                    if (definitionGroup.Name == groupName)
                    {
                        dGroup = definitionGroup;
                        break;
                    }
                }

                if (dGroup != null)
                {
                    Autodesk.Revit.DB.CategorySet catSet = Revit.Application().Create.NewCategorySet();

                    // The category set and the instance binding are built but are not passed to
                    // Remove; only bindingMap.Remove uses the definitions.
                    foreach (Autodesk.Revit.DB.Category category in Revit.ActiveDocument.Settings.Categories)
                        catSet.Insert(category);

                    Autodesk.Revit.DB.BindingMap bindingMap = Revit.ActiveDocument.ParameterBindings;

                    if (bindingMap != null)
                    {
                        Autodesk.Revit.DB.InstanceBinding binding = Revit.Application().Create.NewInstanceBinding(catSet);

                        if (binding != null)
                        {
                            // The loop casts every definition to ExternalDefinition, so a
                            // definition of another type would throw here.
                            foreach (Autodesk.Revit.DB.ExternalDefinition definition in dGroup.Definitions)
                                bindingMap.Remove(definition);
                        }
                    }
                }

                Revit.Application().SharedParametersFilename = strOldFile;
            }
        }

        //! \brief    Show results in native extension application
        //! \remarks  This method is called after REX_OnRun method and optionally you can override this.
        public override void OnShowResults()
        {
            base.OnShowResults();

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnShowResults();
        }

        //! \brief    Determine whether this module can be closed.
        //! \remarks   This method is called by the system when uses attempt to close the extension upon completion of the initial setup dialog or upon closit the output window.  Development of this method is optional.
        public override bool OnCanClose(REXCanCloseType Type)
        {
            bool bCanClose = true;

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                bCanClose &= ExtensionRef.OnCanClose(Type);

            // The platform object's vote is taken before the base class; both must allow closing.
            bCanClose &= base.OnCanClose(Type);

            return bCanClose;
        }

        //! \brief    Provide a chance to execute  any clean-up operations.
        //! \remarks   This method is called by the system when the module is closed and immediately prior to releasing the module from the memory.  Development of this method is optional.
        public override void OnClose()
        {
            base.OnClose();

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnClose();
        }

        //! \brief    Called to activate a layout
        //! \remarks  Remember that "LItem" is a pointer and is equal to the layout item that is being activated or deactivated.
        public override void OnActivateLayout(REXLayoutItem LItem, bool Activate)
        {
            base.OnActivateLayout(LItem, Activate);

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnActivateLayout(LItem, Activate);
        }

        //! \brief    Called to handle the event when an output item is selected in the Errors tab.
        public override void OnErrorSelected(REXErrorsEventArgs e)
        {
            base.OnErrorSelected(e);

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnErrorSelected(e);
        }

        //! \brief    Called to handle the event when the FeaturesPreferencesDialog changes.
        public override void OnPreferencesChanged()
        {
            // Preference changes are bracketed by DFM Before/After calls so that both the base and
            // the platform handlers run inside the bracket.
            DFM.BeforeParamsChange();

            base.OnPreferencesChanged();

            // call platform specific method (IMPORTANT!!!)
            if (ExtensionRef != null)
                ExtensionRef.OnPreferencesChanged();

            DFM.AfterParamsChange();
        }
		
        //! \brief    Called when the resource text of the module is requested by the Rex engine. 
        //! \remarks   The method is called when a resource text is referenced in the xml file. Development of this method is optional.
        public override string OnGetText(string Name)
        {
            // Default add-in texts
            if (Name == "REX_ModuleDescription")
                return Texts.REX_ModuleDescription;

            // Lookup order: the two fixed keys, then platform texts, then the resource manager,
            // which returns null for unknown names.
            if (Name == "REX_VersionInfo")
                return Texts.REX_VersionInfo;

            // Platform-specific texts
            if (ExtensionRef != null)
            {
                string sValue = ExtensionRef.OnGetText(Name);

                // An empty string from the platform falls through to the default resources.
                if (!string.IsNullOrEmpty(sValue))
                    return sValue;
            }

            // Default texts
            return Texts.ResourceManager.GetString(Name);
        }

        //! \brief    Called when the Design Extension Template pane executes a user command.
        public override object OnCommand(ref Autodesk.REX.Framework.REXCommand CommandStruct)
        {
            // At first, try to execute platform specific command
            object oRes = null;

            // A null platform result means "not handled" and passes the command to the base class,
            // so a handler cannot return null as a real result.
            if (ExtensionRef != null)
                oRes = ExtensionRef.OnCommand(ref CommandStruct);

            // If platform specific command doesn't exist, execute default commands
            if (oRes == null)
                return base.OnCommand(ref CommandStruct);

            return oRes;
        }

        //! \brief    The method is called when the extension dialog raise an event. 
        //! \remarks  The method is called when the extension dialog raise a COM event (e.g. OnOpenUrl).
        public override object OnEvent(ref REXEvent EventStruct)
        {
            // At first, try to execute platform specific event
            object oRes = null;

            // Same fallback as OnCommand: a null platform result passes the event to the base
            // class.
            if (ExtensionRef != null)
                oRes = ExtensionRef.OnEvent(ref EventStruct);

            // If platform specific event doesn't exist, execute default events
            if (oRes == null)
                return base.OnEvent(ref EventStruct);

            return oRes;
        }

        //! \brief    Called when the Revit project file executes a user command.
        public override object Command(ref Autodesk.REX.Framework.REXCommand CommandStruct)
        {
            return base.Command(ref CommandStruct);
        }

        //! \brief    Called when the Revit project file raise an event.
        public override object Event(ref REXEvent EventStruct)
        {
            return base.Event(ref EventStruct);
        }

        //! \brief   Create the extension object
        public override bool Create()
        {
            return base.Create();
		}

		#region  Extension Setup
        public override void Setup()
        {
            base.Setup();
        }
        #endregion

        #region  Design Section

        // command to create main dialog
        public REX.BelveTro.Resources.Dialogs.MainControl MainControl()
        {
            // Created lazily and cached, so every call returns the same control instance.
            if (object.ReferenceEquals(ControlRef, null))
                ControlRef = new REX.BelveTro.Resources.Dialogs.MainControl(this);

            return ControlRef;
        }

        public override REX.Common.REXExtensionForm GetForm()
        {
            // Single form per extension, created on first request.
            if (object.ReferenceEquals(FormRef, null))
            {
                FormRef = new REX.BelveTro.Resources.Dialogs.MainForm(this);
            }

            return FormRef;
        }

        public override REX.Common.REXExtensionControl GetControl()
        {
            return MainControl();
        }

        #endregion

        #region  Object Section

        //! \brief   Data object
        public Data Data { get { return DataRef; } }

        //! \brief   Results object
        public Results Results { get { return ResultsRef; } }

        //! \brief   Public API object
        public override object GetAPI()
        {
            // The API and settings objects are created lazily on first access and reused
            // afterwards.
            if (ExtensionAPIRef == null)
                ExtensionAPIRef = new ExtensionAPI(this);

            return ExtensionAPIRef;
        }

        //! \brief Returns results container
        public override REXResults GetResults() { return ResultsRef; }

        //! \brief   Returs data container
        public override REXData GetData() { return DataRef; }

        //! \brief Return the current extension setting
        internal override REXExtensionSettings GetSettings()
        {
            if (ExtensionSettingsRef == null)
                ExtensionSettingsRef = new ExtensionSettings(this);

            return ExtensionSettingsRef;
        }

        #endregion
    }
}
