using System;
using System.Windows.Forms;

namespace REX.Common
{
    /// <summary>
    /// A window handle given as an IWin32Window, e.g. as the owner of a dialog.
    /// </summary>
    public class HWnd : IWin32Window
    {
        public HWnd(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}

namespace REX.Common.Serialization
{
    /// <summary>
    /// Marks a field that is kept out of serialization.
    /// </summary>
    public class REXDisableSerializationAttribute : Attribute
    {
    }
}

// Namespaces named only by a using.
namespace REX.Common.Log { }
namespace REX.Common.Revit.Utility { }
namespace REX.Common.Revit.Transactions { }
