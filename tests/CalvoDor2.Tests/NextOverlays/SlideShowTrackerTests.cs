/*
 * Runs a two-slide show, starts the tracker on it and steps through the show. It checks that a
 * slide ID change is reported once per new slide and that ending the show raises the
 * invalid-window event.
 */
using System.Collections.Generic;
using System.Threading;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Trackers.SlideShow;
using Xunit;

namespace CalvoDor2.Tests.NextOverlays
{
    /// <summary>
    /// The tracker that the overlays follow the slide show by, on a show of the PowerPoint stand-in.
    /// </summary>
    public class SlideShowTrackerTests
    {
        static SlideShowTrackerTests()
        {
            MonoWithoutWpf.Settle();
        }

        [Fact]
        public void TrackerTellsEachNewSlideOnceAndWhenTheShowIsGone()
        {
            var application = new Application();
            var presentation = application.Presentations.Add();
            presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            var second = presentation.Slides.Add(2, PpSlideLayout.ppLayoutBlank);
            var window = presentation.SlideShowSettings.Run();

            var changedTo = new List<int>();
            var shown = new List<SlideShowWindow>();
            var invalid = new ManualResetEventSlim();
            using (var tracker = new SlideShowTracker(application, window, "16.0"))
            {
                // The list is locked both here and where it is asserted, in case the event fires
                // on another thread.
                tracker.SlideIdChanged += (s, id) => { lock (changedTo) changedTo.Add(id); };
                tracker.SlideShowNextSlide += wn => shown.Add(wn);
                tracker.SlideShowWindowInvalid += (s, e) => invalid.Set();
                tracker.Start(initializeWindowStateBeforeStart: true);

                // Next moves to slide 2, GotoSlide(2) stays on it and Exit ends the show.
                window.View.Next();
                window.View.GotoSlide(2);
                window.View.Exit();

                Assert.True(invalid.Wait(5000));
                // Only the move to the second slide counts as a change; the repeat visit adds
                // nothing.
                lock (changedTo) Assert.Equal(new[] { second.SlideID }, changedTo);
                Assert.Equal(new[] { window, window }, shown);
            }
        }
    }
}
