using System;
using System.Windows.Forms;
using System.Drawing;

namespace REX.Common.Engine.Controls
{
    /// <summary>
    /// GUI-Control based on System.Windows.Forms.ComboBox including Images
    /// </summary>
    class ComboBoxImage : ComboBox
    {
        /// <summary>
        /// The image list is created in the field initializer so its ImageSize can be read in
        /// OnDrawItem even before a list is assigned.
        /// </summary>
        ImageList imgs = new ImageList();

        /// <summary>
        /// OwnerDrawFixed sends every item through OnDrawItem. IntegralHeight is off so the
        /// drop-down height is not rounded to whole items.
        /// </summary>
        public ComboBoxImage()
        {
            base.DrawMode = DrawMode.OwnerDrawFixed;
            base.IntegralHeight = false;
        }

        /// <summary>
        /// Gets or sets the imagelist for this control
        /// </summary>
        public ImageList ImageList 
        {
            get
            {
                return imgs;
            }
            set
            {
                imgs = value;
            }
        }

        /// <summary>
        /// Text always starts one image width to the right, so rows with and without images line
        /// up.
        /// </summary>
        protected  override void OnDrawItem(DrawItemEventArgs e)
        {
            ImageComboItem item;
            Color forecolor;
            Font font;

            e.DrawBackground();
            // A negative index draws the edit area, which shows the control's current Text.
            if (e.Index < 0)
            {
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                    e.Graphics.DrawString(this.Text, e.Font, brush, e.Bounds.Left + imgs.ImageSize.Width, e.Bounds.Top);
            }
            else if (this.Items[e.Index].GetType() == typeof(ImageComboItem))
            {
                item = (ImageComboItem)this.Items[e.Index];
                // Transparent is the "not set" value and falls back to the default item colour.
                forecolor = item.ForeColor != Color.FromKnownColor(KnownColor.Transparent) ? item.ForeColor : e.ForeColor;
                font = item.Mark ? new Font(e.Font, FontStyle.Bold) : e.Font;

                // An item with an image shows the image in front of its text; with ImageIndex -1
                // only the text is drawn.
                if (item.ImageIndex != -1)
                {
                    this.ImageList.Draw(e.Graphics, e.Bounds.Left, e.Bounds.Top, item.ImageIndex);
                }
                using (SolidBrush brush = new SolidBrush(forecolor))
                    e.Graphics.DrawString(item.Text, font, brush, e.Bounds.Left + imgs.ImageSize.Width, e.Bounds.Top);
                // The bold font was made for this item alone.
                if (item.Mark)
                    font.Dispose();
            }
            else
            {
                // Items of any other type are drawn with ToString.
                using (SolidBrush brush = new SolidBrush(e.ForeColor))
                    e.Graphics.DrawString(this.Items[e.Index].ToString(), e.Font, brush, e.Bounds.Left + imgs.ImageSize.Width, e.Bounds.Top);
            }
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }


    /// <summary>
    /// Item used in the ComboBoxImage
    /// </summary>
    public class ImageComboItem
    {

        /// <summary>
        /// Transparent and -1 are the defaults the drawing code treats as "use the default colour"
        /// and "no image".
        /// </summary>
        private bool mark = false;
        private object tag = null;
        private Color forecolor = Color.FromKnownColor(KnownColor.Transparent);
        private string text = null;
        private int imageindex = -1;

        public ImageComboItem()
        {
        }

        public ImageComboItem(string Text)
        {
            this.text = Text;
        }

        /// <summary>
        /// An image-only item gets an empty string rather than null, so ToString returns text.
        /// </summary>
        public ImageComboItem(int ImageIndex)
        {
            this.text = "";
            this.imageindex = ImageIndex;
        }

        public ImageComboItem(string Text, int ImageIndex)
        {
            this.text = Text;
            this.imageindex = ImageIndex;
        }

        public ImageComboItem(string Text, int ImageIndex, bool Mark)
        {
            this.text = Text;
            this.imageindex = ImageIndex;
            this.mark = Mark;
        }

        public ImageComboItem(string Text, int ImageIndex, bool Mark, Color ForeColor)
        {
            this.text = Text;
            this.imageindex = ImageIndex;
            this.mark = Mark;
            this.forecolor = ForeColor;
        }

        public ImageComboItem(string Text, int ImageIndex, bool Mark, Color ForeColor, Object Tag)
        {
            this.text = Text;
            this.imageindex = ImageIndex;
            this.mark = Mark;
            this.forecolor = ForeColor;
            this.tag = Tag;
        }

        /// <summary>
        /// Gets or sets the foreground color of the items
        /// </summary>
        public Color ForeColor
        {
            get { return this.forecolor; }
            set { this.forecolor = value; }
        }

        /// <summary>
        /// Gets or sets the imageeindex of the items
        /// </summary>
        public int ImageIndex
        {
            get { return this.imageindex; }
            set { this.imageindex = value; }
        }
        
        /// <summary>
        /// Gets or sets if the font of the items is Bold
        /// </summary> 
        public bool Mark
        {
            get { return this.mark; }
            set { this.mark = value; }
        }

        /// <summary>
        /// Gets or sets the userdata of the items
        /// </summary>
        public object Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        /// <summary>
        /// Gets or sets the text of the items
        /// </summary>
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        /// <summary>
        /// Gets the text of the items
        /// </summary>
        public override string ToString()
        {
            return this.text;
        }
    }

}
