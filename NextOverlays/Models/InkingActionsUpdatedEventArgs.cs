/*
 * Event data that carries the current inking action counters to listeners.
 */
using System;

namespace NextOverlays.Models
{
    public class InkingActionsUpdatedEventArgs : EventArgs
    {
        public SyncInkingActionProps InkingActionProps { get; set; }
    }
}
