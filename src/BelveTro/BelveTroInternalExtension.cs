/*
 * Exposes the BelveTro extension's public API. ExtensionAPI creates one ExtensionAPIAutomation,
 * bound to the same REXExtension, in its constructor and returns that instance from its Automation
 * property. Both classes reach the concrete BelveTro Extension by casting the extension reference
 * they inherit from REXExtensionObject.
 */
using System;

using System.Collections.Generic;
using System.Resources;
using System.Security.Permissions;

using REX.Common;

using REX.API;

namespace REX.BelveTro
{
    public class ExtensionAPIAutomation : REXExtensionObject, IAutomation
    {
        public ExtensionAPIAutomation(REXExtension Ext)
            : base(Ext)
        {
        }
        /// <summary>
        /// Casts the inherited extension to the BelveTro Extension type; the cast throws
        /// InvalidCastException if the object passed to the constructor was some other
        /// REXExtension.
        /// </summary>
        internal Extension ThisMainExtension
        {
            get
            {
                return (Extension)ThisExtension;
            }
        }

        public int Compare(object first_element, object second_element)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public int Execute(object element, string template)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool IsOwner(object element)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool IsValidTemplate(object element, string template)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public int Compare(REXElementData ElementData, REXElementData CmpElementData)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public REXElementData GetElementData(object Element)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        public bool IsValidTemplate(REXElementData ElementData, string Template)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// This public overload returns int, while the IAutomation overload with the same
        /// parameters returns List&lt;string&gt;; C# allows both only because the interface one
        /// below is implemented explicitly.
        /// </summary>
        public int Execute(List<object> Element , string Template ,bool Progress)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Explicit interface implementation: callers reach this only through an IAutomation
        /// reference, for example the value of ExtensionAPI.Automation, never through an
        /// ExtensionAPIAutomation-typed variable.
        /// </summary>
        List<string> IAutomation.Execute(List<object> Element, string Template, bool Progress)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        List<string> IAutomation.Execute(object Element, string Template)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }

    public class ExtensionAPI : REXExtensionObject, IExtensionAPI
    {
        private ExtensionAPIAutomation AutomationRef;

        public ExtensionAPI(REXExtension Ext)
            : base(Ext)
        {
            // Created once, from the same extension this object wraps, so every read of Automation
            // returns this same instance.
            AutomationRef = new ExtensionAPIAutomation(ThisExtension);
        }
        internal Extension ThisMainExtension
        {
            get
            {
                return (Extension)ThisExtension;
            }
        }
        public IAutomation Automation
        {
            get
            {
                return AutomationRef;
            }
        }
        public IReinforcement Reinforcement
        {
            get
            {
                return null;
            }
        }
    }
}
