/*
 * Adds a straight line with a medium triangle arrowhead at its end to a PowerPoint slide. It works
 * from a live arrow host or a LineArrowJson model, then tags the line with the session and element
 * id.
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
    public static class PptLineArrowEx
    {

        public static void AddToSlide(this LineArrowResizeHost host, Slide slide, string sessionId)
        {
            float x1 = (float)host.FirstPoint.X;
            float y1 = (float)host.FirstPoint.Y;
            float x2 = (float)host.SecondPoint.X;
            float y2 = (float)host.SecondPoint.Y;

            var elemColor = (host.Stroke as SolidColorBrush)!.Color;

            // The host's two points are used directly as slide coordinates, and the second one is
            // the end that gets the arrowhead.
            var shape = slide.Shapes.AddLine(x1, y1, x2, y2);

            // A line has no interior, so its fill is switched off.
            shape.Fill.Visible = MsoTriState.msoFalse;

            shape.Line.Weight = (float)host.StrokeThickness;
            // Red, green and blue are reversed and alpha is masked off for PowerPoint's
            // red-in-low-byte RGB.
            shape.Line.ForeColor.RGB = Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF;
            shape.Line.EndArrowheadStyle = MsoArrowheadStyle.msoArrowheadTriangle;
            shape.Line.EndArrowheadLength = MsoArrowheadLength.msoArrowheadLengthMedium;

            shape.AddAnnotationsTag(sessionId, host.Id);
        }

        public static void AddToSlide(this LineArrowJson model, Slide slide, string sessionId)
        {

            var shape = slide.Shapes.AddLine(model.X1, model.Y1, model.X2, model.Y2);

            shape.Fill.Visible = MsoTriState.msoFalse;

            shape.Line.Weight = model.StrokeThickness;
            // The model colour is already a PowerPoint RGB integer and is assigned unchanged.
            shape.Line.ForeColor.RGB = model.StrokeColor;
            shape.Line.EndArrowheadStyle = MsoArrowheadStyle.msoArrowheadTriangle;
            shape.Line.EndArrowheadLength = MsoArrowheadLength.msoArrowheadLengthMedium;

            shape.AddAnnotationsTag(sessionId, model.Id);
        }
    }
}
