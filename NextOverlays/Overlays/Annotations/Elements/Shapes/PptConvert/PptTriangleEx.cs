/*
 * Converts a triangle annotation into a PowerPoint isosceles-triangle shape on a slide, from
 * either a live TriangleResizeHost on an InkCanvas or a deserialized TriangleJson model. Both
 * overloads follow the same order: add the shape, stop if none was returned, then set line weight,
 * line color, fill or hidden fill, and finally tag the shape with the session id and element id.
 * Each COM access runs through ComSafeExecutor with a fallback delegate, a label naming the call
 * and a predicate checked against the slide or shape.
 */
namespace Overlays.Annotations.Elements.Shapes.PptConvert {

	public static class PptTriangleEx {

        /// <summary>
        /// Position comes from the InkCanvas attached Left and Top properties and size from the
        /// host's Width and Height; all four values are passed unchanged as AddShape's left, top,
        /// width and height.
        /// </summary>
        public static void AddToSlide( this TriangleResizeHost host,   Microsoft.Office.Interop.PowerPoint.Slide slide,
            string sessionId) {

            float left = (float)System.Windows.Controls.InkCanvas.GetLeft(host);
            float top = (float)System.Windows.Controls.InkCanvas.GetTop(host);
            float width = (float)host.Width ;
            float height = (float)host.Height;
            // The stroke brush is read as a SolidColorBrush and its color is captured here, before
            // any COM work.
            System.Windows.Media.Color elemColor = (host.Stroke as System.Windows.Media.SolidColorBrush).Color;

            // The fallback returns null and the predicate requires a slide with a Shapes
            // collection, so a null result here means no triangle is available to style.
            var triangleShape = CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => slide.Shapes.AddShape(
                    Microsoft.Office.Core.MsoAutoShapeType.msoShapeIsoscelesTriangle, left, top, width, height),
                () => null,
                "Slide.Shapes.AddShape Triangle (TriangleResizeHost.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => slide != null && slide.Shapes != null);

            // Returning early skips every later step, so no styling or tag is attempted on a
            // missing shape.
            if (triangleShape == null) {
                return;
            }

            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => {
                    // StrokeThickness is a double in WPF and is narrowed to float for the
                    // PowerPoint line weight.
                    triangleShape.Line.Weight = (float)host.StrokeThickness;
                },
                () => { },
                "Shape.Line.Weight (TriangleResizeHost.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);

            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => {
                    // Passing B, G, R into FromArgb swaps red and blue, and masking drops the
                    // alpha byte. This leaves red in the low byte. For example, R=0x12, G=0x34,
                    // B=0x56 gives ToArgb 0xFF563412 and then 0x563412 after the mask.
                    triangleShape.Line.ForeColor.RGB = System.Drawing.Color.FromArgb(elemColor.B, elemColor.G, elemColor.R).ToArgb() & 0xFFFFFF;
                },
                () => { },
                "Shape.Line.ForeColor.RGB (TriangleResizeHost.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);

            // A fill color is written only when the host is both marked filled and has a Fill
            // brush; any other case makes the fill invisible so the triangle shows as an outline.
            if ( host.IsFilled && host.Fill != null ) {
                // The fill brush is read as a SolidColorBrush, and its color goes through the same
                // channel swap as the stroke below.
                System.Windows.Media.Color fillColor = (host.Fill as System.Windows.Media.SolidColorBrush).Color;
                CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                    () => {
                        triangleShape.Fill.ForeColor.RGB = System.Drawing.Color.FromArgb(fillColor.B, fillColor.G, fillColor.R).ToArgb() & 0xFFFFFF;
                    },
                    () => { },
                    "Shape.Fill.ForeColor.RGB (TriangleResizeHost.AddToSlide)",
                    Calvodor2.Logging.Model.PptMode.WRITE,
                    Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                    () => triangleShape != null);
            }
            else {
                // Hiding the fill rather than leaving it unset keeps AddShape's own fill from
                // appearing behind an unfilled annotation.
                CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                    () => {
                        triangleShape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                    },
                    () => { },
                    "Shape.Fill.Visible (TriangleResizeHost.AddToSlide)",
                    Calvodor2.Logging.Model.PptMode.WRITE,
                    Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                    () => triangleShape != null);
            }

            // Tagging runs last, after all styling, and links the PowerPoint shape to this session
            // and to the host's Id.
            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => NextOverlays.PptTags.PptShapeExt.AddAnnotationsTag(triangleShape, sessionId, host.Id),
                () => { },
                "AddAnnotationsTag (TriangleResizeHost.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);

        }

        /// <summary>
        /// Writes this JsonModel to a Slide
        /// </summary>
        /// <param name="model">Model to convert</param>
        /// <param name="slide">Slide to add it to</param>
        /// <param name="sessionId">Session id of this slide show</param>
        public static void AddToSlide( this NextOverlays.Annotations.Elements.Shapes.JsonModels.TriangleJson model, 
            Microsoft.Office.Interop.PowerPoint.Slide slide, string sessionId) {

            // The model supplies position and size directly, with no InkCanvas lookup or casts.
            var triangleShape = CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => slide.Shapes.AddShape(
                    Microsoft.Office.Core.MsoAutoShapeType.msoShapeIsoscelesTriangle, 
                    model.Left, model.Top, model.Width, model.Height),
                () => null,
                "Slide.Shapes.AddShape Triangle (TriangleJson.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => slide != null && slide.Shapes != null);

            if (triangleShape == null) {
                return;
            }

            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => {
                    // The model's StrokeThickness is assigned as is, without the cast the host
                    // overload needs.
                    triangleShape.Line.Weight = model.StrokeThickness;
                },
                () => { },
                "Shape.Line.Weight (TriangleJson.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);

            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => {
                    // StrokeColor is assigned to RGB without conversion, unlike the host overload,
                    // which swaps the red and blue channels itself.
                    triangleShape.Line.ForeColor.RGB = model.StrokeColor;
                },
                () => { },
                "Shape.Line.ForeColor.RGB (TriangleJson.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);

            // Only IsFilled decides the fill here, because the model carries FillColor as a value
            // rather than a brush that could be missing.
            if (model.IsFilled) {
                CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                    () => {
                        triangleShape.Fill.ForeColor.RGB = model.FillColor;
                    },
                    () => { },
                    "Shape.Fill.ForeColor.RGB (TriangleJson.AddToSlide)",
                    Calvodor2.Logging.Model.PptMode.WRITE,
                    Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                    () => triangleShape != null);
            }
            else {
                // An unfilled model hides the shape's fill, the same as the host path.
                CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                    () => {
                        triangleShape.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                    },
                    () => { },
                    "Shape.Fill.Visible (TriangleJson.AddToSlide)",
                    Calvodor2.Logging.Model.PptMode.WRITE,
                    Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                    () => triangleShape != null);
            }

            // The tag uses the model's Id, so a shape written from JSON carries the same kind of
            // identifier as one written from a live host.
            CalvoDor2.Core.Helpers.ComSafeExecutor.Execute(
                () => NextOverlays.PptTags.PptShapeExt.AddAnnotationsTag(triangleShape, sessionId, model.Id),
                () => { },
                "AddAnnotationsTag (TriangleJson.AddToSlide)",
                Calvodor2.Logging.Model.PptMode.WRITE,
                Calvodor2.Logging.Model.CpModule.PPT_TO_STROKE, 1, 200,
                () => triangleShape != null);
        }
	}
}
