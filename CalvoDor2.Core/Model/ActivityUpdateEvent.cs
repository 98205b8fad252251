/*
 * Carries a change to a listener: the action asked for, whether submission closed, and which
 * property changed.
 */
using System;

namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// Arguments of Activity.ActivityUpdated.
    /// </summary>
    public class ActivityUpdateEvent : EventArgs
    {
        public ActivityUpdateAction Action { get; set; }

        public bool IsSubmissionClosed { get; set; }

        public ChangedProperty PropertyName { get; set; }
    }
}
