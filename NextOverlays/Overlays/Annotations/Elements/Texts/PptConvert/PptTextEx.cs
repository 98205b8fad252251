/*
 * Exports text annotations to PowerPoint as horizontal text boxes, either from a live
 * TextResizeHost control or from a stored TextJson model. Both overloads follow the same order:
 * create the text box at the element's position and size, stop if no shape comes back, set the
 * text, then font size, name and colour, word wrap, four equal margins, an optional fill, and
 * finally tag the shape with the session id and element id. Every COM step goes through
 * ComSafeExecutor.Execute with its own label and a guard delegate. The host overload turns WPF
 * colours into PowerPoint's BGR integers, while the model overload passes its stored integers
 * through unchanged.
 */
using System.Windows.Controls;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Texts.JsonModels;
using NextOverlays.PptTags;
using Color = System.Windows.Media.Color;

namespace Overlays.Annotations.Elements.Texts.PptConvert
{
    /// <summary>
    /// Extensions for converting text elements to PowerPoint slides.
    /// </summary>
    public static class PptTextEx
    {
        /// <summary>
        /// Adds the TextResizeHost to the PowerPoint slide.
        /// </summary>
        public static void AddToSlide(this TextResizeHost host, Slide slide, string sessionId)
        {
            // Position comes from the InkCanvas Left and Top attached properties, so the host is
            // expected to sit on an InkCanvas; the WPF values are passed to AddTextbox without any
            // unit scaling.
            float left = (float)InkCanvas.GetLeft(host);
            float top = (float)InkCanvas.GetTop(host);
            // ActualWidth and ActualHeight are the rendered size, so they are zero before the host
            // has been through layout, which would give a zero-sized text box.
            float width = (float)host.ActualWidth;
            float height = (float)host.ActualHeight;

            // Stroke must be a SolidColorBrush: the as-cast yields null for any other brush, and
            // reading Color from it then throws before any shape is created.
            Color elemColor = (host.Stroke as System.Windows.Media.SolidColorBrush).Color;

            // Create a text box on Slide.
            Microsoft.Office.Interop.PowerPoint.Shape textBoxShape =
                ComSafeExecutor.Execute(
                    () => slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, left, top, width, height),
                    () => null,
                    "Slide.Shapes.AddTextbox (TextResizeHost.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => slide != null && slide.Shapes != null);
            // Without a shape none of the later steps can run, so the whole export stops here and
            // nothing else is written to the slide.
            if (textBoxShape == null)
                return;

            // The text is set before the font settings so that size, name and colour, which are
            // applied to TextFrame2.TextRange, cover all the characters just written.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Text = host.Text,
                () => { },
                "TextFrame2.TextRange.Text (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // The WPF font size is only cast to float and used as the PowerPoint point size, with
            // no conversion between the two units.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Size = (float)host.FontSize,
                () => { },
                "TextRange.Font.Size (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // FontFamily.ToString returns the family's source string, so a composite family such
            // as a comma-separated fallback list is passed through as the font name exactly as
            // written.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Name = host.FontFamily.ToString(),
                () => { },
                "TextRange.Font.Name (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // PowerPoint reads RGB as 0x00BBGGRR, so the WPF colour is passed with red and blue
            // swapped into FromArgb, and the alpha byte ToArgb sets is masked off. Example: pure
            // red (R=255, G=0, B=0) becomes 0x0000FF.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Fill.ForeColor.RGB = System.Drawing.Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF,
                () => { },
                "TextRange.Font.Fill.ForeColor.RGB (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // Word wrap keeps long text breaking inside the width taken from ActualWidth instead
            // of widening the box.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.WordWrap = MsoTriState.msoTrue,
                () => { },
                "TextFrame2.WordWrap (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // The same TextPadding value is used for all four margins so the inset around the text
            // matches the padding on every side.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginLeft = (float)host.TextPadding,
                () => { },
                "TextFrame2.MarginLeft (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginTop = (float)host.TextPadding,
                () => { },
                "TextFrame2.MarginTop (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginRight = (float)host.TextPadding,
                () => { },
                "TextFrame2.MarginRight (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginBottom = (float)host.TextPadding,
                () => { },
                "TextFrame2.MarginBottom (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // Both IsFilled and a non-null Fill are required; otherwise the text box's fill stays
            // hidden.
            if (host.IsFilled && host.Fill != null)
            {
                // Fill must also be a SolidColorBrush; any other brush type leaves fillColor
                // unreadable and the cast result null.
                Color fillColor = (host.Fill as System.Windows.Media.SolidColorBrush).Color;
                // Same red/blue swap as the font colour, so PowerPoint's BGR layout shows the WPF
                // fill colour unchanged. A solid fill shows its fore colour.
                ComSafeExecutor.Execute(
                    () => textBoxShape.Fill.ForeColor.RGB = System.Drawing.Color.FromArgb(fillColor.B, fillColor.G, fillColor.R).ToArgb() & 0xFFFFFF,
                    () => { },
                    "Shape.Fill.ForeColor.RGB (TextResizeHost.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => textBoxShape != null);

                // A new text box's fill starts hidden.
                ComSafeExecutor.Execute(
                    () => textBoxShape.Fill.Visible = MsoTriState.msoTrue,
                    () => { },
                    "Shape.Fill.Visible (TextResizeHost.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => textBoxShape != null);
            }

            // Tagging comes last, after all content and formatting, and links the shape to this
            // sessionId and the host's Id.
            ComSafeExecutor.Execute(
                () => textBoxShape.AddAnnotationsTag(sessionId, host.Id),
                () => { },
                "AddAnnotationsTag (TextResizeHost.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);
        }

        /// <summary>
        /// Adds the TextJson model to the PowerPoint slide.
        /// </summary>
        public static void AddToSlide(this TextJson model, Slide slide, string sessionId)
        {
            // Create a text box on Slide.
            Microsoft.Office.Interop.PowerPoint.Shape textBoxShape =
                ComSafeExecutor.Execute(
                    () => slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, model.Left, model.Top, model.Width, model.Height),
                    () => null,
                    "Slide.Shapes.AddTextbox (TextJson.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => slide != null && slide.Shapes != null);
            // Same early exit as the host overload: no shape means no text, formatting, fill or
            // tag is attempted.
            if (textBoxShape == null)
                return;

            // This overload mirrors the host overload step for step, but every value is read from
            // the model, which already holds position, size, font size and padding as numbers
            // ready for PowerPoint.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Text = model.Text,
                () => { },
                "TextFrame2.TextRange.Text (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Size = model.FontSize,
                () => { },
                "TextRange.Font.Size (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // FontName is used as stored, with no lookup or fallback if the font is missing on the
            // machine.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Name = model.FontName,
                () => { },
                "TextRange.Font.Name (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // StrokeColor is assigned without the red and blue swap used for the host, so the
            // model must already hold it in PowerPoint's 0x00BBGGRR layout; for example, red has
            // to be stored as 0x0000FF.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.TextRange.Font.Fill.ForeColor.RGB = model.StrokeColor,
                () => { },
                "TextRange.Font.Fill.ForeColor.RGB (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // Wrapping keeps the text inside model.Width, matching the host export.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.WordWrap = MsoTriState.msoTrue,
                () => { },
                "TextFrame2.WordWrap (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // model.TextPadding is applied to all four margins, as in the host overload.
            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginLeft = model.TextPadding,
                () => { },
                "TextFrame2.MarginLeft (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginTop = model.TextPadding,
                () => { },
                "TextFrame2.MarginTop (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginRight = model.TextPadding,
                () => { },
                "TextFrame2.MarginRight (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            ComSafeExecutor.Execute(
                () => textBoxShape.TextFrame2.MarginBottom = model.TextPadding,
                () => { },
                "TextFrame2.MarginBottom (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);

            // Only the IsFilled flag gates the fill here; unlike the host path there is no brush
            // object to check, and FillColor is expected in the same BGR layout as StrokeColor.
            if (model.IsFilled)
            {
                // A solid fill shows its fore colour, and a new text box's fill starts hidden.
                ComSafeExecutor.Execute(
                    () => textBoxShape.Fill.ForeColor.RGB = model.FillColor,
                    () => { },
                    "Shape.Fill.ForeColor.RGB (TextJson.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => textBoxShape != null);

                ComSafeExecutor.Execute(
                    () => textBoxShape.Fill.Visible = MsoTriState.msoTrue,
                    () => { },
                    "Shape.Fill.Visible (TextJson.AddToSlide)",
                    PptMode.SlideShow, CpModule.Annotations, 1, 200,
                    () => textBoxShape != null);
            }

            // The shape is tagged with sessionId and model.Id as the final step, in the same way
            // as a shape exported from a live host.
            ComSafeExecutor.Execute(
                () => textBoxShape.AddAnnotationsTag(sessionId, model.Id),
                () => { },
                "AddAnnotationsTag (TextJson.AddToSlide)",
                PptMode.SlideShow, CpModule.Annotations, 1, 200,
                () => textBoxShape != null);
        }
    }
}
