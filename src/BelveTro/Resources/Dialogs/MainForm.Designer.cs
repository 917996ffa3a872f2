namespace REX.BelveTro.Resources.Dialogs
{
    partial class MainForm
    {
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(460, 190);
            this.Name = "MainForm";
            this.ResumeLayout(false);
        }
    }
}
