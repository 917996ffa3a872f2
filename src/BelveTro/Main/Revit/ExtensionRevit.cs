using System;
using Autodesk.REX.Framework;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.Attributes;
using REX.Common;

namespace REX.BelveTro.Main.Revit
{
#pragma warning disable 67

    // Internal extension class
	internal class ExtensionRevit : Common.IREXExtension
	{
        // Reference to public extension class
        private Extension FExtension;
        
        // Constructor
        internal ExtensionRevit(Extension Extension)
        {
            // Holds the owning extension; every hook below is a no-op or returns a neutral value,
            // so the Extension defaults decide.
            FExtension = Extension;
        }

        // Extension initialization
        public bool OnInitialize()
        {
            return true;
        }

        // Create extension
        public void OnCreate()
        {

        }

        // Create dialogs
        public void OnCreateDialogs()
        {

        }

        // Create layout
        public void OnCreateLayout()
        {

        }

        // Set dialogs
        public void OnSetDialogs()
        {

        }

        // Set data to dialogs
        public void OnSetData()
        {

        }

        // Run extension
		public void OnRun()
		{
		}

        // Show results
        public void OnShowResults()
		{
		}

        // Allowance to close
        public bool OnCanClose()
        {
            return true;
        }

        // Allowance to close
        public bool OnCanClose(REX.Common.REXCanCloseType Type)
        {
			return true;
		}

        // Close
        public void OnClose()
        {
        }

        // Activate layout
        public void OnActivateLayout(REXLayoutItem LItem, bool Activate)
        {
		}

        // Error selected
        public void OnErrorSelected(Autodesk.REX.Framework.REXErrorsEventArgs e)
        {
		}

        // Preferences changed
        public void OnPreferencesChanged()
        {
        }

        // Return text
        public string OnGetText(string Name)
		{
            // null makes Extension.OnGetText fall back to its default resources.
            return null;
		}

        public object OnCommand(ref Autodesk.REX.Framework.REXCommand CommandStruct)
        {
			// null sends every command to the base class handler.
			return null;
		}

        // Called when the REXDialog object raise an event
        // returns event result or NULL
        public object OnEvent(ref REXEvent EventStruct)
        {
            return null;
        }

        // Allowance to Run
        public bool OnCanRun()
        {
            // Never vetoes a run or a close.
            return true;
		}

        // Update dialogs
        public void OnUpdateDialogs()
        {
        }

        // Data loading
        public bool OnDataLoad()
        {
            return true;
        }

        // Data loaded
        public void OnDataLoaded(bool Result)
        {
        }

        // Data saving
        public bool OnDataSave()
        {
            return true;
        }

        // Data saved
        public void OnDataSaved(bool Result)
        {
        }

        // Clear
        public bool OnClear(out bool Implemented)
        {
            Implemented = false;
            return true;
        }

        // Load template
        public bool OnLoadTemplate()
        {
            return true;
        }

        // Save template
        public bool OnSaveTemplate()
        {
            return true;
        }

    }
#pragma warning restore 67
}
