/*
 * Base for objects tied to one extension, giving them its application, context, product type and
 * standard run context. These properties are computed from the stored extension reference on each
 * access. When no extension is set, they fall back to null, iftRexNone or None.
 */
using System;
using Autodesk.REX.Framework;

namespace REX.Common
{
    public class REXExtensionObject : IREXThisExtension
    {
        private REXExtension ExtensionRef;
        /// <summary>
        /// The extension can be replaced later through ThisExtension, which changes what each
        /// derived property returns.
        /// </summary>
        public REXExtensionObject(REXExtension Extension)
        {
            ExtensionRef = Extension;
        }
        public REXExtension ThisExtension
        {
            get { return ExtensionRef; }
            set { ExtensionRef = value; }
        }
        public REXApplication ThisApplication
        {
            get
            {
                if (ExtensionRef != null)
                    return (ExtensionRef.ThisApplication);
                else
                    return (null);
            }
        }
        /// <summary>
        /// Context2 of the extension's application; ThisProduct and REXExtensionData rely on it.
        /// </summary>
        public REXContext ThisContext
        {
            get
            {
                if (ExtensionRef != null)
                    return (ExtensionRef.ThisApplication.Context2);
                else
                    return (null);
            }
        }
        public REXInterfaceType ThisProduct
        {
            get
            {
                if (ThisContext != null)
                    return (ThisContext.Product.Type);
                else
                    return (REXInterfaceType.iftRexNone);
            }
        }
        public REXExtensionContext.REXStandardRunContext ThisRunContext
        {
            get
            {
                if (this.ThisExtension != null)
                    return (this.ThisExtension.ExtensionContext.Control.StandardRunContext);
                else
                    return (REXExtensionContext.REXStandardRunContext.None);
            }
        }
    }
}
