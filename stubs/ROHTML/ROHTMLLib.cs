// Stands in for the COM interop library of the HTML report document server. Its GUIDs were generated
// for this stand-in; no such server is registered here, so creating a document fails.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ROHTMLLib
{
    [ComImport, Guid("D41AD2EF-A214-44D8-81FB-C1C491285228"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IXHTMLDocument
    {
        short Language { set; }
    }

    [ComImport, Guid("90A05D40-20B0-4547-9027-92F320164859"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IXHTMLElement
    {
    }

    [ComImport, Guid("34C923D0-2543-45CA-B5D3-AD6FFC743579"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IXHTMLTable
    {
    }

    [ComImport, Guid("16A2065B-1DA1-49A0-92EC-F79614EC1364"), ClassInterface(ClassInterfaceType.None)]
    public class XHTMLDocumentClass : IXHTMLDocument
    {
        public virtual extern short Language
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }
    }

    [ComImport, Guid("318E5A5C-4E89-42A1-BAD4-5765CB04DB04"), ClassInterface(ClassInterfaceType.None)]
    public class XHTMLElementClass : IXHTMLElement
    {
    }

    [ComImport, Guid("90DD5596-867F-4516-972B-FD81F323484C"), ClassInterface(ClassInterfaceType.None)]
    public class XHTMLTableClass : IXHTMLTable
    {
    }

    public static class HTML
    {
        public static class ROHTMLAccess
        {
            // Prepares a document object of the server for a new report; anything else is refused.
            public static void NewDocument(object document)
            {
                if (!(document is IXHTMLDocument))
                {
                    throw new ArgumentException("Not a document object of the HTML report server.", nameof(document));
                }
            }
        }
    }
}
