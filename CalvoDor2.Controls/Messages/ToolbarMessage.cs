/*
 * Carries a toolbar action plus the annotation and pen type it applies to.
 */
using System;

namespace CalvoDor2.Controls.Messages
{

    public class ToolbarMessage
    {
        public ToolbarAction Action { get; set; }
        public AnnotationType AnnotationType { get; set; }
        public PenType PenType { get; set; }
    }
}
