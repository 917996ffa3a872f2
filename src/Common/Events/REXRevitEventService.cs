/*
 * Turns the host application's DocumentChanged event into REXEvent_Preferences on the extension.
 * Only that event type can be added. Detach removes the handler and clears the flag, so a later
 * request attaches it again.
 */
using Autodesk.REX.Framework;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace REX.Common.Events.Revit
{
    /// <summary>
    /// Raises the host's events as REXEvent on the extension: a changed document (its display
    /// unit system) becomes REXEvent_Preferences.
    /// </summary>
    public class REXRevitEventService : REXEventService
    {
        private UIApplication UIApp;
        private bool PreferencesAttached;

        public REXRevitEventService(UIApplication application, REXExtension extension)
            : base(extension)
        {
            UIApp = application;
        }

        public override bool AddEventOn(REXEventType eventType)
        {
            // Any other event type returns false and attaches nothing.
            if (eventType != REXEventType.REXEvent_Preferences)
                return false;

            // The flag keeps repeated requests from attaching the handler twice, which would raise
            // every change twice.
            if (!PreferencesAttached)
                UIApp.Application.DocumentChanged += OnDocumentChanged;
            PreferencesAttached = true;
            return true;
        }

        public void Detach()
        {
            if (PreferencesAttached)
                UIApp.Application.DocumentChanged -= OnDocumentChanged;
            PreferencesAttached = false;
        }

        private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Every document change is reported, whatever changed.
            RaiseEvent(new REXEvent { Event = REXEventType.REXEvent_Preferences });
        }
    }
}
