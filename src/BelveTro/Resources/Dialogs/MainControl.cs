/*
 * Creates the child controls, then sets the first texts through the base control.
 */
namespace REX.BelveTro.Resources.Dialogs
{
    public partial class MainControl
    {
        public MainControl(REX.Common.REXExtension ext)
            : base(ext)
        {
            InitializeComponent();
            SetTextsFirst();
        }
    }
}
