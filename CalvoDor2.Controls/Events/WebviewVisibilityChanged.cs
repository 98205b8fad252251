/*
 * Event data telling handlers whether a web view is now visible.
 */
using System;

namespace CalvoDor2.Controls.Events
{
    public class WebviewVisibilityChanged : EventArgs
    {
        public bool IsVisible { get; set; }
    }
}
