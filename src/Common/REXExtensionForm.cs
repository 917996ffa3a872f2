/*
 * Hosts an extension's control in MainPanel above a strip with the logo, the Help and About links
 * and the OK and Cancel buttons. OK goes through the overridable UserOkButtonClick to the
 * extension's UserOkClick, and Cancel closes the dialog as its CancelButton. The outcome is
 * written to ThisContext.Extension.Result when the form closes, and again each time DialogResult
 * is assigned through this class. The Tools checks search the control tree for the first enabled
 * control holding an invalid value, so callers can validate input before accepting.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace REX.Common
{
    /// <summary>
    /// Main window of an extension: the extension control is docked in MainPanel, below it sit the
    /// logo, the Help and About links and the OK and Cancel buttons. When the window closes, the
    /// outcome is recorded for the host in ThisContext.Extension.Result.
    /// </summary>
    public class REXExtensionForm : Form
    {
        public REXExtensionForm(REXExtension Extension)
        {
            REXExtension = Extension;
            InitializeComponent();
        }

        public REXExtension REXExtension { get; }

        public REXExtension OREXExtension
        {
            get { return REXExtension; }
        }

        public bool InputColorByExt { get; set; }

        public bool OutputColorByExt { get; set; }

        public virtual void UserOkButtonClick()
        {
            REXExtension.UserOkClick();
        }

        /// <summary>
        /// Subclasses override this; by default no file format is given.
        /// </summary>
        public virtual string GetSupportedFileFormat(bool Input)
        {
            return "";
        }

        // Each check returns true when an enabled control of its kind holds an invalid value; with
        // Focus set, that control gets the focus.
        public bool ToolsColorBox(bool Focus)
        {
            // A combo counts as a colour box only when its first item is a Color, and it is
            // invalid when its selection is not a Color, e.g. when nothing is selected.
            return Check(this, C => C is ComboBox B && B.Items.Count > 0 && B.Items[0] is Color && !(B.SelectedItem is Color), Focus);
        }

        public bool ToolsLabel(bool Focus)
        {
            return Check(this, C => C is Label && C.Text == "", Focus);
        }

        public bool ToolsTextBox(bool Focus)
        {
            return Check(this, C => C is TextBoxBase T && !T.ReadOnly && T.Text == "", Focus);
        }

        public bool ToolsRadioGroupBox(bool Focus)
        {
            return Check(this, C => C is GroupBox && C.Controls.OfType<RadioButton>().Any() && !C.Controls.OfType<RadioButton>().Any(R => R.Checked), Focus);
        }

        public bool ToolsCheckGroupBox(bool Focus)
        {
            return Check(this, C => C is GroupBox && C.Controls.OfType<CheckBox>().Any() && !C.Controls.OfType<CheckBox>().Any(R => R.Checked), Focus);
        }

        public bool ToolsComboBox(bool Focus)
        {
            // An editable combo with typed text passes even with SelectedIndex -1; only no
            // selection and empty text fails.
            return Check(this, C => C is ComboBox B && B.SelectedIndex < 0 && B.Text == "", Focus);
        }

        /// <summary>
        /// Depth-first in Controls order, with a parent tested before its children; a disabled
        /// control is skipped but its children are still searched. The search stops at the first
        /// hit, so only that control gets the focus.
        /// </summary>
        private bool Check(Control Parent, Predicate<Control> Invalid, bool Focus)
        {
            foreach (Control C in Parent.Controls)
            {
                if (C.Enabled && Invalid(C))
                {
                    if (Focus)
                        C.Focus();
                    return true;
                }
                if (Check(C, Invalid, Focus))
                    return true;
            }
            return false;
        }

        // Errors left by a run give Fail, a close with OK gives Ok, any other close Cancel.
        private void SetResult()
        {
            // Errors take precedence, so a run that left errors reports Fail even after OK.
            REXExtension.ThisContext.Extension.Result = REXExtension.System.SystemBase.Errors.Is ? Autodesk.REX.Framework.REXResultType.Fail :
                DialogResult == DialogResult.OK ? Autodesk.REX.Framework.REXResultType.Ok : Autodesk.REX.Framework.REXResultType.Cancel;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            SetResult();
            base.OnFormClosed(e);
        }

        // The extension sets DialogResult only after it closed the window (REXExtension.Close, by
        // the OK button or a host command), so the outcome is recorded again then.
        public new DialogResult DialogResult
        {
            get { return base.DialogResult; }
            // The base value is stored first so SetResult reads it. This setter hides
            // Form.DialogResult, so an assignment through a Form reference or by a button's own
            // DialogResult skips it and relies on OnFormClosed.
            set { base.DialogResult = value; SetResult(); }
        }

        private void ButtonOk_Click(object sender, EventArgs e)
        {
            UserOkButtonClick();
        }

        private void Help_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            REXExtension.System.Help();
        }

        private void About_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            REXExtension.System.About();
        }

        private Panel MainPanel;
        private Panel ButtonPanel;
        private PictureBox Logo;
        private LinkLabel Help;
        private LinkLabel About;
        private Button ButtonOk;
        private Button ButtonCancel;

        /// <summary>
        /// ButtonPanel is added after MainPanel, so it is docked first at the bottom and MainPanel
        /// fills the space left.
        /// </summary>
        private void InitializeComponent()
        {
            this.MainPanel = new System.Windows.Forms.Panel();
            this.ButtonPanel = new System.Windows.Forms.Panel();
            this.Logo = new System.Windows.Forms.PictureBox();
            this.Help = new System.Windows.Forms.LinkLabel();
            this.About = new System.Windows.Forms.LinkLabel();
            this.ButtonOk = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // MainPanel
            // 
            this.MainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainPanel.Location = new System.Drawing.Point(0, 0);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(480, 268);
            this.MainPanel.TabIndex = 0;
            // 
            // ButtonPanel
            // 
            this.ButtonPanel.Controls.Add(this.Logo);
            this.ButtonPanel.Controls.Add(this.Help);
            this.ButtonPanel.Controls.Add(this.About);
            this.ButtonPanel.Controls.Add(this.ButtonOk);
            this.ButtonPanel.Controls.Add(this.ButtonCancel);
            this.ButtonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.ButtonPanel.Location = new System.Drawing.Point(0, 268);
            this.ButtonPanel.Name = "ButtonPanel";
            this.ButtonPanel.Size = new System.Drawing.Size(480, 52);
            this.ButtonPanel.TabIndex = 1;
            // 
            // Logo
            // 
            this.Logo.Location = new System.Drawing.Point(10, 10);
            this.Logo.Name = "Logo";
            this.Logo.Size = new System.Drawing.Size(96, 32);
            this.Logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.Logo.TabStop = false;
            // 
            // Help
            // 
            this.Help.AutoSize = true;
            this.Help.Location = new System.Drawing.Point(116, 10);
            this.Help.Name = "Help";
            this.Help.TabIndex = 2;
            this.Help.TabStop = true;
            this.Help.Text = "Help";
            this.Help.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.Help_LinkClicked);
            // 
            // About
            // 
            this.About.AutoSize = true;
            this.About.Location = new System.Drawing.Point(116, 28);
            this.About.Name = "About";
            this.About.TabIndex = 3;
            this.About.TabStop = true;
            this.About.Text = "About";
            this.About.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.About_LinkClicked);
            // 
            // ButtonOk
            // 
            this.ButtonOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOk.Location = new System.Drawing.Point(312, 15);
            this.ButtonOk.Name = "ButtonOk";
            this.ButtonOk.Size = new System.Drawing.Size(75, 23);
            this.ButtonOk.TabIndex = 0;
            this.ButtonOk.Text = "OK";
            this.ButtonOk.Click += new System.EventHandler(this.ButtonOk_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(393, 15);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 1;
            this.ButtonCancel.Text = "Cancel";
            // 
            // REXExtensionForm
            // 
            this.AcceptButton = this.ButtonOk;
            this.CancelButton = this.ButtonCancel;
            this.ClientSize = new System.Drawing.Size(480, 320);
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.ButtonPanel);
            this.Name = "REXExtensionForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ButtonPanel.ResumeLayout(false);
            this.ButtonPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
