using System.Collections.Generic;
using Microsoft.Office.Core;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.Annotations.Elements.Texts.JsonModels;
using NextOverlays.Models;
using NextOverlays.PptTags;
using NextOverlays.Services;
using Xunit;

namespace CalvoDor2.Tests.NextOverlays
{
    /// <summary>
    /// The end of a show: the annotations kept for each slide go onto that slide.
    /// </summary>
    public class InkDataFileTests
    {
        static InkDataFileTests()
        {
            MonoWithoutWpf.Settle();
        }

        [Fact]
        public void SavedAnnotationsGoOntoTheirSlidesAndMissingSlidesAreSkipped()
        {
            var first = PptConvertTests.NewSlide();
            var presentation = first.Application.ActivePresentation;
            var second = presentation.Slides.Add(2, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutBlank);
            // Read back from the file, these are the same objects; Json.NET can't read InkJson's
            // methods under Mono (they take WPF strokes), so the file itself is left to Windows.
            var saved = new List<InkSlideJsonData>
            {
                new InkSlideJsonData { Id = second.SlideID, Number = 2, Elements = new List<BaseJson>
                {
                    new EllipseJson { Id = "e1", Left = 1, Top = 2, Width = 3, Height = 4 },
                    new TextJson { Id = "t1", Text = "Note", FontSize = 20, FontName = "Arial" }
                } },
                new InkSlideJsonData { Id = 9999, Number = 5, Elements = new List<BaseJson> { new LineJson { Id = "gone" } } }
            };
            InkDataFile.AddToSlides(saved, presentation, "session-9");

            Assert.Equal(0, first.Shapes.Count);
            Assert.Equal(2, second.Shapes.Count);
            Assert.Equal(MsoAutoShapeType.msoShapeOval, second.Shapes[1].AutoShapeType);
            Assert.Equal("Note", second.Shapes[2].TextFrame2.TextRange.Text);
            Assert.Equal("session-9", second.Shapes[2].Tags[PptShapeExt.AnnotationsSessionTagName]);
        }
    }
}
