/*
 * Passes events to the owning extension's OnEvent through RaiseEvent while events are not frozen.
 * SuspendEvents sets that flag, ResumeEvents clears it, and subclasses implement AddEventOn for an
 * event type.
 */
using Autodesk.REX.Framework;
using REX.Common.Events;

namespace REX.Common.Events
{
    public abstract class REXEventService
    {
        protected REXExtension ThisExtension { get; set; }
        protected bool FreezeEvents { get; set; }

        public REXEventService(REXExtension ext)
        {
            ThisExtension = ext;
            FreezeEvents = false;
        }

        internal void RaiseEvent(REXEvent ev)
        {
            // Events raised while frozen are dropped rather than kept, so ResumeEvents does not
            // replay them.
            if (!FreezeEvents) ThisExtension.OnEvent(ref ev);
        }

        internal void SuspendEvents()
        {
            FreezeEvents = true;
        }

        internal void ResumeEvents()
        {
            FreezeEvents = false;
        }

        public abstract bool AddEventOn(REXEventType eventType);

    }
}
