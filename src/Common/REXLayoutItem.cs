/*
 * Describes one entry of a layout, either a group or a layout page, with its names, option bits,
 * image and the dialog and view controls shown for it. Every constructor chains down to the
 * eight-argument overload that takes an int ImageIndex. That overload sets the fields, marks the
 * item visible and records the controls' current sizes as defaults. The SetupOptions overloads
 * only cast the enum to long. Overloads taking an Image assign it after the chain returns, because
 * the innermost constructor sets LayoutImage to null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace REX.Common
{
    public class REXLayoutItem
    {
        public enum LayoutType
        {
            Group=1,
            Layout=2,
        }

        /// <summary>
        /// The initializer says false, but every constructor reaches the innermost one, which sets
        /// true, so each new item starts visible.
        /// </summary>
        public bool Visible = false;

        public string GroupName = null;

        public string Name = null;

        public string Description = null;

        /// <summary>
        /// Holds the option bits either directly or as REXUI.SetupOptions cast to long.
        /// </summary>
        public long Options = 0;

        /// <summary>
        /// Every public constructor except the innermost one ends up passing -1. For example, the
        /// four-argument form goes to the eight-argument form with 0L, null, null and -1. The
        /// initializer value of 0 is therefore always overwritten.
        /// </summary>
        public int ImageIndex = 0;

        public Image LayoutImage = null;

        public LayoutType Type = LayoutType.Group;

        public Control Dialog = null;
        public Control View = null;

        /// <summary>
        /// Captured once, in the constructor, from the controls' sizes at that moment. These stay
        /// Size.Empty when the control was null, and later resizing of the control does not change
        /// them.
        /// </summary>
        private System.Drawing.Size DefaultDialogSizeVal = System.Drawing.Size.Empty;
        private System.Drawing.Size DefaultViewSizeVal = System.Drawing.Size.Empty;

        /// <summary>
        /// Reset to 0 by the constructor, whatever value the initializer gives.
        /// </summary>
        public int ActiveTabPage = 0;

        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description)
            :
            this(Type, Name, GroupName, Description, 0L, null, null, -1)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, long Options)
            :
            this(Type, Name, GroupName, Description, Options, null)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, REXUI.SetupOptions Options)
            :
            this(Type, Name, GroupName, Description, (long)Options, null)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, long Options, Control Dialog)
            :
            this(Type, Name, GroupName, Description, Options, Dialog, null)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, REXUI.SetupOptions Options, Control Dialog)
            :
            this(Type, Name, GroupName, Description, (long)Options, Dialog)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, long Options, Control Dialog, Control View)
            :
            this(Type, Name, GroupName, Description, Options, Dialog, View, -1)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, REXUI.SetupOptions Options, Control Dialog, Control View)
            :
            this(Type, Name, GroupName, Description, (long)Options, Dialog, View)
        {
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, long Options, Control Dialog, Control View, Image LayoutImage)
            :
            this(Type, Name, GroupName, Description, Options, Dialog, View)
        {
            // Must come after the chained call, because that call leaves LayoutImage set to null.
            this.LayoutImage = LayoutImage;
        }
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, REXUI.SetupOptions Options, Control Dialog, Control View, Image LayoutImage)
            :
            this(Type, Name, GroupName, Description, (long)Options, Dialog, View)
        {
            this.LayoutImage = LayoutImage;
        }

        /// <summary>
        /// Because every constructor chains to the innermost one, this initializer runs once per
        /// instance, and each item gets its own empty list.
        /// </summary>
        public List<string> DisableCommands = new List<string>();

        /// <summary>
        /// constructor
        /// </summary>
        public REXLayoutItem(LayoutType Type, string Name, string GroupName, string Description, long Options, Control Dialog, Control View, int ImageIndex)
        {
            this.Name = Name;
            this.GroupName = GroupName;
            this.Description = Description;
            this.Options = Options;
            this.Dialog = Dialog;
            this.View = View;
            this.ImageIndex = ImageIndex;
            this.Type = Type;
            Visible = true;
            LayoutImage = null;

            // Reads Dialog.Size and View.Size as they are now, so a control should have its
            // intended size before it is passed in.
            if (this.Dialog != null) DefaultDialogSizeVal = this.Dialog.Size;
            if (this.View != null) DefaultViewSizeVal = this.View.Size;

            ActiveTabPage = 0;
        }

        public Size DefaultDialogSize
        {
            get { return DefaultDialogSizeVal; }
        }
        public Size DefaultViewSize
        {
            get { return DefaultViewSizeVal; }
        }
    }
}
