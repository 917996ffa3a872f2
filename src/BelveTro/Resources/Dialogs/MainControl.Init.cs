using REX.Common;
using REX.BelveTro;
using REX.BelveTro.Resources.Strings;

namespace REX.BelveTro.Resources.Dialogs
{
    public partial class MainControl : REX.Common.REXExtensionControl
    {
        // This method set all REX dialogs into initial state.
        public void SetInitState()
        {
            // Input, control and output panels all start disabled; ToolsControl applies this state
            // to every tool at once.
            REX.Common.REXEnums.InitState oInitState = new REX.Common.REXEnums.InitState();

            oInitState.SetIn(false);
            oInitState.SetControl(false);
            oInitState.SetOut(false);

            ToolsControl(oInitState, false);
        }

        // This function set captions and hints for all tools (1)
        public void SetTextsFirst()
        {
            // Captions and descriptions come from the Texts resource class, so renaming a resource
            // key breaks these lines at compile time.
            RemoveRevitParamsLabel.Text = Texts.REX_Label1;
            RemoveRevitParamsLabel.DescText = Texts.REX_Label1_DescText;

            ExtractButton.Text = Texts.REX_PushButton1;
            ExtractButton.DescText = Texts.REX_PushButton1_DescText;
        }
    }
}
