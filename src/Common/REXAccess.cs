/*
 * Passes lifecycle calls to a keyed set of host access objects and combines what they return. The
 * constructor fills the dictionary with a single "Revit" entry. Initialize, Create, Update,
 * Destroy and Detach then run over every entry in dictionary order, and Event does the same for
 * REXAccessEvent values. Boolean results are combined with &=, which does not short-circuit, so
 * every entry is still called after one returns false. Success is reported only when all entries
 * succeed.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace REX.Common
{
    public class REXAccess : IREXExtensionAccess3
    {
        private REXApplication AppRef = null;
        /// <summary>
        /// The keys are compared case-sensitively, so Access("revit") finds nothing. The loops
        /// below enumerate this dictionary, so adding or removing an entry during one of them
        /// throws InvalidOperationException.
        /// </summary>
        private Dictionary<string, IREXExtensionAccess> interfaces = new Dictionary<string, IREXExtensionAccess>();

        public enum REXAccessEvent
        {
            LoadRegionalSettings,
            SaveRegionalSettings,
            LoadJournalingData,
            SaveJournalingData,
        }

        public REXAccess(REXApplication App)
        {
            AppRef = App;

            // The only entry created here; further entries can only arrive through the Interfaces
            // property.
            interfaces.Add("Revit", new REXRevitAccess(AppRef));
        }

        #region Public methods
        public bool Event(REXAccessEvent Ev)
        {
            bool iresult = true;

            foreach (string key in interfaces.Keys)
            {
                // Entries that do not implement IREXExtensionAccess2 are skipped, and the result
                // then stays true. With no such entries, the method returns true.
                IREXExtensionAccess2 exa = interfaces[key] as IREXExtensionAccess2;
                if (exa != null)
                {
                    iresult &= exa.Event(Ev);
                }
            }

            return iresult;
        }

        #region IREXExtensionAccess Members
        public void Initialize()
        {
            foreach (string key in interfaces.Keys)
            {
                interfaces[key].Initialize();
            }
        }
        public bool Create()
        {
            bool iresult = true;
            foreach (string key in interfaces.Keys)
            {
                iresult &= interfaces[key].Create();
            }
            return iresult;
        }
        public void Update()
        {
            foreach (string key in interfaces.Keys)
            {
                interfaces[key].Update();
            }
        }
        public bool Destroy()
        {
            bool iresult = true;
            foreach (string key in interfaces.Keys)
            {
                iresult &= interfaces[key].Destroy();
            }
            return iresult;
        }
        public void Detach()
        {
            foreach (string key in interfaces.Keys)
            {
                // Only entries that implement IREXExtensionAccess3 take part; the rest are left
                // attached.
                IREXExtensionAccess3 exa3 = interfaces[key] as IREXExtensionAccess3;
                if (exa3 != null)
                {
                    exa3.Detach();
                }
            }
        }

        #endregion

        #region IREXAccess Members
        public IREXExtensionAccess Access(string Interface)
        {
            // An unknown key yields null instead of throwing, so callers must check the result.
            if (interfaces.ContainsKey(Interface) == true)
            {
                return interfaces[Interface];
            }
            return null;
        }
        /// <summary>
        /// Returns the live dictionary rather than a copy, so changes made through it affect every
        /// later loop in this class.
        /// </summary>
        public Dictionary<string, IREXExtensionAccess> Interfaces
        {
            get { return interfaces; }
        }
        #endregion

        #endregion
    }
}
