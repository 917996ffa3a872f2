/*
 * Builds a layout control with a menu strip and a tool strip menu that offer the same file,
 * calculation and help commands, plus a tool bar with the main ones, a status strip, a toolbox and
 * tabs for the dialog, view and note panels. Command items call the extension's system, Run or
 * Close. Toolbox selections switch the extension's layout, asking the extension first and
 * reselecting the old item when it refuses. ToolsControl enables parts of the layout from an init
 * state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using REX.BelveTro.Resources.Other;
using REXCRexToolbox = REX.Controls.Forms.CREXToolbox;

namespace REX.Common
{
    /// <summary>
    /// Layout host of an extension: menu, tool strips, status bar, toolbox and the dialog, view and
    /// note containers that REXUI finds by name. The command items and the toolbox call the
    /// extension.
    /// </summary>
    public class REXExtensionControl : UserControl
    {
        private REXExtension ExtensionRef;
        /// <summary>
        /// Set while the toolbox reselects the previous item, so the select and deselect events
        /// this raises do not switch layouts again.
        /// </summary>
        private bool Restoring;

        public REXExtensionControl(REXExtension Extension)
        {
            ExtensionRef = Extension;
            InitializeComponent();
        }

        // Read by REXUI through reflection to find the image lists
        public System.ComponentModel.IContainer Components
        {
            get { return components; }
        }

        internal void ToolsControl(REXEnums.InitState State, bool Redraw)
        {
            // Each part is enabled only while its flag is true: the dialog container follows In,
            // the menus and tool bars follow Control, and the view and note containers follow Out.
            DialogContainer.Enabled = State.In;
            Menu.Enabled = ToolMenu.Enabled = ToolBar.Enabled = ToolBarInner.Enabled = State.Control;
            ViewContainer.Enabled = NoteContainer.Enabled = State.Out;
            if (Redraw)
                Refresh();
        }

        // The toolbox sends its item as sender. A layout the extension refuses is not activated
        // and the toolbox goes back to the current one.
        private void Toolbox_ItemSelected(object sender, EventArgs e)
        {
            REXLayout Layout = ExtensionRef.Layout;
            if (Restoring || Layout.DisableEvents)
                return;
            REXCRexToolbox.Toolbox.Item Item = (REXCRexToolbox.Toolbox.Item)sender;
            REXLayoutItem Old = Layout.Current, New = Layout.GetLayoutItem(Item);
            // The old layout is deactivated only when it differs from the new one, and the toolbox
            // marks the item before the new layout is activated.
            if (ExtensionRef.OnCanActivateLayout(New))
            {
                if (Old != null && Old != New)
                    ExtensionRef.OnActivateLayout(Old, false);
                Layout.ToolboxSelect(Item);
                ExtensionRef.OnActivateLayout(New, true);
            }
            else if (Old != null)
            {
                // Selecting the old item raises ItemSelected again, and Restoring makes that call
                // return at once; with no current layout nothing is reselected.
                Restoring = true;
                Layout.ToolboxGetItem(Old.Name).Select();
                Restoring = false;
            }
        }

        private void Toolbox_ItemDeselected(object sender, EventArgs e)
        {
            // Deselections raised while restoring are not passed to the layout.
            if (!Restoring)
                ExtensionRef.Layout.ToolboxDeSelect((REXCRexToolbox.Toolbox.Item)sender);
        }

        private void Open_Click(object sender, EventArgs e)
        {
            ExtensionRef.System.LoadFromFile(true);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            ExtensionRef.System.SaveToFile(false, true);
        }

        private void SaveAs_Click(object sender, EventArgs e)
        {
            ExtensionRef.System.SaveToFile(true);
        }

        private void Calc_Click(object sender, EventArgs e)
        {
            ExtensionRef.Run();
        }

        private void Help_Click(object sender, EventArgs e)
        {
            ExtensionRef.System.Help();
        }

        private void About_Click(object sender, EventArgs e)
        {
            ExtensionRef.System.About();
        }

        private void Close_Click(object sender, EventArgs e)
        {
            // Closing counts as Cancel, passing the force-hide setting of the extension context's
            // control.
            ExtensionRef.Close(DialogResult.Cancel, ExtensionRef.ExtensionContext.Control.ForceHideManager);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Builds a named item; buttons on the tool bar show their image only.
        private static T Item<T>(string Name, string Text, Image Image, EventHandler Click, params ToolStripItem[] Items) where T : ToolStripItem, new()
        {
            T Item = new T();
            Item.Name = Name;
            Item.Text = Text;
            Item.Image = Image;
            // Only tool bar buttons drop their text; menu items and drop-down buttons keep their
            // default display.
            if (Item is ToolStripButton)
                Item.DisplayStyle = ToolStripItemDisplayStyle.Image;
            // A null handler leaves the item with no click action, as for both Print items.
            if (Click != null)
                Item.Click += Click;
            // Sub-items are added only to drop-down items; any passed with another type are
            // dropped.
            if (Item is ToolStripDropDownItem)
                (Item as ToolStripDropDownItem).DropDownItems.AddRange(Items);
            return Item;
        }

        private System.ComponentModel.IContainer components;
        private ImageList ListImageListLarge;
        private ImageList ListImageListSmall;
        private MenuStrip Menu;
        private ToolStripContainer ToolStripContainer;
        private ToolStrip ToolMenu;
        private ToolStrip ToolBar;
        private StatusStrip Status;
        private SplitContainer VSplit;
        private REX.Controls.Forms.CREXToolbox.HostToolbox Toolbox;
        /// <summary>
        /// Protected so derived controls can add their own panel to its top half.
        /// </summary>
        protected SplitContainer HSplit;
        private ToolStripContainer ToolStripContainerInner;
        private ToolStrip ToolBarInner;
        private TabControl TabControl;
        private TabPage TabDialog;
        private TabPage TabView;
        private TabPage TabNote;
        private Panel DialogContainer;
        private Panel ViewContainer;
        private Panel NoteContainer;
        private WebBrowser NoteBrowser;

        /// <summary>
        /// The menu sits on top and the status strip at the bottom, with the tool strip container
        /// filling the space between. Inside it, the toolbox is on the left and the inner container
        /// with the tab control is in HSplit's top half; its bottom half is left empty.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ListImageListLarge = new System.Windows.Forms.ImageList(this.components);
            this.ListImageListSmall = new System.Windows.Forms.ImageList(this.components);
            this.Menu = new System.Windows.Forms.MenuStrip();
            this.ToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.ToolMenu = new System.Windows.Forms.ToolStrip();
            this.ToolBar = new System.Windows.Forms.ToolStrip();
            this.Status = new System.Windows.Forms.StatusStrip();
            this.VSplit = new System.Windows.Forms.SplitContainer();
            this.Toolbox = new REX.Controls.Forms.CREXToolbox.HostToolbox();
            this.HSplit = new System.Windows.Forms.SplitContainer();
            this.ToolStripContainerInner = new System.Windows.Forms.ToolStripContainer();
            this.ToolBarInner = new System.Windows.Forms.ToolStrip();
            this.TabControl = new System.Windows.Forms.TabControl();
            this.TabDialog = new System.Windows.Forms.TabPage();
            this.TabView = new System.Windows.Forms.TabPage();
            this.TabNote = new System.Windows.Forms.TabPage();
            this.DialogContainer = new System.Windows.Forms.Panel();
            this.ViewContainer = new System.Windows.Forms.Panel();
            this.NoteContainer = new System.Windows.Forms.Panel();
            this.NoteBrowser = new System.Windows.Forms.WebBrowser();
            this.ToolStripContainer.ContentPanel.SuspendLayout();
            this.ToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.ToolStripContainer.SuspendLayout();
            this.VSplit.Panel1.SuspendLayout();
            this.VSplit.Panel2.SuspendLayout();
            this.VSplit.SuspendLayout();
            this.HSplit.Panel1.SuspendLayout();
            this.HSplit.SuspendLayout();
            this.ToolStripContainerInner.ContentPanel.SuspendLayout();
            this.ToolStripContainerInner.TopToolStripPanel.SuspendLayout();
            this.ToolStripContainerInner.SuspendLayout();
            this.TabControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // ListImageListLarge
            // 
            this.ListImageListLarge.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ListImageListLarge.ImageSize = new System.Drawing.Size(32, 32);
            this.ListImageListLarge.Tag = "ListImageListLarge";
            // 
            // ListImageListSmall
            // 
            this.ListImageListSmall.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.ListImageListSmall.ImageSize = new System.Drawing.Size(16, 16);
            this.ListImageListSmall.Tag = "ListImageListSmall";
            // 
            // Menu
            // 
            this.Menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Item<ToolStripMenuItem>("MenuItemFile", "&File", null, null,
                Item<ToolStripMenuItem>("MenuItemOpen", "&Open...", Images.TOOLBAR_open, this.Open_Click),
                Item<ToolStripMenuItem>("MenuItemSave", "&Save", Images.TOOLBAR_save, this.Save_Click),
                Item<ToolStripMenuItem>("MenuItemSaveAs", "Save &As...", Images.TOOLBAR_save_as, this.SaveAs_Click),
                Item<ToolStripSeparator>("toolStripSeparator7", null, null, null),
                Item<ToolStripMenuItem>("MenuItemPrint", "&Print...", Images.TOOLBAR_print, null),
                Item<ToolStripSeparator>("toolStripSeparator8", null, null, null),
                Item<ToolStripMenuItem>("MenuItemClose", "&Close", Images.TOOLBAR_close, this.Close_Click)),
            Item<ToolStripMenuItem>("MenuItemCalculations", "&Calculations", null, null,
                Item<ToolStripMenuItem>("MenuItemCalc", "&Calculate", Images.TOOLBAR_calculate, this.Calc_Click)),
            Item<ToolStripMenuItem>("MenuItemHelp", "&Help", null, null,
                Item<ToolStripMenuItem>("MenuItemHelpIndex", "&Help", Images.TOOLBAR_help, this.Help_Click),
                Item<ToolStripSeparator>("toolStripSeparator9", null, null, null),
                Item<ToolStripMenuItem>("MenuItemAbout", "&About...", Images.TOOLBAR_info, this.About_Click))});
            this.Menu.Location = new System.Drawing.Point(0, 0);
            this.Menu.Name = "Menu";
            this.Menu.Size = new System.Drawing.Size(480, 24);
            this.Menu.TabIndex = 0;
            // 
            // ToolStripContainer
            // 
            this.ToolStripContainer.ContentPanel.Controls.Add(this.VSplit);
            this.ToolStripContainer.ContentPanel.Size = new System.Drawing.Size(480, 229);
            this.ToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ToolStripContainer.Location = new System.Drawing.Point(0, 24);
            this.ToolStripContainer.Name = "ToolStripContainer";
            this.ToolStripContainer.Size = new System.Drawing.Size(480, 254);
            this.ToolStripContainer.TabIndex = 1;
            this.ToolStripContainer.TopToolStripPanel.Controls.Add(this.ToolMenu);
            this.ToolStripContainer.TopToolStripPanel.Controls.Add(this.ToolBar);
            // 
            // ToolMenu
            // 
            this.ToolMenu.Dock = System.Windows.Forms.DockStyle.None;
            this.ToolMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Item<ToolStripDropDownButton>("ToolStripButtonFile", "File", null, null,
                Item<ToolStripMenuItem>("ToolStripMenuItemOpen", "&Open...", Images.TOOLBAR_open, this.Open_Click),
                Item<ToolStripMenuItem>("ToolStripMenuItemSave", "&Save", Images.TOOLBAR_save, this.Save_Click),
                Item<ToolStripMenuItem>("ToolStripMenuItemSaveAs", "Save &As...", Images.TOOLBAR_save_as, this.SaveAs_Click),
                Item<ToolStripSeparator>("ToolStripSeparatorBPrint", null, null, null),
                Item<ToolStripMenuItem>("ToolStripMenuItemPrint", "&Print...", Images.TOOLBAR_print, null),
                Item<ToolStripSeparator>("ToolStripSeparatorAPrint", null, null, null),
                Item<ToolStripMenuItem>("ToolStripMenuItemClose", "&Close", Images.TOOLBAR_close, this.Close_Click)),
            Item<ToolStripDropDownButton>("ToolStripButtonCalcDropDown", "Calculations", null, null,
                Item<ToolStripMenuItem>("ToolStripMenuItemCalc", "&Calculate", Images.TOOLBAR_calculate, this.Calc_Click)),
            Item<ToolStripDropDownButton>("ToolStripButtonHelpDropDown", "Help", null, null,
                Item<ToolStripMenuItem>("ToolStripMenuItemHelp", "&Help", Images.TOOLBAR_help, this.Help_Click),
                Item<ToolStripSeparator>("toolStripSeparator13", null, null, null),
                Item<ToolStripMenuItem>("ToolStripMenuItemAbout", "&About...", Images.TOOLBAR_info, this.About_Click))});
            this.ToolMenu.Location = new System.Drawing.Point(0, 0);
            this.ToolMenu.Name = "ToolMenu";
            this.ToolMenu.TabIndex = 0;
            // 
            // ToolBar
            // 
            this.ToolBar.Dock = System.Windows.Forms.DockStyle.None;
            this.ToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Item<ToolStripButton>("ToolStripButtonOpen", "Open", Images.TOOLBAR_open, this.Open_Click),
            Item<ToolStripButton>("ToolStripButtonSave", "Save", Images.TOOLBAR_save, this.Save_Click),
            Item<ToolStripSeparator>("ToolStripSeparatorBC", null, null, null),
            Item<ToolStripButton>("ToolStripButtonCalc", "Calculate", Images.TOOLBAR_calculate, this.Calc_Click),
            Item<ToolStripSeparator>("ToolStripSeparatorAC", null, null, null),
            Item<ToolStripButton>("ToolStripButtonHelp", "Help", Images.TOOLBAR_help, this.Help_Click)});
            this.ToolBar.Location = new System.Drawing.Point(160, 0);
            this.ToolBar.Name = "ToolBar";
            this.ToolBar.TabIndex = 1;
            // 
            // Status
            // 
            this.Status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            Item<ToolStripStatusLabel>("StatusHeaderLabel", null, null, null),
            Item<ToolStripProgressBar>("StatusProgress", null, null, null),
            Item<ToolStripStatusLabel>("StatusLabel", null, null, null)});
            this.Status.Location = new System.Drawing.Point(0, 278);
            this.Status.Name = "Status";
            this.Status.Size = new System.Drawing.Size(480, 22);
            this.Status.TabIndex = 2;
            // 
            // VSplit
            // 
            this.VSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.VSplit.Location = new System.Drawing.Point(0, 0);
            this.VSplit.Name = "VSplit";
            this.VSplit.Panel1.Controls.Add(this.Toolbox);
            this.VSplit.Panel2.Controls.Add(this.HSplit);
            this.VSplit.Size = new System.Drawing.Size(480, 229);
            this.VSplit.SplitterDistance = 150;
            this.VSplit.TabIndex = 0;
            // 
            // Toolbox
            // 
            this.Toolbox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Toolbox.Name = "Toolbox";
            this.Toolbox.TabIndex = 0;
            this.Toolbox.ItemSelected += new System.EventHandler(this.Toolbox_ItemSelected);
            this.Toolbox.ItemDeselected += new System.EventHandler(this.Toolbox_ItemDeselected);
            // 
            // HSplit
            // 
            this.HSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HSplit.Location = new System.Drawing.Point(0, 0);
            this.HSplit.Name = "HSplit";
            this.HSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.HSplit.Panel1.Controls.Add(this.ToolStripContainerInner);
            this.HSplit.Size = new System.Drawing.Size(326, 229);
            this.HSplit.SplitterDistance = 150;
            this.HSplit.TabIndex = 0;
            // 
            // ToolStripContainerInner
            // 
            this.ToolStripContainerInner.ContentPanel.Controls.Add(this.TabControl);
            this.ToolStripContainerInner.ContentPanel.Size = new System.Drawing.Size(326, 125);
            this.ToolStripContainerInner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ToolStripContainerInner.Location = new System.Drawing.Point(0, 0);
            this.ToolStripContainerInner.Name = "ToolStripContainerInner";
            this.ToolStripContainerInner.Size = new System.Drawing.Size(326, 150);
            this.ToolStripContainerInner.TabIndex = 0;
            this.ToolStripContainerInner.TopToolStripPanel.Controls.Add(this.ToolBarInner);
            // 
            // ToolBarInner
            // 
            this.ToolBarInner.Dock = System.Windows.Forms.DockStyle.None;
            this.ToolBarInner.Location = new System.Drawing.Point(0, 0);
            this.ToolBarInner.Name = "ToolBarInner";
            this.ToolBarInner.TabIndex = 0;
            // 
            // TabControl
            // 
            this.TabControl.Controls.Add(this.TabDialog);
            this.TabControl.Controls.Add(this.TabView);
            this.TabControl.Controls.Add(this.TabNote);
            this.TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TabControl.Location = new System.Drawing.Point(0, 0);
            this.TabControl.Name = "TabControl";
            this.TabControl.SelectedIndex = 0;
            this.TabControl.Size = new System.Drawing.Size(326, 125);
            this.TabControl.TabIndex = 0;
            // 
            // TabDialog
            // 
            this.TabDialog.Controls.Add(this.DialogContainer);
            this.TabDialog.Name = "TabDialog";
            this.TabDialog.Text = "Dialog";
            // 
            // TabView
            // 
            this.TabView.Controls.Add(this.ViewContainer);
            this.TabView.Name = "TabView";
            this.TabView.Text = "View";
            // 
            // TabNote
            // 
            this.TabNote.Controls.Add(this.NoteContainer);
            this.TabNote.Name = "TabNote";
            this.TabNote.Text = "Note";
            // 
            // DialogContainer
            // 
            this.DialogContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DialogContainer.Name = "DialogContainer";
            // 
            // ViewContainer
            // 
            this.ViewContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ViewContainer.Name = "ViewContainer";
            // 
            // NoteContainer
            // 
            this.NoteContainer.Controls.Add(this.NoteBrowser);
            this.NoteContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NoteContainer.Name = "NoteContainer";
            // 
            // NoteBrowser
            // 
            this.NoteBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.NoteBrowser.Name = "NoteBrowser";
            // 
            // REXExtensionControl
            // 
            this.Controls.Add(this.ToolStripContainer);
            this.Controls.Add(this.Menu);
            this.Controls.Add(this.Status);
            this.Name = "REXExtensionControl";
            this.Size = new System.Drawing.Size(480, 300);
            this.ToolStripContainer.ContentPanel.ResumeLayout(false);
            this.ToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.ToolStripContainer.TopToolStripPanel.PerformLayout();
            this.ToolStripContainer.ResumeLayout(false);
            this.ToolStripContainer.PerformLayout();
            this.VSplit.Panel1.ResumeLayout(false);
            this.VSplit.Panel2.ResumeLayout(false);
            this.VSplit.ResumeLayout(false);
            this.HSplit.Panel1.ResumeLayout(false);
            this.HSplit.ResumeLayout(false);
            this.ToolStripContainerInner.ContentPanel.ResumeLayout(false);
            this.ToolStripContainerInner.TopToolStripPanel.ResumeLayout(false);
            this.ToolStripContainerInner.TopToolStripPanel.PerformLayout();
            this.ToolStripContainerInner.ResumeLayout(false);
            this.ToolStripContainerInner.PerformLayout();
            this.TabControl.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
