// Stands in for the controls library's push button: a Button whose DescText is shown as a tooltip.
using System.Windows.Forms;

namespace REX.Controls.Forms
{
    public class CREXPushButton : Button
    {
        private readonly ToolTip tip = new ToolTip();

        public string DescText
        {
            get { return tip.GetToolTip(this); }
            set { tip.SetToolTip(this, value); }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tip.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
