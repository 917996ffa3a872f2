/*
 * Main dialog of the extension. When OK is clicked and the extension is set to execute on OK, it
 * checks six kinds of controls and only passes the click on to the extension if none of the checks
 * reports a problem.
 */
using REX.Common;
using REX.BelveTro.Resources.Strings;

namespace REX.BelveTro.Resources.Dialogs
{
    public partial class MainForm : REX.Common.REXExtensionForm
    {
        public MainForm(REX.Common.REXExtension oREXExtension) :
            base(oREXExtension)
        {
            InitializeComponent();

            InputColorByExt = true;
            OutputColorByExt = true;
        }

        public override void UserOkButtonClick()
        {
            // If ExecuteWhenOkClicked is false, this override does nothing: no checks run and
            // UserOkClick is not called.
            if (REXExtension.ExecuteWhenOkClicked == true)
            {
                // All six checks run even after an earlier one fails, so every control type is
                // checked before a single message is shown. A true return from any Tools call
                // counts as a failure.
                bool bResult = true;

                if (ToolsColorBox(false) == true)
                {
                    bResult = false;
                }

                if (ToolsLabel(false) == true)
                {
                    bResult = false;
                }

                if (ToolsTextBox(false) == true)
                {
                    bResult = false;
                }

                if (ToolsRadioGroupBox(false) == true)
                {
                    bResult = false;
                }

                if (ToolsCheckGroupBox(false) == true)
                {
                    bResult = false;
                }

                if (ToolsComboBox(false) == true)
                {
                    bResult = false;
                }

                // On failure the user sees one information box with the error title and text taken
                // through OnGetText, and UserOkClick is not reached.
                if (!bResult)
                {
                    System.Windows.Forms.MessageBox.Show(OREXExtension.OnGetText("REX_ErrorMessageText"), OREXExtension.OnGetText("REX_ErrorMessageTitle"),
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    REXExtension.UserOkClick();
                }
            }
        }

        // return main supported format
        public override string GetSupportedFileFormat(bool Input)
        {
            // Only one file can be open at a time in Revit.
            // So we'll be able to run the extension only on active document.

            return "";
        }
    }
}
