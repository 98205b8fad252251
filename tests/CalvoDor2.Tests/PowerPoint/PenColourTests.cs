using System;
using System.Drawing;
using Calvodor2.PowerPoint.Services;
using CalvoDor2.Controls.Messages;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    [Collection(PptFixture.Collection)]
    public class PenColourTests
    {
        [Fact]
        public void TheToolbarsPenColoursReachTheShowPointerAsPowerPointReadsThem()
        {
            var presentation = PptFixture.NewPresentation(2);
            var window = presentation.SlideShowSettings.Run();
            var state = new PptStateService(null, window, IntPtr.Zero);
            // The colour is set before the show window gets the focus through user32, which Mono
            // doesn't have.
            void Pen(PenType penType) => Record.Exception(() => state.HandleAnnotations(AnnotationType.Pen, penType));

            // PowerPoint reads .RGB as 0x00BBGGRR, the order ColorTranslator.ToOle gives.
            Pen(PenType.White);
            Assert.Equal(ColorTranslator.ToOle(Color.White), window.View.PointerColor.RGB);
            Pen(PenType.Red);
            Assert.Equal(ColorTranslator.ToOle(Color.Red), window.View.PointerColor.RGB);
            Pen(PenType.Blue);
            Assert.Equal(ColorTranslator.ToOle(Color.Black), window.View.PointerColor.RGB);
            window.View.Exit();
        }
    }
}
