/*
 * Lays out a host window made of named WinForms controls: tab pages, split containers, tool
 * strips, a menu, a status strip and the dialog, view and note panels. It finds each control by
 * name under the main extension control or the form. SetupControl turns an Int64 of SetupOptions
 * bits plus an optional layout item into tab pages, splitter positions, visibility, border style
 * and enabled commands. It keeps state between calls so that repeated calls only change what
 * differs. A list of hidden item names, filled through HideCommand and CommandOptions, is applied
 * by PreSetupControl and kept by SetupControl when it re-shows toolbar items. MainForm and
 * MainControl must be assigned before most lookups can work.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Collections.Generic;
using REX.API;

namespace REX.Common
{
	public class REXUI
	{
		/// <summary>
		/// Pairs a SetupOptions bit with the name of the control it governs. ObjectRef caches the
		/// control found on the first SetupControl pass, and LongParam keeps a saved splitter
		/// distance for the List and DialogBottom entries.
		/// </summary>
		private struct NamedControl
		{
			public string Name;
            public long Option;
			public object ObjectRef;
            public long LongParam;

			/// <summary>
			/// The flag is stored as a long. For a negative Option, SetupControl treats the entry
			/// as active only when every bit of its magnitude is set in Options; all entries built
			/// here use positive single bits.
			/// </summary>
			public NamedControl( SetupOptions id, string control)
			{
				Name = control;
				Option = (int)id;
				ObjectRef = null;
				LongParam = 0;
			}
		};

		/// <summary>
		/// Names passed to Controls.Find, which searches child controls recursively by Name, so
		/// each must match the Name of a control in the designed form.
		/// </summary>
		public static string NameHSplit = "HSplit";
		public static string NameVSplit = "VSplit";
		public static string NameList = "ListView";
		public static string NameToolbox = "Toolbox";
		public static string NameListImageListLarge = "ListImageListLarge";
		public static string NameListImageListSmall = "ListImageListSmall";
		public static string NameStatus = "Status";
		public static string NameStatusProgress = "StatusProgress";
		public static string NameStatusLabel = "StatusLabel";
		public static string NameStatusHeaderLabel = "StatusHeaderLabel";
		public static string NameMenu = "Menu";
		public static string NameToolBar = "ToolBar";
		public static string NameToolMenu = "ToolMenu";
		public static string NameToolBarInner = "ToolBarInner";
		public static string NameTabControl = "TabControl";
		public static string NameTabView = "TabView";
		public static string NameTabDialog = "TabDialog";
		public static string NameTabNote = "TabNote";
		public static string NameDialog = "DialogContainer";
		public static string NameView = "ViewContainer";
		public static string NameNote = "NoteContainer";
		public static string NameMainPanel = "MainPanel";
		public static string NameLogo = "Logo";
		public static string NameRightContainer = "ToolStripContainerInner";

		// SetupOptions flags
		[FlagsAttribute]
		public enum SetupOptions
		{
			/// <summary>
			/// Bits are ORed into the Int64 Options given to SetupControl and SetFormSize; for
			/// example List | TabDialog | Status is 0x0001 | 0x0002 | 0x0020 = 0x0023.
			/// </summary>
			None = 0,
			List = 0x0001,
			TabDialog = 0x0002,
			TabView = 0x0004,
			TabNote = 0x0008,
			DialogBottom = 0x0010,
			Status = 0x0020,
			Menu = 0x0040,
			ToolBar = 0x0080,
			ToolBarInner = 0x0100,
			ToolMenu = 0x0200,
			ActivateControl = 0x0400,
			FormFixed = 0x0800,
			VSplitFixed = 0x1000,
			HSplitFixed = 0x2000,
			DisableDocking = 0x4000,
			ToolbarIncrementForm = 0x8000,
			AutoSizeForm = 0x10000
		}

		// Command flags
		[FlagsAttribute]
		public enum CommandOptions
		{
			/// <summary>
			/// Each value maps through MapCommand to one tool strip or menu item name; only
			/// single-bit values map, so a combined value such as MenuFile | MenuFileOpen yields an
			/// empty name and is ignored.
			/// </summary>
			None = 0,
			ToolBarOpen = 0x0001,
			ToolBarSave = 0x0002,
			ToolBarCalculate = 0x0004,
			ToolBarHelp = 0x0008,
			ToolMenuFile = 0x0010,
			ToolMenuFileOpen = 0x0020,
			ToolMenuFileSave = 0x0040,
			ToolMenuFileSaveAs = 0x0080,
			ToolMenuFilePrint = 0x0100,
			ToolMenuFileClose = 0x0200,
			ToolMenuCalculation = 0x0400,
			ToolMenuCalculationRun = 0x0800,
			ToolMenuHelp = 0x1000,
			ToolMenuHelpRun = 0x2000,
			ToolMenuHelpAbout = 0x4000,
			MenuFile = 0x8000,
			MenuFileOpen = 0x10000,
			MenuFileSave = 0x20000,
			MenuFileSaveAs = 0x40000,
			MenuFilePrint = 0x80000,
			MenuFileClose = 0x100000,
			MenuCalculation = 0x200000,
			MenuCalculationRun = 0x400000,
			MenuHelp = 0x800000,
			MenuHelpRun = 0x1000000,
			MenuHelpAbout = 0x2000000
		}
		// All items
		private NamedControl[] NamedControls = new NamedControl[10] 
		{ 
			new NamedControl( SetupOptions.TabView, NameTabView ),
			new NamedControl( SetupOptions.TabDialog, NameTabDialog ),
			new NamedControl( SetupOptions.TabNote, NameTabNote ),
			new NamedControl( SetupOptions.DialogBottom, NameDialog ),
			new NamedControl( SetupOptions.Status, NameStatus ),
			new NamedControl( SetupOptions.ToolBar, NameToolBar ),
			new NamedControl( SetupOptions.ToolBarInner, NameToolBarInner ),
			new NamedControl( SetupOptions.Menu, NameMenu ),
			new NamedControl( SetupOptions.ToolMenu, NameToolMenu ),
			new NamedControl( SetupOptions.List, NameList ) 
		};

		/// <summary>
		/// Item names hidden by HideCommand, compared exactly and case-sensitively against
		/// ToolStripItem.Name; duplicates are never added.
		/// </summary>
		internal List<string> HideCommands = new List<string>();
		/// <summary>
		/// Tool strip names in left-to-right order for PreSetupControl; the constructor puts the
		/// tool menu before the toolbar.
		/// </summary>
		internal List<string> ToolStrips = new List<string>();
	    public REXUI()
		{
			DialogRef = null;
			ViewRef = null; 
			NoteRef = null;
			// Registration order decides horizontal placement, so the tool menu strip is laid out
			// at x = 0 and the toolbar after it.
			AddToolStrip(NameToolMenu);
			AddToolStrip(NameToolBar);
		}

		/// <summary>
		/// True until the first full SetupControl pass ends; while true, properties are set even
		/// when they already hold the wanted value, so the initial state is forced.
		/// </summary>
		private bool SetupControlFirst = true;
		private int SetupControlLastTabCounter = -1;
		/// <summary>
		/// Sum of the tab bits active on the previous pass; a change forces the tab pages to be
		/// rebuilt even when only one tab is active.
		/// </summary>
		private long SetupControlLastTabOptions = 0;
		/// <summary>
		/// Name of the last layout item applied; SetupControl returns early when the same non-empty
		/// name is passed again.
		/// </summary>
		private string LastLayoutItemName = "";

		public PictureBox GetLogo()
		{
			// Returns null until MainForm is set or when the form has no control named Logo.
			if ( MainForm != null )
			{
				Control Ctrl = this.GetControl( MainForm, NameLogo );
				if ( Ctrl != null )
				{
					return (PictureBox)Ctrl;
				}
			}
			return null;
		}

		public void SetLogo( Image LogoImage )
		{
			PictureBox Ctrl = GetLogo();
            if ( Ctrl != null )
            {
				Ctrl.Image = LogoImage;
			}
		}

		public Form MainForm 
		{
			get { return FormRef; }
			set { FormRef = value; }
		}

		public REXExtensionControl MainControl 
		{
			get { return ControlRef; }
			set { ControlRef = value; }
		}

		public bool FindHiddenCommand( string Name )
		{
			// Linear scan with exact string equality, so the cost grows with the number of hidden
			// names.
			bool ret = false;
			foreach( string command in HideCommands )
			{
				if ( command == Name )
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		public void HideCommand(string Name)
		{
            // Checking first keeps HideCommands free of duplicates, which lets ShowCommand's
            // single Remove fully un-hide a name.
            if (!FindHiddenCommand(Name))
            {
                HideCommands.Add( Name );
            }
		}

		public void HideCommand( CommandOptions command )
		{
			// An unmapped or combined value gives "", which is skipped so no empty name enters the
			// list.
			string Name = MapCommand( command );
			if ( !string.IsNullOrEmpty( Name ) )
			{
				HideCommand( Name );
			}
		}

		public void ShowCommand(string Name)
		{
			// List.Remove drops only the first match; that is enough because HideCommand never
			// stores a name twice.
			if ( FindHiddenCommand( Name ) )
            {
                HideCommands.Remove( Name );
            }
		}

		public void ShowCommand( CommandOptions command )
		{
			string Name = MapCommand( command );
			if ( !string.IsNullOrEmpty( Name ) )
			{
				ShowCommand( Name );
			}
		}

        private string MapCommand( CommandOptions command )
		{
			// Matches exact enum values only; the item names returned must equal the Name
			// properties of the designed menu and tool strip items.
			switch ( command )
			{
				case CommandOptions.ToolBarOpen:
					return "ToolStripButtonOpen";
				case CommandOptions.ToolBarSave:
					return "ToolStripButtonSave";
				case CommandOptions.ToolBarCalculate:
					return "ToolStripButtonCalc";
				case CommandOptions.ToolBarHelp:
					return "ToolStripButtonHelp";
				case CommandOptions.ToolMenuFile:
					return "ToolStripButtonFile";
				case CommandOptions.ToolMenuFileOpen:
					return "ToolStripMenuItemOpen";
				case CommandOptions.ToolMenuFileSave:
					return "ToolStripMenuItemSave";
				case CommandOptions.ToolMenuFileSaveAs:
					return "ToolStripMenuItemSaveAs";
				case CommandOptions.ToolMenuFilePrint:
					return "ToolStripMenuItemPrint";
				case CommandOptions.ToolMenuFileClose:
					return "ToolStripMenuItemClose";
				case CommandOptions.ToolMenuCalculation:
					return "ToolStripButtonCalcDropDown";
				case CommandOptions.ToolMenuCalculationRun:
					return "ToolStripMenuItemCalc";
				case CommandOptions.ToolMenuHelp:
					return "ToolStripButtonHelpDropDown";
				case CommandOptions.ToolMenuHelpRun:
					return "ToolStripMenuItemHelp";
				case CommandOptions.ToolMenuHelpAbout:
					return "ToolStripMenuItemAbout";
				case CommandOptions.MenuFile:
					return "MenuItemFile";
				case CommandOptions.MenuFileOpen:
					return "MenuItemOpen";
				case CommandOptions.MenuFileSave:
					return "MenuItemSave";
				case CommandOptions.MenuFileSaveAs:
					return "MenuItemSaveAs";
				case CommandOptions.MenuFilePrint:
					return "MenuItemPrint";
				case CommandOptions.MenuFileClose:
					return "MenuItemClose";
				case CommandOptions.MenuCalculation:
					return "MenuItemCalculations";
				case CommandOptions.MenuCalculationRun:
					return "MenuItemCalc";
				case CommandOptions.MenuHelp:
					return "MenuItemHelp";
				case CommandOptions.MenuHelpRun:
					return "MenuItemHelpIndex";
				case CommandOptions.MenuHelpAbout:
					return "MenuItemAbout";
				default:
					break;
			}
			return "";
		}

		/// <summary>
		/// Unmapped values report false rather than matching any stored name.
		/// </summary>
		public bool FindHiddenCommand( CommandOptions command )
		{
			string Name = MapCommand( command );
			if ( !string.IsNullOrEmpty( Name ) )
			{
				return FindHiddenCommand( Name );
			}
			return false;
		}

		public void AddToolStrip(string Name )
		{
			ToolStrips.Add( Name );
		}

		public void RememberControl(Int64 Options,REXLayoutItem LayoutItem)
		{
			// Stores the selected tab index in the layout item only while the tab control is
			// visible; SetupControl later selects this index when it rebuilds the tabs for that
			// item.
			TabControl WTabControl = (TabControl)this.GetControl(NameTabControl);
			if (WTabControl == null)
			{
				return;
			}
			if (WTabControl.Visible)
			{
				LayoutItem.ActiveTabPage = WTabControl.SelectedIndex;
			}
		}

		/// <summary>
		/// Hides the item if its name is listed; otherwise, for a menu item, walks its drop-down
		/// items recursively. A hidden parent's children are not visited, since hiding the parent
		/// already hides them.
		/// </summary>
		private void HideSubMenuItems( ToolStripItem itm )
		{
			if ( this.FindHiddenCommand( itm.Name ) )
			{
				itm.Visible = false;
			}
			else if ( itm is ToolStripMenuItem )
			{
				if ( this.FindHiddenCommand( itm.Name ) )
				{
					itm.Visible = false;
				}
				else
				{
					ToolStripMenuItem currentMenu = (ToolStripMenuItem)itm;
					if ( currentMenu.DropDownItems != null && currentMenu.DropDownItems.Count > 0 )
					{
						foreach ( ToolStripItem ddi in currentMenu.DropDownItems )
						{
							this.HideSubMenuItems(ddi);
						}
					}
				}
			}
		}

		internal void PreSetupControl()
		{
			// The hiding pass runs only when some name is hidden; with no menu strip the method
			// returns at once, which also skips the tool strip placement below.
			if ( this.HideCommands.Count > 0 )
			{
				MenuStrip ms = this.GetMenu();
				if ( ms == null )
				{
					return;
				}
				foreach( ToolStripItem itm in ms.Items )
				{
					this.HideSubMenuItems( itm );
				}
				// Runs three passes, one each over the tool menu, the toolbar and the inner
				// toolbar. Each strip is expected to exist, as its Items are read without a null
				// check.
				for( int i = 0; i < 3 ; i++ )
				{
					ToolStrip tsbs;
					if ( i == 0 )
					{
						tsbs = GetMenuBar();
					}
					else if ( i == 1 )
					{
						tsbs = GetToolBar();
					} else
					{
						tsbs = GetToolBarInner();
					}
					foreach ( ToolStripItem itm in tsbs.Items )
					{
						// Drop-down buttons are searched one level deep; their own children are
						// hidden by name, but deeper menus are not walked here.
						if ( itm.GetType().Name == "ToolStripDropDownButton" )
						{
							ToolStripDropDownButton tsdd = (ToolStripDropDownButton)itm;
							foreach ( ToolStripItem sitm in tsdd.DropDownItems )
							{
								if ( this.FindHiddenCommand( sitm.Name ) )
								{
									sitm.Visible = false;
								}
							}
						}
						if ( this.FindHiddenCommand( itm.Name ) )
						{
							itm.Visible = false;
						}
					}
				}
			}
			// Places the registered strips side by side with a 1-pixel gap. For example, preferred
			// widths of 120 and 200 put them at x = 0 and x = 121, and the next strip would go at
			// 322. Strips not found are skipped without taking space.
			int Position = 0;
			foreach ( string ts in ToolStrips )
			{
				ToolStrip tsToolbox = (ToolStrip)this.GetControl( ts );
				if ( tsToolbox != null )
				{
					tsToolbox.Location = new Point( Position, 0 );
					Position += ( tsToolbox.PreferredSize.Width + 1 );
				}
			}
		}

		public void SetupControl(Int64 Options)
		{
			// Applies the options with no layout item, which clears the dialog and view
			// containers.
			SetupControl(Options,null);
		}

		public void SetupControl(Int64 Options,REXLayoutItem LayoutItem)
		{
			// An Options value of -1 leaves the whole layout untouched.
			if (Options == -1) // skip setup
			{
				return;
			}
			// Reapplying the same named layout item is skipped entirely, including option changes;
			// null items and items with an empty name are never skipped here.
			if ( (LayoutItem != null) && (LastLayoutItemName == LayoutItem.Name) && (LastLayoutItemName != "") )
			{
				return;
			}
			// Get Controls
			TabControl WTabControl = (TabControl)this.GetControl(NameTabControl);
			SplitContainer WHSplitContainer = (SplitContainer)this.GetControl(NameHSplit);
			SplitContainer WVSplitContainer = (SplitContainer)this.GetControl(NameVSplit);
			ToolStripContainer WRightContainer = (ToolStripContainer)this.GetControl(NameRightContainer);
			REX.Controls.Forms.CREXToolbox.HostToolbox WHostToolbox = this.GetToolbox();
			// The three content panels are looked up once and cached. After a tab page is cleared,
			// its panel is no longer in the control tree and could not be found by name again.
			if ( this.DialogRef == null )
			{
				this.DialogRef = (Panel)this.GetControl(NameDialog);
			}
			if ( this.ViewRef == null )
			{
				this.ViewRef = (Panel)this.GetControl(NameView);
			}
			if ( this.NoteRef == null )
			{
				this.NoteRef = (Panel)this.GetControl(NameNote);
			}
			Panel WDialogContainer = this.DialogRef;
			Panel WViewContainer = this.ViewRef;
			Panel WNoteContainer = this.NoteRef;
			// If any required container is missing, nothing is changed and no state is recorded,
			// so the next call still counts as the first.
			if ((WTabControl == null) || (WHSplitContainer == null) || (WVSplitContainer == null) || (WDialogContainer == null) || (WViewContainer == null) || (WNoteContainer == null) || (WRightContainer == null))
			{
				return;
			}
			// Setup View
			Control WMainPanel = WRightContainer.ContentPanel;
			bool TabsChanged = false;

			int TabCounter = 0;
			long TabOptions = 0;
			// The first pass only counts active tab entries and sums their bits; the second pass
			// needs this total to decide whether tabs must be rebuilt.
			for(int i = 0 ; i < NamedControls.GetLength(0) ; i++ )
			{
				bool Active = NamedControls[i].Option >= 0 ? ((Options & NamedControls[i].Option) != 0) : !((~Options & -NamedControls[i].Option) != 0);
				if ((NamedControls[i].Option == (int)SetupOptions.TabDialog) || (NamedControls[i].Option == (int)SetupOptions.TabNote) || (NamedControls[i].Option == (int)SetupOptions.TabView))
				{
					if (Active)
					{
						TabCounter++;
						TabOptions += NamedControls[ i ].Option;
					}
				}
			}
			for(int i = 0 ; i < NamedControls.GetLength(0) ; i++ )
			{
				bool Active = NamedControls[i].Option >= 0 ? ((Options & NamedControls[i].Option) != 0) : !((~Options & -NamedControls[i].Option) != 0);
				Control WItem = GetControl(NamedControls[i].Name);
				// The control found on the first pass is cached. A tab page removed from the tab
				// control cannot be found by Controls.Find later, so without the cached reference
				// it could never be inserted again.
				if (NamedControls[i].ObjectRef == null)
				{
					NamedControls[i].ObjectRef = WItem;
				}
				else
				{
					WItem = (Control)NamedControls[i].ObjectRef;
				}
				// Tab pages are rebuilt only when two or more tabs are active, on the first pass,
				// or when the set of active tabs has changed; a single unchanged tab is left
				// alone.
				if (((NamedControls[i].Option == (int)SetupOptions.TabDialog) || (NamedControls[i].Option == (int)SetupOptions.TabNote) || (NamedControls[i].Option == (int)SetupOptions.TabView)) && ((TabCounter > 1) || SetupControlFirst || (SetupControlLastTabOptions != TabOptions)))
				{
					if (WItem != null)
					{
						TabPage WTab = (TabPage)WItem;
						// After the first pass, an active page already in the tab control is kept
						// with its contents.
						if (!SetupControlFirst)
						{
							if ((Active) && (WTabControl.TabPages.Contains(WTab)))
							{
								continue;
							}
						}
						TabsChanged = true;
						// Clearing the page detaches the panel it hosted; the panel is re-parented
						// later by SetControl.
						WTab.Controls.Clear();
						if (!Active)
						{
							WTabControl.TabPages.Remove( WTab );
						}
						else
						{
							// Keeps Dialog, View, Note order where possible. Dialog is inserted at
							// 0 when any page exists, View at 1 when at least two exist, Note at 2
							// when at least three exist; otherwise the page is appended. For
							// example, with only Note present, Dialog goes to index 0.
							int Index = -1;
							if ( NamedControls[i].Option == (int)SetupOptions.TabDialog && WTabControl.TabPages.Count > 0 )
							{
								Index = 0;
							}
							if ( NamedControls[i].Option == (int)SetupOptions.TabView && WTabControl.TabPages.Count > 1 )
							{
								Index = 1;
							}
							if ( NamedControls[i].Option == (int)SetupOptions.TabNote && WTabControl.TabPages.Count > 2 )
							{
								Index = 2;
							}
							if ( WTabControl.TabPages.Contains( WTab ) )
							{
								continue;
							}
							if ( Index >= 0 )
							{
								WTabControl.TabPages.Insert( Index, WTab );
							}
							else
							{
								WTabControl.TabPages.Add( WTab );
							}
						}
					}
				}
				else if (NamedControls[i].Option == (int)SetupOptions.DialogBottom)
				{
					// Hiding the bottom dialog saves the current splitter distance once, then
					// drops both minimum sizes and pushes the splitter to the full height so the
					// lower panel collapses and locks.
					if (!Active)
					{
						if ( NamedControls[ i ].LongParam == 0 )
						{
							NamedControls[ i ].LongParam = WHSplitContainer.SplitterDistance;
						}
						if (!WHSplitContainer.IsSplitterFixed)
						{
							WHSplitContainer.Panel1MinSize = 0;
							WHSplitContainer.Panel2MinSize = 0;
							if ( WHSplitContainer.Height >= 0 )
							{
								WHSplitContainer.SplitterDistance = WHSplitContainer.Height;
							}
							WHSplitContainer.IsSplitterFixed = true;
						}
					}
					else if ( Active && NamedControls[ i ].LongParam != 0 && WHSplitContainer.IsSplitterFixed)
					{
						if ( (int)NamedControls[ i ].LongParam >= 0 )
						{
							WHSplitContainer.SplitterDistance = (int)NamedControls[ i ].LongParam;
						}
						WHSplitContainer.IsSplitterFixed = false;
					}
				}
				else if (NamedControls[i].Option == (int)SetupOptions.List)
				{
					// Hiding the list works like the bottom dialog, but collapses the left panel
					// to 1 pixel and locks the splitter.
					if (!Active)
					{
						if ( NamedControls[ i ].LongParam == 0 )
						{
							NamedControls[ i ].LongParam = WVSplitContainer.SplitterDistance;
						}
						if (!WVSplitContainer.IsSplitterFixed)
						{
							WVSplitContainer.Panel1MinSize = 0;
							WVSplitContainer.Panel2MinSize = 0;
							WVSplitContainer.SplitterDistance = 1;
							WVSplitContainer.IsSplitterFixed = true;
						}
					}
					else if ( Active && NamedControls[ i ].LongParam != 0 && WVSplitContainer.IsSplitterFixed)
					{
						if ( (int)NamedControls[ i ].LongParam >= 0 )
						{
							WVSplitContainer.SplitterDistance = (int)NamedControls[ i ].LongParam;
						}
						WVSplitContainer.IsSplitterFixed = false;
					}
					// The toolbox follows the list's visibility.
					if ( WHostToolbox != null && ( WHostToolbox.Visible != Active || SetupControlFirst) )
					{
						WHostToolbox.Visible = Active;
					}
				}
				else 
				{
					if ( WItem != null )
					{
						// Other entries, such as status, menu and toolbars, are shown or hidden
						// directly, and set only when different except on the first pass.
						if ( WItem.Visible != Active || this.SetupControlFirst )
						{
							WItem.Visible = Active;
						}
					}
				}
			}
			if ( TabsChanged )
			{
				// A single remaining page is not shown as a tab; the tab control is hidden and
				// emptied, and the panels fall back to the main content panel below.
				if ( WTabControl.TabPages.Count < 2 )
				{
					WTabControl.Visible = false;
					WTabControl.TabPages.Clear();
				} else
				{
					WTabControl.Visible = true;
					WTabControl.Dock = DockStyle.Fill;
					WTabControl.Update();
				}
			}
			if ( (LayoutItem != null) && (LayoutItem.Dialog != null) )
			{
				SetControl(WDialogContainer,LayoutItem.Dialog, true);
				if ((Options & (int)SetupOptions.DialogBottom) != 0)
				{
					// Sizes the bottom dialog to its default height. For example, a split height
					// of 300 and a dialog height of 120 put the splitter at 180. If the split were
					// only 100 high, the form first grows by 20.
					if (WHSplitContainer.SplitterDistance != WHSplitContainer.Height - LayoutItem.DefaultDialogSize.Height)
					{	
						if (WHSplitContainer.Height - LayoutItem.DefaultDialogSize.Height <= 0)
						{
							FormRef.Height += (LayoutItem.DefaultDialogSize.Height - WHSplitContainer.Height );
						}
						WHSplitContainer.SplitterDistance = WHSplitContainer.Height - LayoutItem.DefaultDialogSize.Height;
					}
				}
			}
			else if (WDialogContainer.Controls.Count > 0)
			{
				WDialogContainer.Controls.Clear();
			}
			if ((LayoutItem != null) && (LayoutItem.View != null))
			{
				SetControl(WViewContainer,LayoutItem.View, true);
			}
			else if (WViewContainer.Controls.Count > 0)
			{
				WViewContainer.Controls.Clear();
			}
			// Locks the splitters on request; nothing here unlocks them when the flag is later
			// absent.
			if ((Options & (int)SetupOptions.HSplitFixed) != 0)
			{
				if (!WHSplitContainer.IsSplitterFixed)
				{
					WHSplitContainer.IsSplitterFixed = true;
				}
			}
			if ((Options & (int)SetupOptions.VSplitFixed) != 0)
			{
				if (!WVSplitContainer.IsSplitterFixed)
				{
					WVSplitContainer.IsSplitterFixed = true;
				}
			}
			if ((Options & (int)SetupOptions.FormFixed) != 0)
			{
				// FormFixed makes the border a fixed dialog without minimize or maximize boxes;
				// otherwise the form is made sizable again.
				if ( FormRef.FormBorderStyle != FormBorderStyle.FixedDialog || SetupControlFirst )
				{
					FormRef.FormBorderStyle = FormBorderStyle.FixedDialog;
					FormRef.MaximizeBox = false;
					FormRef.MinimizeBox = false;
				}
			} else
			{
				if ( FormRef.FormBorderStyle != FormBorderStyle.Sizable || SetupControlFirst )
				{
					FormRef.FormBorderStyle = FormBorderStyle.Sizable;
					FormRef.MaximizeBox = true;
					FormRef.MinimizeBox = true;
				}
			}
			// The dialog panel goes to its tab page if one exists, otherwise to the main content
			// panel; without TabDialog it goes to the lower split panel for DialogBottom, or is
			// hidden.
			if ((Options & (int)SetupOptions.TabDialog) != 0)
			{
				TabPage WTab = (TabPage)GetControl(WTabControl,NameTabDialog);
				Control WTabContainer = (WTab != null) ? WTab : WMainPanel;
				SetControl(WTabContainer,WDialogContainer);
			}
			else if ( (Options & (int)SetupOptions.DialogBottom) != 0)
			{
				SetControl(WHSplitContainer.Panel2,WDialogContainer);
			}
			else
			{
				WDialogContainer.Visible = false;
			}
			if ((Options & (int)SetupOptions.TabView) != 0)
			{
				TabPage WTab = (TabPage)GetControl(WTabControl,NameTabView);
				if (WTab != null)
				{
					SetControl(WTab,WViewContainer);
				}
				else
				{
					SetControl(WMainPanel,WViewContainer);
				}
			}
			else
			{
				WViewContainer.Visible = false;
			}
			if ((Options & (int)SetupOptions.TabNote) != 0)
			{
				TabPage WTab = (TabPage)GetControl(WTabControl,NameTabNote);
				if (WTab != null)
				{
					SetControl(WTab,WNoteContainer);
				}
				else
				{
					SetControl(WMainPanel,WNoteContainer);
				}
			}
			else
			{
				WNoteContainer.Visible = false;
			}
			// Reselects the tab remembered by RememberControl, only when the tabs were rebuilt and
			// the tab control is visible.
			if ((LayoutItem != null) && WTabControl.Visible && TabsChanged)
			{
				WTabControl.Refresh();
				WTabControl.SelectTab(LayoutItem.ActiveTabPage);
				WTabControl.SelectedTab.Refresh();
			}

			// DisableDocking hides the grips on all four strips, which must exist since they are
			// used without null checks.
			bool toolbarsHaveGripStyle = ( Options & (int)SetupOptions.DisableDocking ) == 0;
			this.GetMenuBar().GripStyle = toolbarsHaveGripStyle ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			this.GetMenu().GripStyle = toolbarsHaveGripStyle ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			this.GetToolBar().GripStyle = toolbarsHaveGripStyle ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			this.GetToolBarInner().GripStyle = toolbarsHaveGripStyle ? ToolStripGripStyle.Visible : ToolStripGripStyle.Hidden;
			if (FormRef != null)
			{
				if ((Options & (int)SetupOptions.ToolbarIncrementForm) != 0)
				{
					// The form grows only once per instance. Only one strip's height is added: the
					// last selected in the order menu, tool menu, toolbar, inner toolbar.
					if (!FormIncremented)
					{
						int Height = 0;
						if ((Options & (int)SetupOptions.Menu) != 0)
						{
							Height = this.GetMenu().Height;
						}
						if ((Options & (int)SetupOptions.ToolMenu) != 0)
						{
							Height = this.GetMenuBar().Height;
						}
						if ((Options & (int)SetupOptions.ToolBar) != 0)
						{
							Height = this.GetToolBar().Height;
						}
						if ((Options & (int)SetupOptions.ToolBarInner) != 0)
						{
							Height = this.GetToolBarInner().Height;
						}
						if (Height > 0)
						{
							FormRef.Height += Height;
							FormIncremented = true;
						}
					}
				}
				// When a menu or tool menu is shown, the help and about links are hidden and the
				// logo is moved to y = 10.
				if ( ( (Options & (int)SetupOptions.Menu) != 0) || ( (Options & (int)SetupOptions.ToolMenu) != 0) )
				{
					Control Link = this.GetHelpLink();
					if (Link != null)
					{
						Link.Visible = false;
					}
					Link = this.GetAboutLink();
					if (Link != null)
					{
						Link.Visible = false;
					}
					PictureBox LinkImage = this.GetLogo();
					if (LinkImage != null)
					{
						LinkImage.Location = new System.Drawing.Point( LinkImage.Location.X, 10 );
					}
				}
				if ((Options & (int)SetupOptions.AutoSizeForm) != 0)
				{
					if ( !FormAutoSized )
					{
						FormAutoSized = true;
					}
				}
			}
			// Top-level menu items and tool strip items listed in DisableCommands are disabled;
			// all others are enabled. Tool strip items not hidden by name are made visible again.
			if ((LayoutItem != null) && (LayoutItem.DisableCommands != null))
			{
				MenuStrip ms2 = this.GetMenu();
				foreach( ToolStripItem itm in ms2.Items )
				{
					bool enabled = true;
					foreach( string name in LayoutItem.DisableCommands )
					{
						if ( name == itm.Name )
						{
							enabled = false;
							break;
						}
					}
					if ( itm.Enabled != enabled || SetupControlFirst )
					{
						itm.Enabled = enabled;
					}
				}

				for ( int i = 0; i < 3; i++ )
				{
					ToolStrip ts;
					if ( i == 0 )
					{
						ts = GetMenuBar();
					}
					else if ( i == 1 )
					{
						ts = GetToolBar();
					}
					else
					{
						ts = GetToolBarInner();
					}
					foreach ( ToolStripItem itm in ts.Items )
					{
						if ( !this.FindHiddenCommand( itm.Name ) )
						{
							itm.Visible = true;
						}
						bool enabled = true;
						foreach ( string name in LayoutItem.DisableCommands )
						{
							if ( name == itm.Name )
							{
								enabled = false;
								break;
							}
						}
						if ( itm.Enabled != enabled || SetupControlFirst )
						{
							itm.Enabled = enabled;
						}
						// Drop-down buttons also have their direct children enabled or disabled by
						// name; their visibility is not changed here.
						if ( itm is ToolStripDropDownButton )
						{
							ToolStripDropDownButton tsdd = (ToolStripDropDownButton)itm;
							foreach ( ToolStripItem itmb in tsdd.DropDownItems )
							{
								enabled = true;
								foreach ( string name in LayoutItem.DisableCommands )
								{
									if ( name == itmb.Name )
									{
										enabled = false;
										break;
									}
								}
								if ( itmb.Enabled != enabled || SetupControlFirst )
								{
									itmb.Enabled = enabled;
								}
							}
						}
					}
				}
			}
			// Records this pass's state for the change checks on the next call.
			SetupControlFirst = false;
			SetupControlLastTabCounter = TabCounter;
			if (LayoutItem != null)
            {
                LastLayoutItemName = LayoutItem.Name;
            }
			SetupControlLastTabOptions = TabOptions;
		}

		internal void SetupForm(UserControl Control)
		{
			// The user control is docked to fill the form panel named MainPanel; if that panel is
			// absent, nothing is added.
			Control WMainPanel = GetFormPanel();
			if (WMainPanel != null)
            {
                WMainPanel.Controls.Add(Control);
                Control.Dock = DockStyle.Fill;
                Control.Update();
			}
		}

		internal void SetFormSize(Size AllControlsSize,Size BottomAllControlsSize,Int64 Options)
		{
			TabControl WTabControl = (TabControl)this.GetControl(NameTabControl);
			if (WTabControl == null)
			{
				return;
			}
			ToolStripContainer WRightContainer = (ToolStripContainer)this.GetControl(NameRightContainer);
			if (WRightContainer == null)
			{
				return;
			}
			Control WMainPanel = WRightContainer.ContentPanel;
			if (WMainPanel == null)
			{
				return;
			}
			// Counts the tab bits in the options rather than the pages that exist, so the result
			// matches the layout SetupControl builds for the same options.
			int TabCounter = 0;
			if ( ( Options & (int)SetupOptions.TabDialog ) != 0 )
			{
				TabCounter++;
			}
			if  ( ( Options & (int)SetupOptions.TabView ) != 0 )
			{
				TabCounter++;
			}
			if ( ( Options & (int)SetupOptions.TabNote ) != 0 )
			{
				TabCounter++;
			}
			// Calculate Width/Height
			int WidthDiff = 0;
			int HeightDiff = 0;
			// With tabs, the difference is taken against the tab client area plus padding on both
			// sides and 2 pixels. For example, content width 400, client width 380 and padding 6
			// give 400 - 380 + 12 + 2 = 34.
			if (TabCounter > 1)
			{
				WidthDiff = AllControlsSize.Width - WTabControl.ClientRectangle.Width + (WTabControl.Padding.X * 2) + 2;
				HeightDiff = AllControlsSize.Height - WTabControl.ClientRectangle.Height + (WTabControl.Padding.Y * 2) + 2;
			}
			else
			{
				WidthDiff = AllControlsSize.Width - WMainPanel.Size.Width;
				HeightDiff = AllControlsSize.Height - WMainPanel.Size.Height;
			}
			if ( ( Options & ( int )SetupOptions.DialogBottom ) != 0 )
			{
				SplitContainer WHSplitContainer = (SplitContainer)this.GetControl(NameHSplit);
				if (WHSplitContainer != null)
				{
					// The bottom dialog can only widen the form, but its height difference is
					// added even when negative, so the form can shrink.
					WidthDiff += BottomAllControlsSize.Width - WHSplitContainer.Panel2.Width > 0 ? BottomAllControlsSize.Width - WHSplitContainer.Panel2.Width : 0;
					HeightDiff += BottomAllControlsSize.Height - WHSplitContainer.Panel2.Height;
				}
			}
			// Applies the combined difference to the current form size; FormRef must be set.
			FormRef.Size = new Size(FormRef.Size.Width + WidthDiff, FormRef.Size.Height + HeightDiff);
		}

		public REX.Controls.Forms.CREXToolbox.HostToolbox GetToolbox()
        {
			return (REX.Controls.Forms.CREXToolbox.HostToolbox)this.GetControl( NameToolbox );
        }

		private REXExtensionControl ControlRef;

		private Form FormRef;

		private Panel DialogRef;

		private Panel ViewRef;

		private Panel NoteRef;
		
		public void HideAboutControls()
		{
			this.HideAboutLink();
			this.HideCommand( CommandOptions.MenuHelpAbout );
			this.HideCommand( CommandOptions.ToolMenuHelpAbout );
			this.HideCommand( "toolStripSeparator9" );
			this.HideCommand( "toolStripSeparator13" );
		}

        public void HideHelpLink()
        {
            Control C = GetHelpLink();
            if (C != null)
            {
                C.Visible = false;
            }
        }

        public void HideAboutLink()
        {
            Control C = GetAboutLink();
            if (C != null)
            {
                C.Visible = false;
            }
        }

		public Control GetHelpLink()
		{
			// Searches the whole form for a control named Help; returns null if there is none.
			return GetControl(FormRef,"Help");
		}

        public Control GetAboutLink()
        {
            return GetControl(FormRef,"About");
        }

		public Control GetDialog()
		{
			Control WDialogContainer = GetControl(NameDialog);
			// An empty name makes GetControl return the container's first child, which is the
			// dialog placed there by SetControl.
			return GetControl(WDialogContainer,"");
		}

		public Control GetNote()
		{
			Control WNoteContainer = GetControl(NameNote);
			return GetControl(WNoteContainer,"");
		}

        public WebBrowser GetNoteWebBrowser()
		{
			// The cast expects the note's first child to be a WebBrowser.
			return (WebBrowser)GetNote();
		}

        public ImageList GetImageList( string TagName )
        {
            System.ComponentModel.IContainer Components;
            try
            {
                // Reads a property named Components from the extension control by reflection. Any
                // exception, including a missing property, is swallowed and gives null.
                Components = (System.ComponentModel.IContainer)MainControl.GetType().InvokeMember("Components",System.Reflection.BindingFlags.GetProperty, null, MainControl, null);
                if (Components != null)
                {
                    foreach( System.ComponentModel.IComponent il in Components.Components )
                    {
                       // Matches only an exact ImageList whose Tag equals the given name; the
                       // first match wins.
                       if (il.GetType() == typeof(ImageList) && (string)((ImageList)il).Tag == TagName )
                       {
                            return (ImageList)il;
                       }
                    }
                }
            }
            catch(Exception)
            {
            }
            return null;
        }

        public ImageList GetImageListLarge()
        {
            return GetImageList(NameListImageListLarge);
        }

        public ImageList GetImageListSmall()
        {
            return GetImageList(NameListImageListSmall);
        }

		public Control GetViewer()
		{
			Panel WViewContainer = (Panel)GetControl(NameView);
			return GetControl(WViewContainer,"");
		}

        public MenuStrip GetMenu()
        {
            return (MenuStrip)GetControl(NameMenu);
        }

        public ToolStrip GetMenuBar()
        {
            return (ToolStrip)GetControl(NameToolMenu);
        }

        public ToolStrip GetToolBar()
        {
            return (ToolStrip)GetControl(NameToolBar);
        }

        public ToolStrip GetToolBarInner()
        {
            return (ToolStrip)GetControl(NameToolBarInner);
        }

        public StatusStrip GetStatus()
        {
            return (StatusStrip)GetControl(NameStatus);
        }

        public ToolStripProgressBar GetStatusProgress()
        {
            // Searches the status strip items recursively by name and takes the first match.
            return (ToolStripProgressBar)GetStatus().Items.Find(NameStatusProgress,true)[0];
        }

        public ToolStripLabel GetStatusLabel()
        {
            return (ToolStripLabel)GetStatus().Items.Find(NameStatusLabel,true)[0];
        }

        public ToolStripLabel GetStatusHeaderLabel()
        {
            return (ToolStripLabel)GetStatus().Items.Find(NameStatusHeaderLabel,true)[0];
        }

		public Form GetForm()
		{
			return FormRef;
		}

		public void LoadNoteUrl(string URL)
		{
			// One browser helper is created lazily and reused; each call points it at the current
			// note WebBrowser before starting.
			if (WB == null)
			{
				WB = new REXWebBrowser();
			}
			WB.URL = URL;
			WB.WB = GetNoteWebBrowser();
			WB.Start();
		}

		private Control GetFormPanel()
		{
			// Searches the form's whole control tree and returns the first control named
			// MainPanel.
			Control[] Controls = FormRef.Controls.Find(NameMainPanel,true);
			if (Controls != null && Controls.GetLength(0) > 0)
			{
				return Controls[0];
			}
			return null;
		}

		private Control GetControl(string Name)
		{
			// Name lookups go through the main extension control, so MainControl must be set
			// first.
			return GetControl(ControlRef,Name);
		}

		private Control GetControl(Control Ctrl,string Name)
		{
			// A non-empty name is searched recursively and the first match is returned; an empty
			// name returns the first direct child, or null if there are none.
			if (Name != "")
			{
				Control[] Controls= Ctrl.Controls.Find(Name,true);
				if (Controls.GetLength(0) > 0)
				{
					return Controls[0];
				}			
			}
			else
			{
				if (Ctrl.Controls.Count > 0)
				{
					return Ctrl.Controls[0];
				}
			}
			return null;
		}

		private Control GetControl(Form Frm,string Name)
		{
			if (Name != "")
			{
				Control[] Controls= Frm.Controls.Find(Name,true);
				if (Controls.GetLength(0) > 0)
				{
					return Controls[0];
				}			
			}
			else
			{
				if (Frm.Controls.Count > 0)
				{
					return Frm.Controls[0];
				}
			}
			return null;
		}

		private void SetControl(Control ControlFill)
		{
			SetControl(ControlRef,ControlFill);
		}

		private void SetControl(Control ControlParent,Control ControlFill)
		{
			SetControl(ControlParent,ControlFill,false);
		}

		/// <summary>
		/// Shows the parent and child and docks the child to fill. If the child is already in the
		/// parent, the method returns before any clearing; otherwise Clear first removes the
		/// parent's existing children so the new child is the only one.
		/// </summary>
		private void SetControl(Control ControlParent,Control ControlFill,bool Clear)
		{
			if (!ControlFill.Visible)
			{
				ControlFill.Visible = true;
			}
			if (!ControlParent.Visible)
			{
				ControlParent.Visible = true;
			}
			if (ControlFill.Dock != DockStyle.Fill)
			{
				ControlFill.Dock = DockStyle.Fill;
			}
			if (ControlParent.Controls.Contains(ControlFill))
			{
				return;
			}
            if (Clear)
            {
                ControlParent.Controls.Clear();
            }
			ControlParent.Controls.Add(ControlFill);
		}

		/// <summary>
		/// Created on the first LoadNoteUrl call and kept for later calls.
		/// </summary>
		private REXWebBrowser WB = null;
        /// <summary>
        /// Set after the form has grown for the toolbar once, so later SetupControl calls do not
        /// grow it again.
        /// </summary>
        private bool FormIncremented = false;
        private bool FormAutoSized = false;
	}
}
