using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace REX.Common
{
    public static class REXUISupport
    {
        /// <summary>
        /// Inserts a new item right after the named one, which is searched in the drop-downs too:
        /// a menu item beside a menu item, a button otherwise. A name in HideCommands stays hidden.
        /// </summary>
        public static ToolStripItem AddToolStripItem(ToolStrip Strip, string AfterItemName, string ItemName, string Text, Image Image,
            bool Visible, bool Enabled, ToolStripItemDisplayStyle DisplayStyle, List<string> HideCommands)
        {
            ToolStripItem After = Find(Strip.Items, AfterItemName);
            ToolStripItem Item = After is ToolStripMenuItem ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton();
            Item.Name = ItemName;
            Item.Text = Text;
            Item.Image = Image;
            Item.DisplayStyle = DisplayStyle;
            Item.Enabled = Enabled;
            Item.Visible = Visible && !HideCommands.Contains(ItemName);
            After.Owner.Items.Insert(After.Owner.Items.IndexOf(After) + 1, Item);
            return Item;
        }

        // Items.Find(name, true) does not look into drop-downs under Mono.
        private static ToolStripItem Find(ToolStripItemCollection Items, string Name)
        {
            foreach (ToolStripItem Item in Items)
            {
                ToolStripItem Found = Item.Name == Name ? Item : Item is ToolStripDropDownItem ? Find(((ToolStripDropDownItem)Item).DropDownItems, Name) : null;
                if (Found != null)
                    return Found;
            }
            return null;
        }
    }
}
