/*
 * Base class for an extension hosted by the REX framework: it builds the extension's objects,
 * drives the run, and decides when the extension may close. Create builds the system, UI, layout,
 * data and results objects, then calls OnCreate and OnCreateDialogs. Setup runs once to build the
 * window, commands and layout, and Run performs an update, clear, template save or calculation,
 * then shows any errors and the results. Command, Close and OnClose all consult OnCanClose, which
 * reads the shared CanCloseVal flag, while Closed makes sure OnClose runs only once. Subclasses
 * plug in through the virtual On* hooks and GetForm, GetControl, GetData and GetResults, and
 * Create must run before Setup because Setup uses the UI and layout objects that Create makes.
 */
using System;
using Autodesk.REX.Framework;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Diagnostics;
using ROHTMLLib;
using REX.Common;


namespace REX.Common
{
    /// <summary>
    /// Implements all four versions of the extension interface on one object, so the host can call
    /// it through whichever version it knows.
    /// </summary>
    public class REXExtension : IREXExtension4, IREXExtension3, IREXExtension2, IREXExtension
    {
        //
        // Interface methods
        //
        ROHTML.XHTMLDocumentClass DocumentClassRef;
        /// <summary>
        /// Creates the XHTML document on first call, registers it with ROHTMLAccess and sets its
        /// language from the context control; later calls return the same cached interface. Any
        /// exception clears the cache and returns null, so the next call tries again from scratch.
        /// </summary>
        public ROHTMLLib.IXHTMLDocument ROHTMLDocument()
        {
            try
            {
                if (DocumentClassRef == null)
                {
                    DocumentClassRef = new ROHTML.XHTMLDocumentClass();
                    HTML.ROHTMLAccess.NewDocument(DocumentClassRef.Object);
                    DocumentClassRef.Interface.Language = (short)ThisContext.Control.Language;
                    return DocumentClassRef.Interface;
                }
                else
                {
                    return DocumentClassRef.Interface;
                }
            }
            catch
            {
                DocumentClassRef = null;
                return null;
            }
        }

        /// <summary>
        /// Releases the cached document and clears the reference, so the next ROHTMLDocument call
        /// builds a new one.
        /// </summary>
        public void ROHTMLReleaseDocument()
        {
            if (DocumentClassRef != null)
            {
                DocumentClassRef.Release();
                DocumentClassRef = null;
            }
        }

        // DFM

        REXDFM DFMRef;
        /// <summary>
        /// Created on first access and passed this extension; the same instance is returned
        /// afterwards.
        /// </summary>
        public REXDFM DFM
        {
            get
            {
                if (DFMRef == null)
                {
                    DFMRef = new REXDFM(this);
                }
                return DFMRef;
            }
        }

        // Extension context ******************************************************************

        REXExtensionContext ExtensionContextRef = new REXExtensionContext();

        // Other objects **********************************************************************

        REXLayout LayoutRef;
        REXUI UIRef;
        REXSystem SystemRef;
        REXApplication ApplicationRef;
        REXData DataRef;
        REXResults ResultsRef;

        /// <summary>
        /// A one-shot close veto: Run and RunQuestion set it false when errors remain, and
        /// OnCanClose resets it to true after refusing one real close request.
        /// </summary>
        bool CanCloseVal;

        // The form's OK button runs the extension and closes it (see UserOkClick)
        public bool ExecuteWhenOkClicked { get; set; } = true;

        REXAccess AccessRef;
        REXExtensionSettings ExtensionSettingsRef;

        Autodesk.REX.Framework.REXEnvironment EnvRef;

        // Other variables ********************************************************************

        bool SetupDone, Closed;

        // Constructor ************************************************************************
        public REXExtension(REXApplication App)
        {
            // Only the application and the access object are set up here; UI, layout, system, data
            // and results objects are left for Create.
            ApplicationRef = App;
            AccessRef = new REXAccess(App);
            CanCloseVal = true;
            SetupDone = false;
        }

        // Context methods ********************************************************************
        public void SetContext()
        {
            // Hands the application's current context to the OnSetContext hook.
            OnSetContext(ThisContext);
        }

        public void Initialize()
        {
            MainAccess.Initialize();
        }

        // Base methods ***********************************************************************
        public virtual bool Create()
        {
            // Resetting Closed lets a re-created extension run OnClose again when it next closes.
            Closed = false;

            SystemRef = new REXSystem(this);

            UIRef = new REXUI();
            LayoutRef = new REXLayout(UIRef);

            // The default OnInitialize creates the access object; returning false stops Create
            // before any form, control or data object exists.
            if (!OnInitialize()) return false;

            // Setup window
            UIRef.MainForm = GetForm();
            UIRef.MainControl = GetControl();

            // Create classes and defaults
            DataRef = GetData();
            // Both hooks return null by default, so a subclass that reaches this point must
            // override GetData and GetResults, because SetDefaults is called on each of them next.
            ResultsRef = GetResults();

            DataRef.SetDefaults();
            ResultsRef.SetDefaults();

            // Error selections in the errors list are routed to OnErrorSelected through
            // ErrorHandler; clearing and tagging the list with the Create context happens before
            // OnCreate, so only errors recorded from here on decide whether creation succeeds.
            SystemRef.SystemBase.Errors.ErrorsEventHandler += new REXErrorsEventHandler(ErrorHandler);
            SystemRef.SystemBase.Errors.Clear();
            SystemRef.SystemBase.Errors.Context = REXErrorContext.Create;

            // OnCreateDialogs runs only if OnCreate recorded no error; a call to SetCreateFail
            // inside either hook makes Create return false.
            OnCreate();

            if (!System.SystemBase.Errors.Is)
            {
                OnCreateDialogs();
                if (!System.SystemBase.Errors.Is)
                {
                    return true;
                }
            }

            // On failure the errors dialog appears only if ShowErrorsDialog is on; SetCreateFail
            // with an empty message turns it off, so creation fails without showing anything.
            if (System.SystemBase.Errors.Is)
            {
                if (ExtensionContext.Control.ShowErrorsDialog)
                {
                    System.SystemBase.Errors.Show(true, GetWindowForParent());
                }

                return false;
            }

            return true;
        }

        public virtual void SetupDefaultCommands()
        {
            // In library mode the Close menu item and its print separator are hidden; in every
            // other mode the calculate button, its drop-down and their separator are hidden.
            if (ThisContext.Control.Mode == REXMode.Library)
            {
                UI.HideCommand("ToolStripMenuItemClose");
                UI.HideCommand("ToolStripSeparatorAPrint");
            }
            else
            {
                UI.HideCommand("ToolStripButtonCalc");
                UI.HideCommand("ToolStripButtonCalcDropDown");
                UI.HideCommand("ToolStripSeparatorAC");
            }

            // Check about button with REX_ProductSupportAbout
            Autodesk.REX.Framework.REXContext App = ThisContext; //sent as ref
            // GetProductData takes the context by ref, so a local copy is passed. The About
            // controls are hidden when the product has no REX_ProductSupportAbout entry or that
            // entry is empty.
            if (string.IsNullOrEmpty(REXController.GetProductData(ref App, "REX_ProductSupportAbout")))
            {
                UI.HideAboutControls();
            }
        }
        /// <summary>
        /// In library mode this adds the Status bit to the layout's constant options and routes
        /// both progress reporters to the form's status bar; enum-based command visibility is
        /// applied in every mode.
        /// </summary>
        public virtual void SetupCommands()
        {
            // Report
            if (ThisContext.Control.Mode == REXMode.Library)
            {
                // This sets the Status option in Layout.ConstOptions in library mode, in addition
                // to any options already set.
                Layout.ConstOptions |= (long)REXUI.SetupOptions.Status;

                // Status for external module
                System.SystemBase.Tools.Progress.ConnectExternal(UI.GetStatusProgress(), UI.GetStatusHeaderLabel(), UI.GetStatusLabel());
                System.SystemBase.Tools.ProgressTask.ConnectExternal(UI.GetStatusProgress(), UI.GetStatusHeaderLabel(), UI.GetStatusLabel());
               
            }

            SetupCommandsEnumBased();
          
        }
        /// <summary>
        /// Does nothing when CommandsOptionsByEnum is zero, so every command keeps its default
        /// visibility. Otherwise each CommandOptions value is shown if its bit is set in
        /// Layout.CommandsOptions and hidden if it is not. For example, if only the MenuFileOpen
        /// bit is set, every other enum command is hidden. Separators are recomputed afterwards.
        /// </summary>
        private void SetupCommandsEnumBased()
        {
            // Commands without visible => Visible by default
            if (Layout.CommandsOptionsByEnum == 0) return;

            // Hide SelectedCommands commands, Show Not SelectedCommands commands
            var EnumValues = Enum.GetValues(typeof(REXUI.CommandOptions));
            foreach (var item in EnumValues)
            {
                REXUI.CommandOptions Command = (REXUI.CommandOptions)item;

                if ((Layout.CommandsOptions & (int)Command) == 0)
                {
                    UI.HideCommand(Command);
                }
                else
                {
                    UI.ShowCommand(Command);
                }
            }
            SetSeparatorsVisibility();
        }
        /// <summary>
        /// Hides separators next to groups of commands that are hidden. A separator between two
        /// groups stays only if each group has at least one visible command, and a separator after
        /// a pair stays only if both of its commands are visible. This method only hides separators
        /// and never shows one again.
        /// </summary>
        private void SetSeparatorsVisibility()
        {
            // Standard toolbar
            bool Anyac;
            bool Anyprint;

            // Toolbar file menu: the separator between the open/save group and the print/close
            // group is hidden unless both groups have a visible item. For example, with Open
            // visible but Print and Close hidden, ToolStripSeparatorBPrint is hidden.
            Anyac = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFileOpen) ||
                    !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFileSave) ||
                    !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFileSaveAs);
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFilePrint) ||
                        !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFileClose);

            if (!(Anyac && Anyprint))
                UI.HideCommand("ToolStripSeparatorBPrint");
            // The check changes here from any-visible to all-visible: ToolStripSeparatorAPrint is
            // hidden as soon as either Print or Close is hidden.
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFilePrint) &&
                        !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuFileClose);
            if (!Anyprint)
                UI.HideCommand("ToolStripSeparatorAPrint");

            Anyac = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuHelpRun) &&
                    !UI.FindHiddenCommand(REXUI.CommandOptions.ToolMenuHelpAbout);
            if (!Anyac)
                UI.HideCommand("toolStripSeparator13");

            // Main Menu
            Anyac = !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFileOpen) ||
                    !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFileSave) ||
                    !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFileSaveAs);
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFilePrint) ||
                        !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFileClose);

            if (!(Anyac && Anyprint))
                UI.HideCommand("toolStripSeparator7");
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFilePrint) &&
                        !UI.FindHiddenCommand(REXUI.CommandOptions.MenuFileClose);
            if (!Anyprint)
                UI.HideCommand("toolStripSeparator8");

            Anyac = !UI.FindHiddenCommand(REXUI.CommandOptions.MenuHelpRun) &&
                    !UI.FindHiddenCommand(REXUI.CommandOptions.MenuHelpAbout);
            if (!Anyac)
                UI.HideCommand("toolStripSeparator9");

            // Standard toolbar
            Anyac = (!UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarOpen) ||
                    !UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarSave));
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarCalculate) ||
                        !UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarHelp);
            if (!(Anyac && Anyprint))
                UI.HideCommand("ToolStripSeparatorBC");
            Anyprint = !UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarCalculate) &&
                        !UI.FindHiddenCommand(REXUI.CommandOptions.ToolBarHelp);
            if (!Anyprint)
                UI.HideCommand("ToolStripSeparatorAC");
        }
        /// <summary>
        /// Runs only when the extension supports regional settings. It inserts one item into each
        /// of the toolbar, the menu bar and the menu, placing each relative to an existing Save or
        /// SaveAs item, and wires all three to the same click handler. The text and image come from
        /// the regional settings data.
        /// </summary>
        public virtual void AddCommands()
        { 
            if (ExtensionContext.Control.RegionalSettingsSupport)
            {
                
                string RSDesc = (string)System.RegionalSettings.RegionalSettingsBase.GetData("CommandDescription");
                string RSTip = (string)System.RegionalSettings.RegionalSettingsBase.GetData("CommandDescription");
                Image RSImg = (Image)System.RegionalSettings.RegionalSettingsBase.GetData("CommandImage");

                ToolStripItem Item = REXUISupport.AddToolStripItem(UI.GetToolBar(), "ToolStripButtonSave", "ToolStripButtonRS", RSDesc, RSImg, true, true, ToolStripItemDisplayStyle.Image, UI.HideCommands);
                Item.Click += new EventHandler(RegionalSettings_Click);

                Item = REXUISupport.AddToolStripItem(UI.GetMenuBar(), "ToolStripMenuItemSaveAs", "ToolStripMenuItemRS", RSDesc, RSImg, true, true, ToolStripItemDisplayStyle.ImageAndText, UI.HideCommands);
                Item.Click += new EventHandler(RegionalSettings_Click);

                Item = REXUISupport.AddToolStripItem(UI.GetMenu(), "MenuItemSaveAs", "MenuItemRS", RSDesc, RSImg, true, true, ToolStripItemDisplayStyle.ImageAndText, UI.HideCommands);
                Item.Click += new EventHandler(RegionalSettings_Click);
            }
        }
        /// <summary>
        /// The event handler is attached only while the modal dialog is open and removed
        /// afterwards, so repeated clicks never stack handlers.
        /// </summary>
        private void RegionalSettings_Click(object sender, EventArgs e)
        {
            System.RegionalSettings.Form.Event += RegionalSettingsForm_Event;
            System.RegionalSettings.Form.ShowDialog(GetWindowForParent());
            System.RegionalSettings.Form.Event -= RegionalSettingsForm_Event;
        }
        private void RegionalSettingsForm_Event(object sender, REXRegionalSettingsFormEventArgs e)
        {
            // Only an OK result saves the settings through the access object and then notifies the
            // subclass; any other result changes nothing.
            if (e.DialogResult == REXDialogResult.Ok)
            {
                MainAccess.Event(REXAccess.REXAccessEvent.SaveRegionalSettings);
                OnRegionalSettingsChanged();
            }
        }

        /// <summary>
        /// Runs at most once. Without a user interface it returns early and leaves SetupDone false,
        /// so a later call made with a UI still performs the setup. The order matters: default
        /// commands are hidden first, the subclass builds its layout, and then enum-based
        /// visibility can show or hide commands on top of those defaults.
        /// </summary>
        public virtual void Setup()
        {
            if (SetupDone) return;
            if (!ExtensionContext.Control.UserInterface) return;

            Cursor.Current = Cursors.WaitCursor;

            // In HiddenNoUpdate mode the form is not set up around the control, but the commands
            // and layout are still prepared.
            if (ThisContext.Control.ControlMode != REXControlMode.HiddenNoUpdate) UI.SetupForm(GetControl());

            SetupDefaultCommands();

            OnCreateLayout();

            SetupCommands();


            UI.PreSetupControl();

            Layout.Setup();

            // Journaling data is loaded before OnSetDialogs, and the template is loaded after
            // OnSetDialogs and only in the edit-template context.
            OnLoadJournalingData();

            OnSetDialogs();

            // Load template
            if (ExtensionContext.Control.StandardRunContext == REXExtensionContext.REXStandardRunContext.OperationEditTemplate)
                OnLoadTemplate();

            // Regional settings commands
            AddCommands();

            // Marked as done only after every step has completed; the wait cursor is restored
            // here.
            SetupDone = true;
            Cursor.Current = Cursors.Default;
        }
        public virtual REXResults GetResults()
        {
            return null;
        }
        public virtual REXData GetData()
        {
            return null;
        }
        /// <summary>
        /// Created on first use and cached; GetIcon reads it to find the product's master settings
        /// context.
        /// </summary>
        internal virtual REXExtensionSettings GetSettings()
        {
            if (ExtensionSettingsRef == null)
            {
                ExtensionSettingsRef = new REXExtensionSettings(this);
            }
            return ExtensionSettingsRef;
        }

        public virtual Autodesk.REX.Framework.REXEnvironment GetREXEnvironment()
        {
            if (EnvRef == null)
            {
                // Created once with the dedicated version name constant and reused afterwards.
                EnvRef = new Autodesk.REX.Framework.REXEnvironment(REXConst.ENG_DedicatedVersionName);
            }

            return EnvRef;
        }

        public virtual string GetCaption()
        {
            return System.GetCaption(null);
        }
        public virtual string GetCaption(string AdditionalText)
        {
            return System.GetCaption(AdditionalText);
        }

        /// <summary>
        /// Picks an icon in order: the subscription icon when the master settings context for the
        /// product type has the Subscription option; otherwise the engine icon named by
        /// OnGetExtensionName(Icon); failing that, the default engine icon for external modules or
        /// the subscription icon for all others. The result can still be null if the resources have
        /// none of these icons.
        /// </summary>
        public virtual Icon GetIcon()
        {
            // Icon
            bool bSubscriptionProduct = false;
            Icon ExtensionIcon = null;
            REXExtensionSettingsContext MasterContext = this.GetSettings().FindContext(this.Context.Product.Type.ToString());
            if (MasterContext !=null )
            {
                bSubscriptionProduct = MasterContext.CheckOption(REXExtensionSettingsContext.OptionList.Subscription);
            }
            if (bSubscriptionProduct)
            {
                ExtensionIcon = Context.Engine.System.Resources.EngineIcon("SubscriptionIcon") as Icon; // Subscription
            }

            if (ExtensionIcon == null)
            {
                ExtensionIcon = Context.Engine.System.Resources.EngineIcon(OnGetExtensionName(REXExtensionNameContext.Icon)) as Icon;
                if (ExtensionIcon == null)
                {
                    if (REXAccessibility.IsExternalModule(OnGetExtensionName(REXExtensionNameContext.Icon)))
                    {
                        ExtensionIcon = Context.Engine.System.Resources.EngineIcon() as Icon; // REX
                    }
                    else
                    {
                        ExtensionIcon = Context.Engine.System.Resources.EngineIcon("SubscriptionIcon") as Icon; // Subscription
                    }
                }
            }
            return ExtensionIcon;
        }

        public virtual REXExtensionForm GetForm()
        {
            return null;
        }
        public virtual REXExtensionControl GetControl()
        {
            return null;
        }

        public virtual object GetAPI()
        {
            return null;
        }

        // IREXExtensionEx Implementation ***************************************************** 
        public virtual object Event(ref REXEvent EventStruct)
        {
            // A preferences event first refreshes the access objects through OnPreferencesChanged;
            // every event, that one included, is then passed to OnEvent, whose value is returned.
            if (EventStruct.Event == REXEventType.REXEvent_Preferences)
            {
                OnPreferencesChanged();
            }

            return OnEvent(ref EventStruct);
        }

        // IREXExtension Implementation *******************************************************

        public virtual object Status()
        {
            // Reports a real status only in extension mode. In windowed modes the form decides:
            // Visible if shown, Processing if hidden with a DialogResult already set, Hidden
            // otherwise. Other control modes look only at the control's visibility, and a missing
            // form or control gives NotCreated.
            if (Context.Control.Mode == REXMode.Extension)
            {
                if (Context.Control.ControlMode == REXControlMode.ModalWin || Context.Control.ControlMode == REXControlMode.ModelessWin)
                {
                    if (GetForm() != null)
                    {
                        if (GetForm().Visible == true)
                            return REXStatusType.REXStatus_Visible;
                        else if (GetForm().DialogResult != DialogResult.None)
                            return REXStatusType.REXStatus_Processing;
                        else
                            return REXStatusType.REXStatus_Hidden;
                    }
                    else
                        return REXStatusType.REXStatus_NotCreated;
                }
                else
                {
                    if (GetControl() != null)
                    {
                        if (GetControl().Visible)
                            return REXStatusType.REXStatus_Visible;
                        else
                            return REXStatusType.REXStatus_Hidden;
                    }
                    else
                        return REXStatusType.REXStatus_NotCreated;
                }
            }
            else
                return REXStatusType.REXStatus_NotCreated;
        }
        /// <summary>
        /// Handles the standard commands and then passes the command to OnCommand. Close, Query,
        /// Custom3, ModelessDestroy and APIInterface return early. About, Help, Custom1, Custom2
        /// and the interactive query still fall through to OnCommand, and its value is what the
        /// caller receives.
        /// </summary>
        public virtual object Command(ref REXCommand CommandStruct)
        {
            // Execute command
            if (CommandStruct.Command == REXCommandType.REXCommand_About)
            {
                System.About();
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Help)
            {
                System.Help();
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Query)
            {
                return Status();
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Close)
            {
                // A vetoed close resets the form's DialogResult to None, so a modal form stays
                // open; OnClose runs at most once because of the Closed flag.
                if (OnCanClose(REXCanCloseType.Close))
                {
                    if (!Closed)
                    {
                        OnClose();
                        Closed = true;
                    }
                    // A null or false CommandObject closes the application and returns true. A
                    // true CommandObject closes and returns false outside modeless mode, but in
                    // modeless mode it leaves the application open and returns true.
                    if (CommandStruct.CommandObject == null || (bool)CommandStruct.CommandObject == false)
                        ThisApplication.Close();

                    if (CommandStruct.CommandObject != null && (bool)CommandStruct.CommandObject == true && Context.Control.ControlMode != REXControlMode.ModelessWin)
                    {
                        ThisApplication.Close();
                        return false;
                    }

                    return true;
                }
                else
                {
                    GetForm().DialogResult = DialogResult.None;
                    return false;
                }
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Custom1)
            {
                Run();
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Custom2)
            {
                Run();
                Close(DialogResult.OK, ExtensionContext.Control.ForceHideManager);
            }
            else if (CommandStruct.Command == REXCommandType.REXCommand_Custom3)
            {
                // An optional string argument replaces the run context and recomputes the standard
                // context before Run, so a single command can select an update, clear or template
                // run. The result of Run is returned.
                if (CommandStruct.CommandObject != null && CommandStruct.CommandObject.GetType() == typeof(string))
                {
                    ExtensionContext.Control.RunContext = (string)CommandStruct.CommandObject;
                    ThisApplication.SetStandardContext();
                }

                return Run();
            }

            if (CommandStruct.Command == REXCommandType.REXCommand_Custom6)
            {
                // Switches the mode to modeless before closing the form, so OnClose destroys the
                // access objects instead of detaching them.
                if (CommandStruct.CommandObject != null && CommandStruct.CommandObject.ToString() == "ModelessDestroy")
                {
                    ThisContext.Control.ControlMode = REXControlMode.ModelessWin;
                    GetForm().Close();
                    return true;
                }
            }
            if (CommandStruct.Command == REXCommandType.REXCommand_Custom7)
            {
                if ((CommandStruct.CommandObject).GetType().Equals(typeof(string)))
                {
                    // APIInterface returns the subclass's API object. The interactive query marks
                    // the run as interactive, which makes OnClose detach rather than destroy the
                    // access objects, and then closes the form.
                    if ((string)CommandStruct.CommandObject == "APIInterface")
                    {
                        return GetAPI();
                    }
                    else if ((string)CommandStruct.CommandObject == "REX_InteractiveCommandQuery")
                    {
                        // From REX
                        ExtensionContext.Control.InteractiveCommand = true;

                        // Close
                        GetForm().Close();
                    }
                }
            }

            return OnCommand(ref CommandStruct);
        }

        // Base methods ***********************************************************************

        public virtual bool Run()
        {
            // Setup context for work
            System.SystemBase.Errors.Clear();
            // Errors raised during setup and data transfer are tagged with the Load context; the
            // context switches to Run only once the calculation starts.
            SystemRef.SystemBase.Errors.Context = REXErrorContext.Load;

            if (ExtensionContext.Control.UserInterface)
            {
                // Setup does nothing after its first successful call, so Run can be called again
                // without rebuilding the window.
                Setup();
            }

            // Process standard commands
            if (ExtensionContext.Control.StandardRunContext == REXExtensionContext.REXStandardRunContext.OperationUpdate)
            {
                // The update operation runs only OnUpdate, skipping data transfer, journaling,
                // calculation, the errors dialog and results. Its two outputs map to three result
                // codes: not implemented gives NotDefined, true gives Updated and false gives
                // NotUpdated. Run returns true in every update case.
                bool Implemented;
                bool Result;

                Result = OnUpdate(out Implemented);

                if (Implemented == false)
                    ThisContext.Extension.Result = REXResultType.REXResult_NotDefined;
                else if (Result == true)
                    ThisContext.Extension.Result = REXResultType.REXResult_Updated;
                else
                    ThisContext.Extension.Result = REXResultType.REXResult_NotUpdated;

                return true;
            }


            // Dialog data is transferred and journaling data saved before OnCanRun is asked, so
            // both happen even when the run is then refused.
            OnSetData();
            OnSaveJournalingData();

            // Run calculation
            if (OnCanRun())
            {
                // Any error recorded while loading skips the whole operation, whether that is
                // clear, template save or calculation.
                if (!System.SystemBase.Errors.Is)
                {
                    // Setup context for work
                    SystemRef.SystemBase.Errors.Context = REXErrorContext.Run;

                    // Process standard commands
                    if (ExtensionContext.Control.StandardRunContext == REXExtensionContext.REXStandardRunContext.OperationClear)
                    {
                        bool Implemented;
                        bool Result;

                        // Clear reports its result through the same three codes as update.
                        Result = OnClear(out Implemented);

                        if (Implemented == false)
                            ThisContext.Extension.Result = REXResultType.REXResult_NotDefined;
                        else if (Result == true)
                            ThisContext.Extension.Result = REXResultType.REXResult_Updated;
                        else
                            ThisContext.Extension.Result = REXResultType.REXResult_NotUpdated;
                    }
                    else if (ExtensionContext.Control.StandardRunContext == REXExtensionContext.REXStandardRunContext.OperationEditTemplate)
                    {
                        // Save template
                        OnSaveTemplate();
                    }
                    else
                    {
                        OnRun();
                    }
                }
            }

            // The dialog is given the Check answer, which reads the close flag without consuming
            // it.
            if (System.SystemBase.Errors.Is && ExtensionContext.Control.ShowErrorsDialog)
            {
                System.SystemBase.Errors.Show(OnCanClose(REXCanCloseType.Check), GetWindowForParent());
            }

            // Results are shown even when errors occurred.
            OnShowResults();

            // Remaining errors veto the next real close request once (see OnCanClose) and make Run
            // return false.
            if (System.SystemBase.Errors.Is)
            {
                CanCloseVal = false;
                return false;
            }
            else return true;
        }
        
        /// <summary>
        /// Clears any earlier veto first. If no errors exist it returns true. If errors exist it
        /// asks the question: Yes clears the errors and allows closing, while No sets a one-time
        /// close veto and returns false.
        /// </summary>
        public virtual bool RunQuestion(string Caption, string Text)
        {
            CanCloseVal = true;
            if (System.SystemBase.Errors.Is)
            {
                if (MessageBox.Show(GetWindowForParent(), Text, Caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    System.SystemBase.Errors.Clear();
                    CanCloseVal = true;
                }
                else
                {
                    CanCloseVal = false;
                    return false;
                }
            }
            return true;
        }
        
        // OK button of the form: run, then close with OK (as REXCommand_Custom2)
        public virtual void UserOkClick()
        {
            // Closes even when Run reported errors; in that case the veto set by Run makes
            // OnCanClose refuse, and the form stays open.
            Run();
            Close(DialogResult.OK, ExtensionContext.Control.ForceHideManager);
        }

        public virtual void Close()
        {
            // Closes with an OK result and asks the manager to be hidden.
            Close(DialogResult.OK, true);
        }
        public virtual void Close(DialogResult Result, bool HideManager)
        {
            // ForceHideManager is stored before OnClose runs, because OnClose reads it to decide
            // whether to record the hide request.
            ExtensionContext.Control.ForceHideManager = HideManager;

            if (OnCanClose(REXCanCloseType.OK))
            {
                if (!Closed)
                {
                    OnClose();
                    Closed = true;
                }

                // The application is closed before the form's DialogResult is set; for a modal
                // form, setting the result is what ends the dialog.
                ThisApplication.Close();
                GetForm().DialogResult = Result;
            }
            else
            {
                GetForm().DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Replaces every recorded error with one high-level REXE1 error, so Create returns false
        /// when this is called from OnCreate or OnCreateDialogs. Errors recorded earlier, in
        /// OnInitialize, are cleared by Create before OnCreate runs. A null or empty message also
        /// turns off the errors dialog, making the failure silent.
        /// </summary>
        public virtual void SetCreateFail(string Error)
        {
            System.SystemBase.Errors.Clear();
            System.SystemBase.Errors.AddError("REXE1", Error, null, REXErrorLevel.High);

            if (Error == null || Error == "")
                ExtensionContext.Control.ShowErrorsDialog = false;
        }
        public virtual void SetCreateFail()
        {
            SetCreateFail("");
        }

        /// <summary>
        /// Sets the close flag directly; false vetoes the next real close request once.
        /// </summary>
        public virtual void SetCanClose(bool CanClose)
        {
            CanCloseVal = CanClose;
        }

        //
        // Parent methods
        //
        public virtual IWin32Window GetWindowForParent()
        {
            // In HiddenNoUpdate mode the owner is the context's parent when that parent is a
            // window, otherwise the WinForms control of the process's main window.
            // Control.FromHandle returns null when that handle belongs to no WinForms control.
            if (ThisContext.Control.ControlMode == REXControlMode.HiddenNoUpdate)
            {
                if (ThisContext.Control.Parent != null && ThisContext.Control.Parent is IWin32Window)
                {
                    return (IWin32Window)ThisContext.Control.Parent;
                }
                else
                {
                    return Control.FromHandle(Process.GetCurrentProcess().MainWindowHandle);
                }

            }
            else
            {
                // A zero handle gives no owner: under Mono a message box takes only a control as its owner
                if (GetForm() != null && GetForm().Visible == true)
                    return GetForm();
                else
                    return REXLibrary.GetMainWindowForParent(ThisContext) is IWin32Window Parent && Parent.Handle != IntPtr.Zero ? Parent : null;
            }
        }

        public virtual IWin32Window GetTopWindowForParent()
        {
            // Prefers the active form unless it is borderless or a tool window, so message boxes
            // are not owned by floating palettes; otherwise it falls back to GetWindowForParent.
            if (Form.ActiveForm != null && Form.ActiveForm.FormBorderStyle != FormBorderStyle.None &&
                                            Form.ActiveForm.FormBorderStyle != FormBorderStyle.FixedToolWindow &&
                                            Form.ActiveForm.FormBorderStyle != FormBorderStyle.SizableToolWindow)
                return Form.ActiveForm;
            else
                return GetWindowForParent();
        }

        public DialogResult ShowMessageBox(string text)
        {
            return ShowMessageBox(GetTopWindowForParent(), text);
        }
        public DialogResult ShowMessageBox(IWin32Window owner, string text)
        {
            return ShowMessageBox(owner, text, MessageBoxButtons.OK);
        }

        public DialogResult ShowMessageBox(string text, MessageBoxButtons buttons)
        {
            return ShowMessageBox(GetTopWindowForParent(), text, buttons);
        }
        public DialogResult ShowMessageBox(IWin32Window owner, string text, MessageBoxButtons buttons)
        {
            // With NoUI no box is shown: Yes/No questions answer No and every other button set
            // answers None, so callers must treat None as no user answer.
            if (ExtensionContext.Control.NoUI)
            {
                if (buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel)
                    return DialogResult.No;
                return DialogResult.None;
            }
            else
            {
                // The caption always comes from GetCaption with no extra text.
                return MessageBox.Show(owner, text, GetCaption(), buttons);
            }
        }

        // Virtual methods ********************************************************************

        public virtual void OnSetContext(Autodesk.REX.Framework.REXContext context)
        {
        }

        public virtual bool OnInitialize()
        {
            // Overrides should call this base method or create the access object themselves,
            // because Initialize, OnClose and the journaling hooks all use it.
            AccessRef.Create();
            return true;
        }

        public virtual void OnCreate()
        {
        }
        public virtual void OnCreateDialogs()
        {
        }
        public virtual void OnCreateLayout()
        {
        }


        public virtual bool OnCanRun()
        {
            return true;
        }
        public virtual void OnRun()
        {
        }

        public virtual void OnUpdateDialogs()
        {
        }
        public virtual void OnSetDialogs()
        {
        }


        public virtual void OnSetData()
        {
        }
        public virtual void OnShowResults()
        {
        }

        // Journaling

        public virtual void OnLoadJournalingData()
        {
            // Journaling is delegated to the access objects through events: loading happens in
            // Setup and saving in Run.
            MainAccess.Event(REXAccess.REXAccessEvent.LoadJournalingData);
        }
        public virtual void OnSaveJournalingData()
        {
            MainAccess.Event(REXAccess.REXAccessEvent.SaveJournalingData);
        }

        public virtual string OnGetExtensionName(REXExtensionNameContext nameContext)
        {
            // A name mismatch (compared ignoring case) is only logged as critical; the context's
            // extension name is still used. The UniqueId context returns the application's unique
            // id as text, and every other context returns the extension name.
            if (String.Compare(GetType().Assembly.GetName().Name, ThisContext.Extension.Name, true) != 0)
            {
                REXLogger.Set("");
                REXLogger.Log(REXLogger.Level.CRITICAL, "Assembly name differs from the ThisContext.Extension.Name. \n"+
                    "Assembly name: " + GetType().Assembly.GetName().Name + " / " +
                    "ThisContext.Extension.Name: " + ThisContext.Extension.Name);
            }

            if (nameContext == REXExtensionNameContext.UniqueId)
                return ThisApplication.GetUniqueId().ToString();
            return ThisContext.Extension.Name;
        }
        public virtual bool OnCanActivateLayout(REXLayoutItem LItem)
        {
            return true;
        }
        public virtual void OnActivateLayout(REXLayoutItem LItem, bool Activate)
        {
        }
        public virtual void OnErrorSelected(REXErrorsEventArgs e)
        {
        }
        public virtual bool OnCanClose()
        {
            return OnCanClose(REXCanCloseType.Check);
        }
        /// <summary>
        /// Hidden requests always succeed. While the flag is false every request is refused, but
        /// any request except Check resets the flag. For example, after a failed Run, the errors
        /// dialog's Check gets false and keeps the veto, the first Close gets false and clears it,
        /// and the next Close gets true.
        /// </summary>
        public virtual bool OnCanClose(REXCanCloseType Type)
        {
            if (Type == REXCanCloseType.Hidden)
                return true;

            if (CanCloseVal == false)
            {
                // next time return true
                if (Type != REXCanCloseType.Check)
                    CanCloseVal = true;

                return false;
            }
            else
                return CanCloseVal;
        }
        /// <summary>
        /// The access objects are destroyed only for a non-interactive modeless window; in all
        /// other cases they are detached.
        /// </summary>
        public virtual void OnClose()
        {
            // Objects
            if (Context.Control.ControlMode == REXControlMode.ModelessWin && !ExtensionContext.Control.InteractiveCommand)
                AccessRef.Destroy();
            else
                AccessRef.Detach();

            // Hide manager in analysis wizard
            if (ExtensionContext.Control.ForceHideManager)
            {
                // The hide request is recorded as an error entry with code ManagerCommand_Hide,
                // and the errors dialog is turned off so this entry is not shown to the user.
                System.SystemBase.Errors.AddError("ManagerCommand_Hide", "ManagerCommand_Hide");
                ExtensionContext.Control.ShowErrorsDialog = false;
            }
        }

        public virtual void OnPreferencesChanged()
        {
            // Refreshes the access objects after the host's preferences change.
            MainAccess.Update();
        }
        public virtual void OnRegionalSettingsChanged()
        {
        }

        // Extension entries

        public virtual object OnCommand(ref REXCommand CommandStruct)
        {
            return null;
        }
        public virtual object OnEvent(ref REXEvent EventStruct)
        {
            return null;
        }

        // Journaling entries

        public virtual string OnGetText(string Name)
        {
            return "";
        }
        public virtual void OnDataSaved(bool Result)
        {
        }
        public virtual bool OnDataSave()
        {
            return true;
        }
        public virtual void OnDataLoaded(bool Result)
        {
        }
        public virtual bool OnDataLoad()
        {
            return true;
        }

        // Standard extensions commands entries

        public virtual bool OnClear(out bool Implemented)
        {
            // The default reports not implemented, which Run turns into the NotDefined result.
            Implemented = false;
            return false;
        }
        public virtual bool OnUpdate(out bool Implemented)
        {
            Implemented = false;
            return false;
        }

        /// <summary>
        /// Loads from the path stored under REX_TemplatePath. A missing or empty path returns true
        /// with nothing loaded.
        /// </summary>
        public virtual bool OnLoadTemplate()
        {
            string TemplateFile = "";

            if (Context.Extension.References.ContainsKey("REX_TemplatePath"))
                TemplateFile = (string)Context.Extension.References["REX_TemplatePath"];

            if (TemplateFile != "")
                return SystemRef.LoadFromFile(TemplateFile);

            return true;
        }
        /// <summary>
        /// With a stored path, the data is saved there and that save's result is returned.
        /// Otherwise the data goes to a temporary file whose path is stored under REX_TemplatePath,
        /// so a later OnLoadTemplate finds it, and true is returned.
        /// </summary>
        public virtual bool OnSaveTemplate()
        {
            string TemplateFile = "";

            if (Context.Extension.References.ContainsKey("REX_TemplatePath"))
                TemplateFile = (string)Context.Extension.References["REX_TemplatePath"];

            if (TemplateFile != "")
                return SystemRef.SaveToFile(TemplateFile);

            TemplateFile = SystemRef.SaveToTempFile();

            if (Context.Extension.References.ContainsKey("REX_TemplatePath"))
                Context.Extension.References["REX_TemplatePath"] = TemplateFile;
            else
                Context.Extension.References.Add("REX_TemplatePath", TemplateFile);

            return true;
        }

        // Check
        public virtual Boolean? OnCheckValidity()
        {
            // External modules and every product other than the Win interface return true; for all
            // other cases it returns null.
            if (REXAccessibility.IsExternalModule(ThisContext.Extension.Name))
                return true;

            if (ThisProduct != REXInterfaceType.REXInterfaceWin)
                return true;

            return null;
        }


        // Accessors ***************************************************************************
        public REXApplication ThisApplication
        {
            get
            {
                return ApplicationRef;
            }
        }
        public REXContext ThisContext
        {
            get
            {
                // Returns null while no application is attached, and ThisProduct then reports
                // Unknown.
                if (ThisApplication != null)
                    return ThisApplication.Context2;
                return null;
            }
        }
        public REXInterfaceType ThisProduct
        {
            get
            {
                if (ThisContext != null)
                    return ThisContext.Product.Type;
                return REXInterfaceType.REXInterfaceUnknown;
            }
        }
        public REXExtensionContext.REXStandardRunContext ThisRunContext
        {
            get
            {
                return ExtensionContext.Control.StandardRunContext;
            }
        }

        public REXUI UI
        {
            get
            {
                return UIRef;
            }
        }
        public REXLayout Layout
        {
            get
            {
                return LayoutRef;
            }
        }


        public REXSystem System
        {
            get
            {
                // Created on first access if Create has not made it yet; Create always replaces it
                // with a new instance. Preferences, Units and Progress read SystemRef directly, so
                // they need either Create or this property to have run first.
                if (SystemRef == null)
                {
                    SystemRef = new REXSystem(this);
                }
                return SystemRef;
            }
        }
        public REXPreferences Preferences
        {
            get
            {
                return SystemRef.Preferences;
            }
        }
        public REXUnits Units
        {
            get
            {
                return SystemRef.Units;
            }
        }

        public REXExtensionContext ExtensionContext
        {
            get
            {
                return ExtensionContextRef;
            }
        }

        public REXContext Context
        {
            get
            {
                return ThisApplication.Context2;
            }
        }


        public IREXProgress Progress
        {
            get
            {
                return SystemRef.SystemBase.Tools.Progress;
            }
        }

        public REXAccess MainAccess
        {
            get
            {
                return AccessRef;
            }
        }

        // Errors
        private void ErrorHandler(object sender, REXErrorsEventArgs e)
        {
            // Forwards an error selected in the errors list to the overridable hook.
            OnErrorSelected(e);
        }

        // External Document Accessors

        public REXRevitAccess Revit
        {
            get
            {
                // Looks up the access object named Revit; the as cast yields null when that access
                // is missing or is of another type.
                return AccessRef.Access("Revit") as REXRevitAccess;
            }
        }

    }
}
