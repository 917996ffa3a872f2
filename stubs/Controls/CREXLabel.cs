// Stands in for the controls library's label: a Label whose DescText is shown as a tooltip.
using System.Windows.Forms;

namespace REX.Controls.Forms
{
    public class CREXLabel : Label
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
