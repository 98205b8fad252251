/*
 * Draws an arrow host on a PowerPoint slide as a closed freeform polygon. The start point, five
 * segment points and the start point again become corner nodes. The shape then gets the host's
 * solid fill, no outline, the host's angle and its canvas position.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using NextOverlays.Annotations.Elements.Shapes;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.PptTags;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using Color = System.Drawing.Color;

namespace Overlays.Annotations.Elements.Shapes.PptConvert
{
    public static class PptArrowEx
    {

        public static void AddToSlide(this ArrowResizeHost host, Slide slide)
        {
            // Throws if Fill is not a SolidColorBrush, because the as-cast then gives null.
            var solidColor = (host.Fill as SolidColorBrush)!.Color;

            var freeform = slide.Shapes.BuildFreeform(MsoEditingType.msoEditingCorner, (float)host.StartPoint.X, (float)host.StartPoint.Y);

            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.Segment0.X, (float)host.Segment0.Y);
            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.Segment1.X, (float)host.Segment1.Y);
            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.Segment2.X, (float)host.Segment2.Y);
            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.Segment3.X, (float)host.Segment3.Y);
            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.Segment4.X, (float)host.Segment4.Y);

            // Repeating the start point closes the outline so it can be filled.
            freeform.AddNodes(MsoSegmentType.msoSegmentLine, MsoEditingType.msoEditingCorner, (float)host.StartPoint.X, (float)host.StartPoint.Y);
            var shape = freeform.ConvertToShape();

            // PowerPoint's RGB keeps red in the low byte, so the channels are passed reversed and
            // alpha is masked off: red (255,0,0) gives FromArgb(0,0,255), then ToArgb 0xFF0000FF,
            // then masked 0x0000FF.
            shape.Fill.ForeColor.RGB = Color.FromArgb(solidColor.B, solidColor.G, solidColor.R).ToArgb() & 0xFFFFFF;
            shape.Line.Visible = MsoTriState.msoFalse;
            shape.Rotation = (float)host.Angle;
            // Rotation is set first, and Left and Top then come from the host's InkCanvas attached
            // position.
            shape.Left = (float)InkCanvas.GetLeft(host);
           

            shape.Top = (float)InkCanvas.GetTop(host);
        }
    }
}
