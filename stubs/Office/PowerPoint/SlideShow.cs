// Stands in for PowerPoint's SlideShowSettings, SlideShowWindow and SlideShowView
// (Microsoft.Office.Interop.PowerPoint). Run starts a show on its first slide (SlideShowBegin, then
// SlideShowNextSlide); Next and Previous move over the slides in range that are not hidden
// (SlideShowOnNext or SlideShowOnPrevious, then SlideShowNextSlide), Next past the last slide ends
// the show, GotoSlide moves to any slide (SlideShowNextSlide), and Exit ends it (SlideShowEnd).
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class SlideShowSettings
    {
        private readonly Presentation _presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            _presentation = presentation;
        }

        public PpSlideShowRangeType RangeType { get; set; } = PpSlideShowRangeType.ppShowAll;

        public int StartingSlide { get; set; } = 1;

        public int EndingSlide { get; set; }

        public SlideShowWindow Run()
        {
            _presentation.SlideShowWindow?.View.Exit();
            var all = RangeType != PpSlideShowRangeType.ppShowSlideRange;
            var first = all ? 1 : StartingSlide;
            var last = all || EndingSlide < first ? _presentation.Slides.Count : EndingSlide;
            var window = new SlideShowWindow(_presentation, first, last);
            _presentation.SlideShowWindow = window;
            var firstShown = window.View.FirstShown();
            if (firstShown == null)
            {
                throw new System.Runtime.InteropServices.COMException("There are no slides to show.");
            }
            window.View.Show(firstShown, false);
            _presentation.Application.OnSlideShowBegin(window);
            _presentation.Application.OnSlideShowNextSlide(window);
            return window;
        }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation presentation, int first, int last)
        {
            Presentation = presentation;
            View = new SlideShowView(this, first, last);
        }

        public Presentation Presentation { get; }

        public SlideShowView View { get; }

        /// <summary>
        /// The window handle; 0 until the host gives the window one.
        /// </summary>
        public int HWND { get; set; }
    }

    public class SlideShowView
    {
        private readonly SlideShowWindow _window;
        private readonly int _first;
        private readonly int _last;

        internal SlideShowView(SlideShowWindow window, int first, int last)
        {
            _window = window;
            _first = first;
            _last = last;
        }

        /// <summary>
        /// The slide on screen; null before the first and after the show ends.
        /// </summary>
        public Slide Slide { get; private set; }

        public int CurrentShowPosition => Slide?.SlideIndex ?? 0;

        public PpSlideShowState State { get; private set; } = PpSlideShowState.ppSlideShowRunning;

        public PpSlideShowPointerType PointerType { get; set; } = PpSlideShowPointerType.ppSlideShowPointerAutoArrow;

        public ColorFormat PointerColor { get; } = new ColorFormat();

        public void Next()
        {
            if (State == PpSlideShowState.ppSlideShowDone) return;
            _window.Presentation.Application.OnSlideShowOnNext(_window);
            // This always moves a whole slide; PowerPoint's Next first plays the current slide's
            // next click animation, if it has one, and only then advances.
            var next = Shown().FirstOrDefault(s => s.SlideIndex > CurrentShowPosition);
            if (next == null)
            {
                Exit();
                return;
            }
            Show(next);
        }

        public void Previous()
        {
            if (State == PpSlideShowState.ppSlideShowDone) return;
            _window.Presentation.Application.OnSlideShowOnPrevious(_window);
            var previous = Shown().LastOrDefault(s => s.SlideIndex < CurrentShowPosition);
            if (previous != null)
            {
                Show(previous);
            }
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide = MsoTriState.msoTrue)
        {
            if (State == PpSlideShowState.ppSlideShowDone) return;
            // ResetSlide is ignored here; in PowerPoint it decides whether the slide's animations
            // start over when the slide is shown again.
            Show(_window.Presentation.Slides[Index]);
        }

        public void Exit()
        {
            if (State == PpSlideShowState.ppSlideShowDone) return;
            State = PpSlideShowState.ppSlideShowDone;
            Slide = null;
            _window.Presentation.SlideShowWindow = null;
            _window.Presentation.Application.OnSlideShowEnd(_window);
        }

        internal Slide FirstShown()
        {
            return Shown().FirstOrDefault();
        }

        internal void Show(Slide slide, bool raise = true)
        {
            Slide = slide;
            if (raise)
            {
                _window.Presentation.Application.OnSlideShowNextSlide(_window);
            }
        }

        private System.Collections.Generic.IEnumerable<Slide> Shown()
        {
            return _window.Presentation.Slides.Where(s =>
                s.SlideIndex >= _first && s.SlideIndex <= _last && s.SlideShowTransition.Hidden == MsoTriState.msoFalse);
        }
    }
}
