namespace REX.BelveTro.Resources.Dialogs
{
    partial class MainControl
    {
        private System.Windows.Forms.Panel MainDialog;
        private REX.Controls.Forms.CREXLabel RemoveRevitParamsLabel;
        private REX.Controls.Forms.CREXPushButton ExtractButton;

        // The panel sits above the layout's dialog container, which the layout empties.
        private void InitializeComponent()
        {
            this.MainDialog = new System.Windows.Forms.Panel();
            this.RemoveRevitParamsLabel = new REX.Controls.Forms.CREXLabel();
            this.ExtractButton = new REX.Controls.Forms.CREXPushButton();
            this.MainDialog.SuspendLayout();
            this.SuspendLayout();
            // 
            // MainDialog
            // 
            this.MainDialog.Controls.Add(this.RemoveRevitParamsLabel);
            this.MainDialog.Controls.Add(this.ExtractButton);
            this.MainDialog.Dock = System.Windows.Forms.DockStyle.Top;
            this.MainDialog.Name = "MainDialog";
            this.MainDialog.Size = new System.Drawing.Size(460, 90);
            this.MainDialog.TabIndex = 0;
            // 
            // RemoveRevitParamsLabel
            // 
            this.RemoveRevitParamsLabel.Location = new System.Drawing.Point(12, 12);
            this.RemoveRevitParamsLabel.Name = "RemoveRevitParamsLabel";
            this.RemoveRevitParamsLabel.Size = new System.Drawing.Size(436, 32);
            this.RemoveRevitParamsLabel.TabIndex = 0;
            // 
            // ExtractButton
            // 
            this.ExtractButton.Location = new System.Drawing.Point(12, 52);
            this.ExtractButton.Name = "ExtractButton";
            this.ExtractButton.Size = new System.Drawing.Size(140, 23);
            this.ExtractButton.TabIndex = 1;
            // 
            // MainControl
            // 
            this.HSplit.Panel1.Controls.Add(this.MainDialog);
            this.Name = "MainControl";
            this.MainDialog.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
