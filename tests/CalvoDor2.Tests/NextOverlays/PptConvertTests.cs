/*
 * Checks how each annotation JSON model draws itself on a slide through AddToSlide. Rectangles,
 * ellipses and triangles become autoshapes, lines and arrows become lines with or without an end
 * arrowhead, and text becomes a text box. Each shape keeps the JSON's position, stroke colour and
 * weight. Unfilled shapes hide their fill. Every shape is tagged with the session and the
 * annotation id.
 */
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.Annotations.Elements.Texts.JsonModels;
using NextOverlays.PptTags;
using Overlays.Annotations.Elements.Shapes.PptConvert;
using Overlays.Annotations.Elements.Texts.PptConvert;
using Xunit;

namespace CalvoDor2.Tests.NextOverlays
{
    /// <summary>
    /// Annotations saved as JSON become native shapes on a slide of the PowerPoint stand-in.
    /// </summary>
    public class PptConvertTests
    {
        static PptConvertTests()
        {
            // Runs before any test here touches NextOverlays types, so the one expected load
            // failure under Mono happens up front.
            MonoWithoutWpf.Settle();
        }

        /// <summary>
        /// The two colours differ, so a swap of stroke and fill, or of line colour and font colour,
        /// fails the test.
        /// </summary>
        private const int Red = 0x0000FF;
        private const int Blue = 0xFF0000;

        /// <summary>
        /// Each call makes a new application and presentation, so every test's shapes are numbered
        /// from 1; the other overlay test classes build their slides with this helper too.
        /// </summary>
        internal static Slide NewSlide()
        {
            var presentation = new Application().Presentations.Add();
            return presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
        }

        [Fact]
        public void FilledRectangleKeepsPlaceColoursAndSessionTag()
        {
            var slide = NewSlide();
            new RectangleJson { Id = "r1", Left = 10, Top = 20, Width = 100, Height = 50, StrokeColor = Red, StrokeThickness = 4, IsFilled = true, FillColor = Blue }
                .AddToSlide(slide, "session-1");

            var shape = slide.Shapes[1];
            Assert.Equal(MsoAutoShapeType.msoShapeRectangle, shape.AutoShapeType);
            // Left, Top, Width and Height carry over unchanged.
            Assert.Equal(new[] { 10f, 20f, 100f, 50f }, new[] { shape.Left, shape.Top, shape.Width, shape.Height });
            Assert.Equal(4f, shape.Line.Weight);
            Assert.Equal(Red, shape.Line.ForeColor.RGB);
            Assert.Equal(Blue, shape.Fill.ForeColor.RGB);
            Assert.Equal(MsoTriState.msoTrue, shape.Fill.Visible);
            // The tags mark the shape as an annotation and record the session passed to AddToSlide
            // and the JSON Id.
            Assert.True(shape.HasAnnotationsTag());
            Assert.Equal("session-1", shape.Tags[PptShapeExt.AnnotationsSessionTagName]);
            Assert.Equal("r1", shape.Tags[PptShapeExt.AnnotationsIdTagName]);
        }

        [Fact]
        public void UnfilledEllipseAndTriangleHideTheirFill()
        {
            var slide = NewSlide();
            // IsFilled is left false, so both shapes must hide their fill.
            new EllipseJson { Id = "e1", Left = 1, Top = 2, Width = 30, Height = 40, StrokeColor = Red }.AddToSlide(slide, "s");
            new TriangleJson { Id = "t1", Left = 5, Top = 6, Width = 70, Height = 80, StrokeColor = Blue }.AddToSlide(slide, "s");

            var ellipse = slide.Shapes[1];
            var triangle = slide.Shapes[2];
            Assert.Equal(MsoAutoShapeType.msoShapeOval, ellipse.AutoShapeType);
            Assert.Equal(MsoAutoShapeType.msoShapeIsoscelesTriangle, triangle.AutoShapeType);
            Assert.Equal(MsoTriState.msoFalse, ellipse.Fill.Visible);
            Assert.Equal(MsoTriState.msoFalse, triangle.Fill.Visible);
            Assert.Equal(Blue, triangle.Line.ForeColor.RGB);
            Assert.Equal("t1", triangle.Tags[PptShapeExt.AnnotationsIdTagName]);
        }

        [Fact]
        public void OnlyTheArrowGetsAnArrowheadAtItsEnd()
        {
            var slide = NewSlide();
            // For a line from (10,10) to (110,60), the shape's box starts at the smaller x and y,
            // 10 and 10, and spans 100 by 50.
            new LineJson { Id = "l1", X1 = 10, Y1 = 10, X2 = 110, Y2 = 60, StrokeColor = Red, StrokeThickness = 2 }.AddToSlide(slide, "s");
            // The arrow runs right to left and upward, yet its box is still normalised to left 50,
            // top 40, width 200-50=150 and height 100-40=60.
            new LineArrowJson { Id = "a1", X1 = 200, Y1 = 100, X2 = 50, Y2 = 40, StrokeColor = Blue, StrokeThickness = 3 }.AddToSlide(slide, "s");

            var line = slide.Shapes[1];
            var arrow = slide.Shapes[2];
            Assert.Equal(MsoShapeType.msoLine, line.Type);
            Assert.Equal(new[] { 10f, 10f, 100f, 50f }, new[] { line.Left, line.Top, line.Width, line.Height });
            Assert.Equal(MsoArrowheadStyle.msoArrowheadNone, line.Line.EndArrowheadStyle);
            Assert.Equal(MsoArrowheadStyle.msoArrowheadTriangle, arrow.Line.EndArrowheadStyle);
            Assert.Equal(MsoArrowheadLength.msoArrowheadLengthMedium, arrow.Line.EndArrowheadLength);
            Assert.Equal(new[] { 50f, 40f, 150f, 60f }, new[] { arrow.Left, arrow.Top, arrow.Width, arrow.Height });
            Assert.Equal(Blue, arrow.Line.ForeColor.RGB);
            Assert.Equal(3f, arrow.Line.Weight);
            Assert.True(new[] { line, arrow }.All(s => s.HasAnnotationsTag()));
        }

        [Fact]
        public void TextBoxTakesTextFontPaddingAndBackground()
        {
            var slide = NewSlide();
            new TextJson
            {
                // TextPadding 5 becomes all four margins, StrokeColor becomes the font colour and
                // FillColor becomes the box background.
                Id = "x1", Left = 40, Top = 50, Width = 200, Height = 30, Text = "Hello class", FontSize = 28, FontName = "Arial",
                TextPadding = 5, StrokeColor = Red, IsFilled = true, FillColor = Blue
            }.AddToSlide(slide, "s");

            var box = slide.Shapes[1];
            var frame = box.TextFrame2;
            Assert.Equal(MsoShapeType.msoTextBox, box.Type);
            Assert.Equal("Hello class", frame.TextRange.Text);
            Assert.Equal(28f, frame.TextRange.Font.Size);
            Assert.Equal("Arial", frame.TextRange.Font.Name);
            Assert.Equal(Red, frame.TextRange.Font.Fill.ForeColor.RGB);
            Assert.Equal(new[] { 5f, 5f, 5f, 5f }, new[] { frame.MarginLeft, frame.MarginTop, frame.MarginRight, frame.MarginBottom });
            // A solid fill shows its fore colour, and a new text box's fill starts hidden.
            Assert.Equal(Blue, box.Fill.ForeColor.RGB);
            Assert.Equal(MsoTriState.msoTrue, box.Fill.Visible);
            Assert.Equal("x1", box.Tags[PptShapeExt.AnnotationsIdTagName]);
        }
    }
}
