/*
 * Adds a rectangle autoshape to a PowerPoint slide from a live rectangle host or a RectangleJson
 * model. Every COM call goes through ComSafeExecutor.Execute with one retry, a 200 ms delay and a
 * fallback. Shape creation gates the rest, and a null result ends the method. Line weight and
 * colour come next, then either a fill colour or a hidden fill depending on the fill flag, and the
 * session tag last.
 */
using System.Drawing;
using System.Windows.Controls;
using System.Windows.Media;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.PptTags;
using Color = System.Drawing.Color;

namespace Overlays.Annotations.Elements.Shapes.PptConvert
{
    public static class PptRectangleEx
    {

        public static void AddToSlide(this RectangleResizeHost host, Slide slide, string sessionId)
        {
            // Position comes from the InkCanvas attached Left and Top, and size from the host's
            // Width and Height. All of these are read on the WPF side before any COM work.
            float left = (float)InkCanvas.GetLeft(host);
            float top = (float)InkCanvas.GetTop(host);
            float width = (float)host.Width;
            float height = (float)host.Height;
            // Throws if Stroke is not a SolidColorBrush.
            var elemColor = (host.Stroke as SolidColorBrush)!.Color;

            

            // The fallback returns null, and shouldContinue checks that the slide and its Shapes
            // are present.
            var rectShape = ComSafeExecutor.Execute(
             () => slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, left, top, width, height),
             onRetryFailed: () => null,
             featureName: "Slide.Shapes.AddShape Rectangle (RectangleResizeHost.AddToSlide)",
             mode: PptMode.Slideshow, module: CpModule.Draw,
             maxRetries: 1, delayMs: 200,
             shouldContinue: () => slide != null && slide.Shapes != null);

            // No shape means nothing to style or tag.
            if (rectShape == null) return;

            // Each styling step passes an empty fallback, so a step that falls back leaves nothing
            // in its place.
            ComSafeExecutor.Execute(
                () => rectShape.Line.Weight = (float)host.StrokeThickness,
                onRetryFailed: () => { },
                featureName: "Shape.Line.Weight (RectangleResizeHost.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);

            // Reversing to B,G,R and masking alpha yields PowerPoint's red-in-low-byte RGB. For
            // example, WPF (255,255,0) becomes FromArgb(0,255,255), then masked 0x00FFFF.
            ComSafeExecutor.Execute(
                () => rectShape.Line.ForeColor.RGB = Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF,
                onRetryFailed: () => { },
                featureName: "Shape.Line.ForeColor.RGB (RectangleResizeHost.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);

            // The fill colour is applied only when the flag is set and a brush exists. Otherwise
            // the interior is hidden so only the outline shows.
            if (host.IsFilled && host.Fill != null)
            {
                // A Fill brush that is not a SolidColorBrush throws here.
                var fillColor = (host.Fill as SolidColorBrush)!.Color;
                ComSafeExecutor.Execute(
                    () => rectShape.Fill.ForeColor.RGB = Color.FromArgb(fillColor.B, fillColor.G, fillColor.R).ToArgb() & 0xFFFFFF,
                    onRetryFailed: () => { },
                    featureName: "Shape.Fill.ForeColor.RGB (RectangleResizeHost.AddToSlide)",
                    mode: PptMode.Slideshow, module: CpModule.Draw,
                    maxRetries: 1, delayMs: 200,
                    shouldContinue: () => rectShape != null);
            }
            else
            {
                ComSafeExecutor.Execute(
                    () => rectShape.Fill.Visible = MsoTriState.msoFalse,
                    onRetryFailed: () => { },
                    featureName: "Shape.Fill.Visible (RectangleResizeHost.AddToSlide)",
                    mode: PptMode.Slideshow, module: CpModule.Draw,
                    maxRetries: 1, delayMs: 200,
                    shouldContinue: () => rectShape != null);
            }

            // Tagging last links the finished shape to the session and the host Id.
            ComSafeExecutor.Execute(
                () => rectShape.AddAnnotationsTag(sessionId, host.Id),
                onRetryFailed: () => { },
                featureName: "AddAnnotationsTag (RectangleResizeHost.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);
        }

        /// <summary>
        /// Follows the same order as the host overload, but the model's position, size, weight and
        /// colours are used unconverted.
        /// </summary>
        public static void AddToSlide(this RectangleJson model, Slide slide, string sessionId)
        {

            var rectShape = ComSafeExecutor.Execute(
                () => slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, model.Left, model.Top, model.Width, model.Height),
                onRetryFailed: () => null,
                featureName: "Slide.Shapes.AddShape Rectangle (RectangleJson.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => slide != null && slide.Shapes != null);

            if (rectShape == null) return;

            ComSafeExecutor.Execute(
                () => rectShape.Line.Weight = model.StrokeThickness,
                onRetryFailed: () => { },
                featureName: "Shape.Line.Weight (RectangleJson.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);

            // StrokeColor must already be a PowerPoint RGB integer.
            ComSafeExecutor.Execute(
                () => rectShape.Line.ForeColor.RGB = model.StrokeColor,
                onRetryFailed: () => { },
                featureName: "Shape.Line.ForeColor.RGB (RectangleJson.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);

            // Only the IsFilled flag decides here, and FillColor is used as stored, with no brush
            // to check.
            if (model.IsFilled)
            {
                ComSafeExecutor.Execute(
                    () => rectShape.Fill.ForeColor.RGB = model.FillColor,
                    onRetryFailed: () => { },
                    featureName: "Shape.Fill.ForeColor.RGB (RectangleJson.AddToSlide)",
                    mode: PptMode.Slideshow, module: CpModule.Draw,
                    maxRetries: 1, delayMs: 200,
                    shouldContinue: () => rectShape != null);
            }
            else
            {
                // Hiding the fill leaves an outline-only rectangle.
                ComSafeExecutor.Execute(
                    () => rectShape.Fill.Visible = MsoTriState.msoFalse,
                    onRetryFailed: () => { },
                    featureName: "Shape.Fill.Visible (RectangleJson.AddToSlide)",
                    mode: PptMode.Slideshow, module: CpModule.Draw,
                    maxRetries: 1, delayMs: 200,
                    shouldContinue: () => rectShape != null);
            }

            // Tags the shape with the session and the model's Id.
            ComSafeExecutor.Execute(
                () => rectShape.AddAnnotationsTag(sessionId, model.Id),
                onRetryFailed: () => { },
                featureName: "AddAnnotationsTag (RectangleJson.AddToSlide)",
                mode: PptMode.Slideshow, module: CpModule.Draw,
                maxRetries: 1, delayMs: 200,
                shouldContinue: () => rectShape != null);
        }
    }
}
