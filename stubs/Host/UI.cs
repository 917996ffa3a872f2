// Stands in for the host CAD application's user-interface and command API (Autodesk.Revit.UI, .Attributes).
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Succeeded,
        Cancelled,
        Failed
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
        public IDictionary<string, string> JournalData { get; } = new Dictionary<string, string>();
    }

    public class UIApplication
    {
        public UIApplication(Application application)
        {
            Application = application;
        }

        public Application Application { get; }

        // Kept in the session: null while no document is active.
        public UIDocument ActiveUIDocument
        {
            get { return Application.ActiveUIDocument; }
            // This setter exists only in this stub. In the Revit API,
            // UIApplication.ActiveUIDocument is read-only.
            set { Application.ActiveUIDocument = value; }
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        internal Selection()
        {
        }

        public ElementSet Elements { get; } = new ElementSet();
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class DocumentChangedEventArgs : EventArgs
    {
        internal DocumentChangedEventArgs(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Automatic
    }

    public enum RegenerationOption
    {
        Manual
    }

    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is thrown away here. Revit's TransactionAttribute keeps it in its Mode
        /// property.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }

    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
        }
    }
}
