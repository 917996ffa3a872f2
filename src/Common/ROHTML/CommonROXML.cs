/*
 * Three COM proxy wrappers for the ROHTMLLib document, element and table classes. Each constructor
 * creates its COM object at once, passing the coclass GUID in braced "B" form as both the x86 and
 * x64 class id, so the same class id is used whatever the process architecture.
 */
using ROHTMLLib;
namespace REX.Common.ROHTML
{
    internal class XHTMLDocumentClass : REXCOMProxyClass<IXHTMLDocument>
    {

        public XHTMLDocumentClass()
            : base()
        {
            Create(typeof(ROHTMLLib.XHTMLDocumentClass).GUID.ToString("B"), typeof(ROHTMLLib.XHTMLDocumentClass).GUID.ToString("B"));
        }
    }

    internal class XHTMLElementClass : REXCOMProxyClass<IXHTMLElement>
    {
        public XHTMLElementClass()
            : base()
        {
            Create(typeof(ROHTMLLib.XHTMLElementClass).GUID.ToString("B"), typeof(ROHTMLLib.XHTMLElementClass).GUID.ToString("B"));
        }
    }

    internal class XHTMLTableClass : REXCOMProxyClass<IXHTMLTable>
    {
        public XHTMLTableClass()
            : base()
        {
            Create(typeof(ROHTMLLib.XHTMLTableClass).GUID.ToString("B"), typeof(ROHTMLLib.XHTMLTableClass).GUID.ToString("B"));
        }
    }
}
