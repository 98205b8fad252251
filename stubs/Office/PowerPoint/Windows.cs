// Stands in for PowerPoint's DocumentWindow, View and Selection (Microsoft.Office.Interop.PowerPoint).
// A window shows one slide of its presentation; selecting slides or shapes, or going to a slide,
// makes a new Selection and raises the application's selection events.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class DocumentWindow
    {
        private readonly Application _application;

        internal DocumentWindow(Application application, Presentation presentation)
        {
            _application = application;
            Presentation = presentation;
            View = new View(this);
            Selection = presentation.Slides.Count > 0
                ? new Selection(PpSelectionType.ppSelectionSlides, new SlideRange(new[] { presentation.Slides[1] }), null)
                : new Selection(PpSelectionType.ppSelectionNone, null, null);
        }

        public Presentation Presentation { get; }

        /// <summary>
        /// The window handle; 0 until the host gives the window one.
        /// </summary>
        public int HWND { get; set; }

        public PpViewType ViewType { get; set; } = PpViewType.ppViewNormal;

        public View View { get; }

        public Selection Selection { get; private set; }

        internal void SelectSlides(SlideRange slides)
        {
            Change(new Selection(PpSelectionType.ppSelectionSlides, slides, null), true);
        }

        internal void SelectShape(Shape shape, bool replace)
        {
            var shapes = new List<Shape>();
            if (!replace && Selection.ShapeRange != null && Selection.SlideRange?[1] == shape.Slide)
            {
                shapes.AddRange(Selection.ShapeRange);
            }
            shapes.Add(shape);
            var slideChanged = Selection.SlideRange == null || Selection.SlideRange.Count != 1 || Selection.SlideRange[1] != shape.Slide;
            Change(new Selection(PpSelectionType.ppSelectionShapes, new SlideRange(new[] { shape.Slide }), new ShapeRange(shapes)), slideChanged);
        }

        private void Change(Selection selection, bool slidesChanged)
        {
            Selection = selection;
            _application.OnSelectionChanged(selection, slidesChanged);
        }
    }

    public class View
    {
        private readonly DocumentWindow _window;

        internal View(DocumentWindow window)
        {
            _window = window;
        }

        /// <summary>
        /// The slide the window shows: the first selected slide still in the presentation, else
        /// the first slide; null when the presentation has none.
        /// </summary>
        public Slide Slide =>
            _window.Selection.SlideRange?.FirstOrDefault(s => s.SlideIndex > 0)
            ?? _window.Presentation.Slides.FirstOrDefault();

        public void GotoSlide(int Index)
        {
            _window.SelectSlides(new SlideRange(new[] { _window.Presentation.Slides[Index] }));
        }
    }

    public class Selection
    {
        internal Selection(PpSelectionType type, SlideRange slideRange, ShapeRange shapeRange)
        {
            Type = type;
            SlideRange = slideRange;
            ShapeRange = shapeRange;
        }

        public PpSelectionType Type { get; }

        public SlideRange SlideRange { get; }

        public ShapeRange ShapeRange { get; }

        /// <summary>
        /// The text of the selected shape, when text is selected.
        /// </summary>
        public TextRange TextRange => ShapeRange?[1].TextFrame.TextRange;
    }
}
