/*
 * Declares, as abstract members only, what a host must supply to store framework parameters for
 * its application and element types. This includes a setup step given the application and a
 * delegate for the extension name, and checks on the application, on elements and on the
 * selection. It also covers conversion between elements and integer ids, lookups of extension ids
 * from the selection or from an element, with variants that also hand back elements through ref
 * arguments, and reading and writing one value by REXParameter.ParameterType.
 */
using System.Collections.Generic;

namespace REX.Common.Parameters
{
    /// <summary>
    /// The host-specific part of the parameter storage.
    /// </summary>
    public abstract class REXAbstractParameters<TApplication, TElement>
    {
        /// <summary>
        /// The base holds no state, so the delegate and anything else Setup needs must be kept by
        /// the implementation.
        /// </summary>
        public abstract bool Setup(TApplication App, DelegateGetExtensionName GetExtensionName);
        public abstract bool Exists(TApplication App);
        public abstract bool ValidParameter(TElement Element, REXParameter.ParameterType ParameterType);
        public abstract bool Valid();
        public abstract TElement GetProjectElement();
        public abstract TElement GetElement(int Id);
        public abstract int GetElementId(TElement Element);
        public abstract bool Multiselection();
        public abstract bool Multiselection(bool HostsOnly);
        public abstract bool IsExtensionsData(TElement Element);
        public abstract bool NoSelection();
        public abstract string GetExtensionIdFromSelection();
        public abstract string GetExtensionIdFromSelection(ref TElement HostElementRet);
        public abstract string GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet);
        public abstract string GetExtensionIdFromElement(TElement Element, ref TElement HostElementRet, bool RecognizeHost);
        public abstract string[] GetExtensionsIdFromSelection();
        public abstract List<string> GetExtensionsListIdFromSelection(ref List<TElement> HostElementsRet);
        public abstract List<string> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet);
        public abstract List<string> GetExtensionsIdFromElement(TElement Element, ref List<TElement> HostElementsRet, bool RecognizeHost);
        /// <summary>
        /// The value is passed by reference, so an implementation can hand back a changed string
        /// along with its bool result.
        /// </summary>
        public abstract bool SetValue(TElement Element, REXParameter.ParameterType Type, ref string Value);
        public abstract string GetValue(TElement Element, REXParameter.ParameterType Type);
    }
}
