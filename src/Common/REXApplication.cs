/*
 * Hosts a pluggable extension for a caller that drives it through Create, Show, Modal, Close,
 * Command and Event, and passes every request on to the object that GetExtension returns. Create
 * stores the caller's context, loads language resources, reads settings and run-context
 * references, checks validity, and then lets the extension build itself. Show then displays the
 * extension's form as a modal or modeless window, or runs the extension without a UI. Two context
 * objects, an old REXContext and a newer REXApplicationContext, are kept in private fields, and
 * each is built lazily from the other when first requested. Create must succeed before the other
 * calls have a context to work with, because ThisContext stays null until Create or Context2 fills
 * it.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.Common;
using Autodesk.REX.Framework;

namespace REX.Common
{
	/// <summary>
	/// Subclasses supply version and text lookups and override GetExtension. Every other member
	/// does nothing, or returns null or false, when no extension is returned.
	/// </summary>
	public abstract class REXApplication : IREXApplication4, IREXThisExtension
	{
		// REXContext - Old version - now not recommended
		private REXContext ContextRef;

		// REXApplicationContext - New version - recommended
		private REXApplicationContext AppContextRef;

		public abstract string GetVersion(REXVersionType Version);
		public abstract string GetText(string Name);

		/// <summary>
		/// Both context references start null, so ThisContext is null until Create runs. Each
		/// instance constructed adds one more AssemblyResolve handler. A failure here is only
		/// logged, so the object is still created.
		/// </summary>
		public REXApplication()
		{
			try
			{
				AppContextRef = null;
				ContextRef = null;

				// Initialize.
				REXSharedAssemblies.Initialize();
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "REXApplication construct critical error. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
			}
		}

		/// <summary>
		/// Logs an unhandled UI-thread exception and hides any progress windows. Show and Close
		/// detach this handler.
		/// </summary>
		private void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			REXLogger.Set("Engine");
			REXLogger.Log(REXLogger.Level.CRITICAL, "Unhandled exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e.Exception, true);
			TryHideProgress();
		}

		// Standard run contexts.
		internal void SetStandardContext()
		{
			// RunContext is read from the references by SetExtensionContextData just before this
			// call. The match is exact and case-sensitive, so "CBSPro" maps to CBS. Any other
			// non-empty text maps to Other, and a null or empty string leaves StandardRunContext
			// unchanged.
			String StdContext = ThisExtension.ExtensionContext.Control.RunContext;

			if (StdContext == "RCad")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.RCad;
			else if (StdContext == "Robot")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.Robot;
			else if (StdContext == "ESOP")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.ESOP;
			else if (StdContext == "CBSPro")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.CBS;
			else if (StdContext == "Revit")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.Revit;
			else if (StdContext == "OperationClear")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.OperationClear;
			else if (StdContext == "OperationUpdate")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.OperationUpdate;
			else if (StdContext == "OperationEditTemplate")
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.OperationEditTemplate;
			else if (!String.IsNullOrEmpty(StdContext))
				ThisExtension.ExtensionContext.Control.StandardRunContext = REXExtensionContext.REXStandardRunContext.Other;

			// The call counts as an API call when the run context text equals the product type's
			// name.
			if (ThisExtension.ExtensionContext.Control.RunContext == ThisExtension.Context.Product.Type.ToString())
				ThisExtension.ExtensionContext.Control.APIContext = true;
			else
				ThisExtension.ExtensionContext.Control.APIContext = false;

			// User interface
			if (!ThisExtension.ExtensionContext.Control.Flags.UserInterface)
			{
				// The UI is derived only when no explicit UI flag is set. It is shown when the run
				// context is still None, or when it is neither OperationClear nor OperationUpdate
				// and this is not an API call. For example, "OperationUpdate" gives no UI, and
				// "OperationClear" gives none either.
				if (ThisExtension.ExtensionContext.Control.StandardRunContext == REXExtensionContext.REXStandardRunContext.None ||
					(ThisExtension.ExtensionContext.Control.StandardRunContext != REXExtensionContext.REXStandardRunContext.OperationClear &&
					!ThisExtension.ExtensionContext.Control.APIContext &&
					ThisExtension.ExtensionContext.Control.StandardRunContext != REXExtensionContext.REXStandardRunContext.OperationUpdate))
					ThisExtension.ExtensionContext.Control.UserInterface = true;
				else
					ThisExtension.ExtensionContext.Control.UserInterface = false;

				ThisExtension.ExtensionContext.Control.Flags.UserInterface = false;
			}
		}

		// Extension context data read from the references.
		internal void SetExtensionContextData()
		{
			// Module name
			String StrValue = ThisExtension.OnGetText("REX_ModuleDescription");
			// An empty text resource falls back to the extension's description name. The value is
			// then written into References whether or not the key already exists.
			if (String.IsNullOrEmpty(StrValue))
				StrValue = ThisExtension.OnGetExtensionName(REXExtensionNameContext.Description);
			// All three reference reads below use hard casts, so a stored value of the wrong type
			// throws inside Create's try block and makes Create return false. Missing keys default
			// to an empty string or false.
			if (ThisContext.Extension.References.ContainsKey("REX_ModuleDescription"))
				ThisContext.Extension.References["REX_ModuleDescription"] = StrValue;
			else
				ThisContext.Extension.References.Add("REX_ModuleDescription", StrValue);

			// Context reference
			if (ThisContext.Extension.References.ContainsKey("REX_RunContext"))
				ThisExtension.ExtensionContext.Control.RunContext = (string)ThisContext.Extension.References["REX_RunContext"];
			else
				ThisExtension.ExtensionContext.Control.RunContext = "";

			// Verify selection
			if (ThisContext.Extension.References.ContainsKey("REX_VerifySelection"))
				ThisExtension.ExtensionContext.Control.VerifySelection = (Boolean)ThisContext.Extension.References["REX_VerifySelection"];
			else
				ThisExtension.ExtensionContext.Control.VerifySelection = false;

			// No UI
			if (ThisContext.Extension.References.ContainsKey("REX_NoUI"))
				ThisExtension.ExtensionContext.Control.NoUI = (Boolean)ThisContext.Extension.References["REX_NoUI"];
			else
				ThisExtension.ExtensionContext.Control.NoUI = false;

			// Standard Run context
			SetStandardContext();
		}

		/// <summary>
		/// Show runs only when Create returned true. Any exception from either call is logged and
		/// turned into false.
		/// </summary>
		public virtual Boolean Modal(ref REXContext AppContext)
		{
			// AppContext contains information send by REX HTML.
			try
			{
				// Create can return true early without doing anything when a context already
				// exists and its mode is not CreateAndShow. Show then decides on its own, and it
				// returns false for CreateAndReturnControl.
				if (!Create(ref AppContext))
					return false;
				return Show();
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Modal method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				return false;
			}
		}

		public void RestoreCultureInfo()
		{
			// Loads the resources again for the culture name stored in the context.
			AResourcesControlCultureManager.Get(ThisContext.Control.CultureInfoName);
		}

		/// <summary>
		/// Dispatches on the exact sequence name, and any other string does nothing. In
		/// "ResourcesGet", a REX_Language entry in the product data overrides the culture name
		/// before the thread culture is set and the resources are reloaded.
		/// </summary>
		private void NewEngineSequence(string Sequence)
		{
			if (Sequence == "ResourcesGet")
			{
				// Language selection
				if (ThisContext.Product.Data.ContainsKey("REX_Language"))
					ThisContext.Control.CultureInfoName = ThisContext.Product.Data["REX_Language"];

				// Language set and resources load
				AResourcesControlCultureManager.CurrentThreadCultureSet(ThisContext.Control.CultureInfoName);
				AResourcesControlCultureManager.ReGet(ThisContext.Control.CultureInfoName);
			}
			else if (Sequence == "ResourcesStatus")
			{
				// Status starts true and decides whether missing resources get logged. A missing
				// registry value is created as 1 and keeps Status true. A stored int sets Status
				// to whether it equals 1, and a non-int value leaves it true.
				Boolean Status = true;
				object RegData = ThisExtension.GetREXEnvironment().GetRegistryData("ShowLanguageResourcesException");
				if (RegData == null)
				{
					// Register available, but value for key was not found.
					ThisExtension.GetREXEnvironment().SetRegistryData("ShowLanguageResourcesException", 1);
				}
				else
				{
					// Registry available, key exist.
					if (RegData is int)
						Status = (int)RegData == 1;
					// With ShowLanguageResourcesException at 0, MonitorAllExceptions decides
					// instead. For example, values 0 and 1 still give true, so the error is
					// logged.
					if (!Status)
					{
						// Monitoring of language resources is not  requested. Check monitor all exceptions registry data.
						RegData = ThisExtension.GetREXEnvironment().GetRegistryData("MonitorAllExceptions");
						if (RegData != null && RegData is int)
							Status = (int)RegData == 1;
					}
				}
				// en-US is never reported as a missing language.
				if (Status && ThisContext.Control.CultureInfoName != "en-US")
					REXLogger.Log(REXLogger.Level.ERROR, string.Format("Language resources ({0}) is not loaded. \nAssembly name: " + GetType().Assembly.GetName().Name, ThisContext.Control.CultureInfoName));
			}
		}

		/// <summary>
		/// Returning false makes Create stop before it stores the new context, so ThisContext keeps
		/// its earlier value.
		/// </summary>
		public virtual Boolean OnCreate()
		{
			// Virtual method. This method is called on Create method start.
			return true;
		}

		/// <summary>
		/// A non-null answer from the extension wins outright. With no validity date, the version
		/// is valid. Otherwise it expires on the date itself because of &gt;=, so a validity date
		/// of today already fails. The user then gets a message box and false.
		/// </summary>
		public virtual Boolean CheckValidity()
		{
			// OnCheckValidity() ensures backward compatibility with older DLLs.
			Boolean? ValidityCheck = ThisExtension.OnCheckValidity();
			if (ValidityCheck != null)
				return (Boolean)ValidityCheck;

			if (!REXVersionControl.ENG_Validity.HasValue)
				return true;

			if (DateTime.Now.Date >= REXVersionControl.ENG_Validity.Value.Date)
			{
				String ExpiredMessage = ThisExtension.System.SystemMessage(REXSystem.SystemMesageType.Validity);
				if (String.IsNullOrEmpty(ExpiredMessage))
					ExpiredMessage = "The Beta version of Extensions {1} has expired on {0}";
				// Placeholder {0} receives the short expiry date and {1} the dedicated version
				// name, in that order.
				ExpiredMessage = String.Format(ExpiredMessage, REXVersionControl.ENG_Validity.Value.Date.ToShortDateString(), REXVersionControl.ENG_DedicatedVersionName);
				MessageBox.Show(ThisExtension.GetWindowForParent(), ExpiredMessage, ThisExtension.GetCaption(), MessageBoxButtons.OK, MessageBoxIcon.Information);
				return false;
			}
			return true;
		}

		public virtual Boolean Create(ref REXContext AppContext) // AConext contains information sent by REX HTML (Extension params og handle for example)
		{
			// Every step below shares one catch, which logs the exception, restores the cursor,
			// hides progress and returns false.
			try
			{
				// cursor
				Cursor.Current = Cursors.WaitCursor;

				// Control mode
				if (ThisContext != null)
					if (ThisContext.Control.ControlMode != REXControlMode.CreateAndShow)
						return true;

				// Set cultures
				if (!OnCreate())
					return false;

				// Extension main assembly
				AResourcesControlCultureManager.MainAssembly = null;

				// Context
				ContextRef = AppContext;

				// We are starting here!!!
				if (ThisContext.Extension.Name == null || ThisContext.Extension.Name == "")
				{
					// A missing extension name is replaced with the assembly name so that later
					// lookups and logs have a value.
					REXLogger.Log(REXLogger.Level.LOG, "Name of Extension is not set. \nAssembly name: " + GetType().Assembly.GetName().Name);
					ThisContext.Extension.Name = this.GetType().Assembly.GetName().Name;
				}

				// Is REX Engine enabled?
				if (ThisContext.Engine.System == null)
				{
					// Stops before ThisExtension.Initialize and before any resources are loaded.
					REXLogger.Log(REXLogger.Level.CRITICAL, "REX Engine is not loaded. \nAssembly name: " + GetType().Assembly.GetName().Name);
					Cursor.Current = Cursors.Default;
					return false;
				}

				// Attach methods
				ThisExtension.Initialize();

				// New engines verification - compatibility
				List<string> Messages = new List<string>();
				// This first pass only collects messages. Its result picks the resource-loading
				// path, and the same call is repeated with true below when the engine is not new.
				bool NewEngine = REXAccessibility.VerifyEngineVersion(this, AppContext, ref Messages, false);

				// Load UI language resources - From 2012 service package 8 and higher and at 2013 service package 2 and higher.
				if (NewEngine)
				{
					NewEngineSequence("ResourcesGet");
				}
				else
				{
					// Older engines select resources by the numeric language id instead of the
					// culture name.
					AResourcesControlCultureManager.Get((long)ThisContext.Control.Language);
				}

				// Temporary code part is valid for REX HTML version older than 2012 service pack 7 and older than 2013.
				// This code part sets languages support flag.
				ThisExtension.GetSettings().LoadSettings();
				// Settings must be loaded before they are read. Each setting overrides the context
				// only when it is marked valid, and the UI setting also yields to an explicitly
				// set UI flag.
				if (ThisExtension.GetSettings().Languages.Valid)
					ThisExtension.ExtensionContext.Control.LanguagesSupport = ThisExtension.GetSettings().Languages.Supported;

				// Single or multi UI.
				if (ThisExtension.GetSettings().UserInterface.Valid && !ThisExtension.ExtensionContext.Control.Flags.UserInterface)
					ThisExtension.ExtensionContext.Control.UserInterface = ThisExtension.GetSettings().UserInterface.Supported;

				// Context control mode selection
				REXExtensionSettingsContext SettingsContext = ThisExtension.GetSettings().FindContext(ThisContext.Product.Type.ToString());
				// Settings for the current product type can change ControlMode here. Later code,
				// including Show, Close, Control and Visible, branches on the changed value.
				if (SettingsContext != null && SettingsContext.ReadStatus.ControlMode)
					ThisContext.Control.ControlMode = SettingsContext.ControlMode;

				// Language status monitor.
				if (ThisExtension.ExtensionContext.Control.LanguagesSupport && !AResourcesControlCultureManager.Get().Loaded())
				{
					// Language resources are not loaded. Testing if we want/have to know.
					if (NewEngine)
						NewEngineSequence("ResourcesStatus");
				}

				// Engine version control.
				// Flags section is written to develop reports/messages and so on.
				if (!NewEngine)
				{
					// The language resources are already loaded when an older engine is rejected,
					// so the repeated check only produces its report before false is returned.
					REXAccessibility.VerifyEngineVersion(this, AppContext, ref Messages, true);
					return false;
				}

				// ThisExtension - To call methods from Extension as methods from Application.
				if (ThisExtension is object == false)
				{
					REXLogger.Log(REXLogger.Level.CRITICAL, "Method ThisExtension has not implemented. \nAssembly name: " + GetType().Assembly.GetName().Name);
					return false;
				}


				// =========================================================================================================
				// Extension context data.
				SetExtensionContextData();
				// =========================================================================================================

				// Version validation.
				if (!CheckValidity())
				{
					return false;
				}

				// Module (Extension) create
				if (!ThisExtension.Create())
				{
					// Errors.Is tells a failure the extension has already reported apart from one
					// that still needs a log entry. Both paths reset the cursor and return false.
					if (ThisContext.Engine.System.Errors.Is)
					{
						// Module create method exits program with MessageBox.Show() on error.
						Cursor.Current = Cursors.Default;
						return false;
					}
					else
					{
						// Other error.
						REXLogger.Log(REXLogger.Level.CRITICAL, "Method ThisExtension.Create() failed. \nAssembly name: " + GetType().Assembly.GetName().Name);
						Cursor.Current = Cursors.Default;
						return false;
					}
				}

				// Main context verification.
				if (!REXAccessibility.VerifyMainContext(this, AppContext, true))
					return false;

				// REX Small office invalid level.
				if (ThisExtension.ExtensionContext.Control.LevelType == REXExtensionContext.REXLevelType.RSA && ThisExtension.System.Level == REXLevel.RSASmallLevel)
				{
					// Fails only when the extension is of the RSA level type and the system runs
					// at the small RSA level.
					REXLogger.Log(REXLogger.Level.ERROR, "Method ThisExtension.Create() RSA level low. \nAssembly name: " + GetType().Assembly.GetName().Name);
					return false;
				}

				// User interface
				if (ThisExtension.ExtensionContext.Control.UserInterface)
				{
					// A missing form is only logged and Create continues. The icon is assigned
					// only when both the icon and the form exist.
					if (ThisExtension.GetForm() is object == false)
						REXLogger.Log(REXLogger.Level.CRITICAL, "Method GetForm() is not implemented. \nAssembly name: " + GetType().Assembly.GetName().Name);

                    Icon FormIcon = ThisExtension.GetIcon();
                    if (FormIcon != null && ThisExtension.GetForm() != null)
                        ThisExtension.GetForm().Icon = FormIcon;

                    // If mode is set to CreateAndReturnControl (Embedded UI Mode).
                    if (ThisContext.Control.ControlMode == REXControlMode.CreateAndReturnControl)
					{
						// In embedded mode Show refuses to run, so Setup is called here instead,
						// and the caller takes the control through Control().
						if (ThisExtension.GetControl() is object == false)
							REXLogger.Log(REXLogger.Level.CRITICAL, "Method GetControl() is not implemented. \nAssembly name: " + GetType().Assembly.GetName().Name);
						ThisExtension.Setup();
					}
				}

				// Cursor
				Cursor.Current = Cursors.Default;

				return true;
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Create method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				Cursor.Current = Cursors.Default;
				TryHideProgress();
				return false;
			}
		}

		/// <summary>
		/// Wraps the newer context in a freshly built REXContext on every call and then runs the
		/// normal Create.
		/// </summary>
		public Boolean Create(ref REXApplicationContext AppContext)
		{
			REXContext Context = new REXContext();
			REXContext.Set(ref Context, ref AppContext);
			return Create(ref Context);
		}

		/// <summary>
		/// Same conversion as the Create overload, then runs Modal on the converted context.
		/// </summary>
		public Boolean Modal(ref REXApplicationContext AppContext)
		{
			REXContext Context = new REXContext();
			REXContext.Set(ref Context, ref AppContext);
			return Modal(ref Context);
		}

		public virtual Boolean Show()
		{
			try
			{
				// Refuses to show in three cases: there is no extension, a UI is wanted but no
				// form exists, or the mode is embedded. Setup runs again on every accepted call.
				if (ThisExtension == null || ((((ThisExtension.GetForm() is object == false) && ThisExtension.ExtensionContext.Control.UserInterface) || ThisContext.Control.ControlMode == REXControlMode.CreateAndReturnControl)))
				{
					return false;
				}

				ThisExtension.Setup();
				Boolean Result = false;

				if (ThisExtension.ExtensionContext.Control.UserInterface)
				{
					if (ThisContext.Control.ControlMode == REXControlMode.CreateAndShow)
					{
						// The modal result is true only for DialogResult.OK. Errors recorded by
						// the system force it to true.
						Result = ThisExtension.GetForm().ShowDialog(ThisExtension.GetWindowForParent()) == DialogResult.OK;

						if (ThisExtension.System.SystemBase.Errors.Is)
							Result = true;

						// Interactive command.
						else if (ThisExtension.ExtensionContext.Control.InteractiveCommand)
						{
							// The flag is cleared before the command runs, so the nested Show
							// below does not repeat it unless the extension sets the flag again.
							// The nested Show's result is discarded and Result keeps the first
							// dialog's value.
							ThisExtension.ExtensionContext.Control.InteractiveCommand = false;
							REXCommand Command = new REXCommand(REXCommandType.PushButton, "REX_InteractiveCommandCall");
							if ((Boolean)ThisExtension.Command(ref Command))
								Show();
						}
					}
					else
					{
						// Any mode other than CreateAndShow opens the form modeless and reports
						// success at once.
						ThisExtension.GetForm().Show(ThisExtension.GetWindowForParent());
						Result = true;
					}
				}
				else
				{
					Result = true;
					// Without a UI the extension runs directly and the result is always true.
					ThisExtension.Run();
				}

				Cursor.Current = Cursors.Default;
				// The handler is detached on both the success and the exception path.
				Application.ThreadException -= Application_ThreadException;
				return Result;
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Show method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				Cursor.Current = Cursors.Default;
				Application.ThreadException -= Application_ThreadException;
				TryHideProgress();
				return false;
			}
		}

		/// <summary>
		/// CreateAndShowNoDispose only hides the form so it can be shown again. Other modes close
		/// the form and dispose the layout controls. An early return skips restoring the culture
		/// and detaching the handler.
		/// </summary>
		public virtual void Close()
		{
			try
			{
				if (ThisExtension is object == false || ThisExtension.GetForm() is object == false || ThisContext.Control.ControlMode == REXControlMode.CreateAndReturnControl)
					return;
				if (ThisContext.Control.ControlMode == REXControlMode.CreateAndShowNoDispose)
				{
					ThisExtension.GetForm().Hide();
				}
				else
				{
					ThisExtension.GetForm().Close();
					ThisExtension.Layout.DisposeControls();
				}

				// Revert to current resources
				AResourcesControlCultureManager.CurrentThreadCultureRestore();
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Close method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
			}
			Application.ThreadException -= Application_ThreadException;
		}

		/// <summary>
		/// Returns the extension's control only in embedded mode and null in every other case, so
		/// callers cannot tell a missing control from the wrong mode.
		/// </summary>
		public virtual object Control()
		{
			// Control to be used in custom layout (should be invisible until parent visible)
			try
			{
				if (ThisExtension is object == false || ThisExtension.GetControl() is object == false || ThisContext.Control.ControlMode != REXControlMode.CreateAndReturnControl)
					return null;
				return ThisExtension.GetControl();
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Control method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				return null;
			}
		}

		/// <summary>
		/// Null covers a missing extension, an exception and a genuine null result alike.
		/// </summary>
		public virtual object Event(ref REXEvent EventStruct)
		{
			try
			{
				if (ThisExtension is object == false)
					return null;
				return ThisExtension.Event(ref EventStruct);
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Event method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				return null;
			}
		}

		/// <summary>
		/// The extension sees every command first. For the "UserInterface" string command, a null
		/// reply turns the UI on unless the UI flag is set explicitly, and the method then returns
		/// true. A bool reply sets the UI directly, so returning false leaves the UI off and
		/// returns false.
		/// </summary>
		public virtual object Command(ref REXCommand CommandStruct)
		{
			try
			{
				if (ThisExtension is object == false)
					return null;
				object R = ThisExtension.Command(ref CommandStruct);

				// User interface command
				if (CommandStruct.CommandObject is object && CommandStruct.CommandObject.GetType().Equals(typeof(string)) && (string)CommandStruct.CommandObject == "UserInterface")
				{
					if (R == null)
					{
						// Show UI if not handled by extension
						if (!ThisExtension.ExtensionContext.Control.Flags.UserInterface)
						{
							ThisExtension.ExtensionContext.Control.UserInterface = true;
							ThisExtension.ExtensionContext.Control.Flags.UserInterface = false;
						}
						return true;
					}
					else if (R.GetType().Equals(typeof(bool)))
						ThisExtension.ExtensionContext.Control.UserInterface = (bool)R;
				}
				return R;
			}
			catch (Exception e)
			{
				REXLogger.Set("");
				REXLogger.Log(REXLogger.Level.CRITICAL, "Command method exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				return null;
			}
		}

		/// <summary>
		/// Reads as false, and ignores writes, when there is no form or when the mode is embedded.
		/// </summary>
		public virtual bool Visible
		{
			get
			{
				try
				{
					if (ThisExtension is object == false || ThisExtension.GetForm() is object == false || ThisContext.Control.ControlMode == REXControlMode.CreateAndReturnControl)
						return false;
					return ThisExtension.GetForm().Visible;
				}
				catch (Exception e)
				{
					REXLogger.Set("");
					REXLogger.Log(REXLogger.Level.CRITICAL, "Visible property get exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
					return false;
				}
			}
			set
			{
				try
				{
					if (ThisExtension is object == false || ThisExtension.GetForm() is object == false || ThisContext.Control.ControlMode == REXControlMode.CreateAndReturnControl)
						return;
					ThisExtension.GetForm().Visible = value;
				}
				catch (Exception e)
				{
					REXLogger.Set("");
					REXLogger.Log(REXLogger.Level.CRITICAL, "Visible property set exception. \nAssembly name: " + GetType().Assembly.GetName().Name, e);
				}
			}
		}

		/// <summary>
		/// Subclasses override this to supply the extension. The base returns null, which makes
		/// most members do nothing.
		/// </summary>
		public virtual REXExtension GetExtension()
		{
			return null;
		}

		/// <summary>
		/// New data class.
		/// </summary>
		public REXApplicationContext Context
		{
			get
			{
				// Built once from ContextRef and then cached. A later Create that replaces
				// ContextRef does not refresh it. It stays null while no old context exists.
				if (AppContextRef == null && ThisContext != null)
				{
					AppContextRef = new REXApplicationContext();
					REXContext.Set(ref AppContextRef, ref ContextRef);
				}
				return AppContextRef;
			}
		}


		/// <summary>
		/// Data class.
		/// </summary>
		public REXContext Context2
		{
			get
			{
				// The reverse conversion, built from the newer context. It returns null when
				// neither context exists.
				if (ContextRef == null && AppContextRef != null)
				{
					ContextRef = new REXContext();
					REXContext.Set(ref ContextRef, ref AppContextRef);
				}
				return ContextRef;
			}
		}

		/// <summary>
		/// App context - connection product info.
		/// </summary>
		public REXProduct ContextProduct
		{
			get
			{
				// Context is null before Create, so reading this property that early throws.
				return Context.Product;
			}
		}

		/// <summary>
		/// App context - connection product info.
		/// </summary>
		public REXContextProduct ContextProduct2
		{
			get
			{
				return Context2.Product;
			}
		}

		/// <summary>
		/// Swallows every exception, including the one thrown when ThisContext is still null.
		/// </summary>
		private void TryHideProgress()
		{
			try
			{
				if (ThisContext.Engine.System != null)
				{
					ThisContext.Engine.System.Tools.Progress.Hide();
					ThisContext.Engine.System.Tools.ProgressTask.Hide();
				}
			}
			catch { }
		}

		//
		// Interface
		//
		public REXExtension ThisExtension // GetExtension() - Old method. Now set as read only!
		{
			// GetExtension is called again on each access, many times per operation, so state held
			// on the extension persists only if the override returns the same instance each time.
			get
			{
				return GetExtension();
			}
			set
			{
				// The property is read-only; assigning it always throws.
				throw new NotSupportedException();
			}
		}

		public REXApplication ThisApplication
		{
			get
			{
				return this;
			}
		}

		public REXContext ThisContext
		{
			get
			{
				// This is the same reference that Create assigns and that Context2 may build
				// lazily.
				return ContextRef;
			}
		}

		public virtual object GetService()
		{
			return null;
		}

		public virtual Guid GetUniqueId()
		{
			return Guid.Empty;
		}

		//
		// Interface IREXApplication3
		//
		public bool Create(REXContext AppContext)
		{
			// The overloads without ref forward to the ref versions so that both interface shapes
			// share one implementation.
			return Create(ref AppContext);
		}

		public bool Modal(REXContext AppContext)
		{
			return Modal(ref AppContext);
		}
	}
}
