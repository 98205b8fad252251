/*
 * Adds an oval to a PowerPoint slide in one of two ways. It can start from a live ellipse host,
 * reading its canvas position, size, brushes and stroke, or from an EllipseJson model whose values
 * are passed as they are. Both paths set line weight and colour, then either a fill colour or a
 * hidden fill, and tag the shape with the session and element id last.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using NextOverlays.Annotations.Elements.Shapes;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.PptTags;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using Color = System.Drawing.Color;

namespace Overlays.Annotations.Elements.Shapes.PptConvert
{
    public static class PptEllipseEx
    {

        public static void AddToSlide(this EllipseResizeHost host, Slide slide, string sessionId)
        {
            float left = (float)InkCanvas.GetLeft(host);
            float top = (float)InkCanvas.GetTop(host);
            float width = (float)host.Width;
            float height = (float)host.Height;
            // Throws if Stroke is not a SolidColorBrush.
            var elemColor = (host.Stroke as SolidColorBrush)!.Color;

            var shape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, left, top, width, height);
            shape.Line.Weight = (float)host.StrokeThickness;
            // The channels go in as B,G,R and alpha is masked off to match PowerPoint's
            // red-in-low-byte RGB.
            shape.Line.ForeColor.RGB = Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF;

            // With no fill flag or no brush, the interior is hidden, leaving only the outline.
            if (host.IsFilled && host.Fill != null)
            {
                var fillColor = (host.Fill as SolidColorBrush)!.Color;
                shape.Fill.ForeColor.RGB = Color.FromArgb(fillColor.B, fillColor.G, fillColor.R).ToArgb() & 0xFFFFFF;
            }
            else
            {
                shape.Fill.Visible = MsoTriState.msoFalse;
            }

            

            shape.AddAnnotationsTag(sessionId, host.Id);
        }

        public static void AddToSlide(this EllipseJson model, Slide slide, string sessionId)
        {

            var shape = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeOval, model.Left, model.Top, model.Width, model.Height);
            shape.Line.Weight = model.StrokeThickness;
            // StrokeColor and FillColor must already be PowerPoint RGB integers, because no
            // conversion happens here.
            shape.Line.ForeColor.RGB = model.StrokeColor;

            if (model.IsFilled)
            {
                shape.Fill.ForeColor.RGB = model.FillColor;
            }
            else
            {
                shape.Fill.Visible = MsoTriState.msoFalse;
            }
           

            shape.AddAnnotationsTag(sessionId, model.Id);
        }
    }
}
