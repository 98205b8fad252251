/*
 * Adds a plain line to a PowerPoint slide from a live line host or a LineJson model. Each COM call
 * is wrapped in ComSafeExecutor.Execute with one retry, a 200 ms delay, a shouldContinue check and
 * a fallback. Creating the line comes first, and its result gates everything else. Fill, weight,
 * colour and the session tag are then set in separate calls, each labelled with its own
 * featureName under the Slideshow mode and Draw module.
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
    public static class PptLineEx
    {

        public static void AddToSlide(this LineResizeHost host, Slide slide, string sessionId)
        {
            float x1 = (float)host.FirstPoint.X;
            float y1 = (float)host.FirstPoint.Y;
            float x2 = (float)host.SecondPoint.X;
            float y2 = (float)host.SecondPoint.Y;

            // The colour is read from the WPF brush before any COM call, and a Stroke that is not
            // a SolidColorBrush throws here.
            var elemColor = (host.Stroke as SolidColorBrush)!.Color;

            // The fallback yields null, and shouldContinue requires the slide and its Shapes
            // collection to be present.
            var lineShape = ComSafeExecutor.Execute(
                () => slide.Shapes.AddLine(x1, y1, x2, y2),
                onRetryFailed: () => null,
                featureName: "Slide.Shapes.AddLine (LineResizeHost.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => slide != null && slide.Shapes != null
            );
            // Without a shape there is nothing to style or tag, so the method ends.
            if (lineShape == null) return;

            // Each later step passes an empty fallback, so nothing replaces a property whose call
            // falls back.
            ComSafeExecutor.Execute(
                () => lineShape.Fill.Visible = MsoTriState.msoFalse,
                onRetryFailed: () => { },
                featureName: "Shape.Fill.Visible (LineResizeHost.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            ComSafeExecutor.Execute(
                () => lineShape.Line.Weight = (float)host.StrokeThickness,
                onRetryFailed: () => { },
                featureName: "Shape.Line.Weight (LineResizeHost.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            // The channels are passed as B,G,R and alpha is masked off. For example, a WPF colour
            // of (0,128,255) gives FromArgb(255,128,0), then ToArgb 0xFFFF8000, then masked
            // 0xFF8000, which is PowerPoint's red-in-low-byte form.
            ComSafeExecutor.Execute(
                () => lineShape.Line.ForeColor.RGB = Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF,
                onRetryFailed: () => { },
                featureName: "Shape.Line.ForeColor.RGB (LineResizeHost.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            // Tagging runs last, so the tag is added only after the styling calls.
            ComSafeExecutor.Execute(
                () => lineShape.AddAnnotationsTag(sessionId, host.Id),
                onRetryFailed: () => { },
                featureName: "AddAnnotationsTag (LineResizeHost.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );
        }

      

        /// <summary>
        /// Follows the same sequence as the host overload, with coordinates, weight and colour
        /// taken from the model unconverted.
        /// </summary>
        public static void AddToSlide(this LineJson model, Slide slide, string sessionId)
        {
            

            var lineShape = ComSafeExecutor.Execute(
                () => slide.Shapes.AddLine(model.X1, model.Y1, model.X2, model.Y2),
                onRetryFailed: () => null,
                featureName: "Slide.Shapes.AddLine (LineJson.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => slide != null && slide.Shapes != null
            );

            if (lineShape == null) return;

            ComSafeExecutor.Execute(
                () => lineShape.Fill.Visible = MsoTriState.msoFalse,
                onRetryFailed: () => { },
                featureName: "Shape.Fill.Visible (LineJson.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            ComSafeExecutor.Execute(
                () => lineShape.Line.Weight = model.StrokeThickness,
                onRetryFailed: () => { },
                featureName: "Shape.Line.Weight (LineJson.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            // StrokeColor must already be a PowerPoint RGB integer.
            ComSafeExecutor.Execute(
                () => lineShape.Line.ForeColor.RGB = model.StrokeColor,
                onRetryFailed: () => { },
                featureName: "Shape.Line.ForeColor.RGB (LineJson.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );

            // Tags the new shape with the session and the model's Id.
            ComSafeExecutor.Execute(
                () => lineShape.AddAnnotationsTag(sessionId, model.Id),
                onRetryFailed: () => { },
                featureName: "AddAnnotationsTag (LineJson.AddToSlide)",
                mode: PptMode.Slideshow,
                module: CpModule.Draw,
                maxRetries: 1,
                delayMs: 200,
                shouldContinue: () => lineShape != null
            );
        }
    }

}
