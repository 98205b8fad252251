// Stands in for PowerPoint's Application (Microsoft.Office.Interop.PowerPoint): a plain in-memory
// host that holds presentations and windows and raises the application events when its own state
// changes (a presentation opens or closes, a window's selection changes, a slide show begins,
// moves or ends).
using System.Collections.Generic;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Application : EApplication_Event
    {
        private readonly List<Slide> _copiedSlides = new List<Slide>();

        public Application()
        {
            Presentations = new Presentations(this);
            Windows = new DocumentWindows();
            SlideShowWindows = new SlideShowWindows();
            CommandBars = new CommandBars(ExecuteMso);
        }

        public Presentations Presentations { get; }

        public DocumentWindows Windows { get; }

        public SlideShowWindows SlideShowWindows { get; }

        public CommandBars CommandBars { get; }

        /// <summary>
        /// In this stub this is null when no window is open, where PowerPoint's ActiveWindow and
        /// ActivePresentation throw a COM error instead.
        /// </summary>
        public DocumentWindow ActiveWindow { get; private set; }

        /// <summary>
        /// The presentation of the active window; null when no presentation has a window.
        /// </summary>
        public Presentation ActivePresentation => ActiveWindow?.Presentation;

        internal void AddWindow(DocumentWindow window)
        {
            Windows.Items.Add(window);
            Activate(window);
        }

        internal void Activate(DocumentWindow window)
        {
            if (ActiveWindow == window) return;
            var previous = ActiveWindow;
            ActiveWindow = window;
            if (previous != null)
            {
                WindowDeactivate?.Invoke(previous.Presentation, previous);
            }
            WindowActivate?.Invoke(window.Presentation, window);
        }

        internal void OnOpened(Presentation presentation, bool isNew)
        {
            if (isNew)
            {
                NewPresentation?.Invoke(presentation);
                AfterNewPresentation?.Invoke(presentation);
            }
            else
            {
                PresentationOpen?.Invoke(presentation);
                AfterPresentationOpen?.Invoke(presentation);
            }
        }

        internal void OnClosing(Presentation presentation)
        {
            PresentationClose?.Invoke(presentation);
            Windows.Items.RemoveAll(w => w.Presentation == presentation);
            if (ActiveWindow?.Presentation == presentation)
            {
                ActiveWindow = null;
                if (Windows.Count > 0)
                {
                    Activate(Windows[Windows.Count]);
                }
            }
        }

        internal void OnSaved(Presentation presentation)
        {
            PresentationSave?.Invoke(presentation);
        }

        internal void OnSelectionChanged(Selection selection, bool slidesChanged)
        {
            if (slidesChanged)
            {
                SlideSelectionChanged?.Invoke(selection.SlideRange);
            }
            WindowSelectionChange?.Invoke(selection);
        }

        internal void OnSlideShowBegin(SlideShowWindow window)
        {
            SlideShowWindows.Items.Add(window);
            SlideShowBegin?.Invoke(window);
        }

        internal void OnSlideShowNextSlide(SlideShowWindow window)
        {
            SlideShowNextSlide?.Invoke(window);
        }

        internal void OnSlideShowOnNext(SlideShowWindow window)
        {
            SlideShowOnNext?.Invoke(window);
        }

        internal void OnSlideShowOnPrevious(SlideShowWindow window)
        {
            SlideShowOnPrevious?.Invoke(window);
        }

        internal void OnSlideShowEnd(SlideShowWindow window)
        {
            SlideShowWindows.Items.Remove(window);
            SlideShowEnd?.Invoke(window.Presentation);
        }

        /// <summary>
        /// The copied slides are kept in this object rather than on the clipboard, so only this
        /// stub's PasteSourceFormatting can paste them. Each call replaces the previous copy.
        /// </summary>
        internal void CopySlides(IEnumerable<Slide> slides)
        {
            _copiedSlides.Clear();
            _copiedSlides.AddRange(slides);
        }

        /// <summary>
        /// Runs the ribbon commands the add-in calls by id: PasteSourceFormatting puts copies of
        /// the copied slides after the active window's slide.
        /// </summary>
        private void ExecuteMso(string idMso)
        {
            // Every other id, and a paste with no active window, does nothing here, whereas Office
            // runs the named command.
            if (idMso != "PasteSourceFormatting" || ActiveWindow == null) return;
            var presentation = ActiveWindow.Presentation;
            var index = ActiveWindow.View.Slide?.SlideIndex ?? presentation.Slides.Count;
            foreach (var slide in _copiedSlides)
            {
                index++;
                var copy = presentation.Slides.AddSlide(index, slide.CustomLayout ?? presentation.SlideMaster.CustomLayouts[1]);
                slide.CopyContentTo(copy);
            }
        }

        /// <summary>
        /// Only the events raised by Activate and the internal On methods above ever fire. The
        /// rest, such as WindowBeforeRightClick, PresentationBeforeSave, PresentationBeforeClose,
        /// PresentationNewSlide and PresentationCloseFinal, are never raised by this stub, unlike
        /// PowerPoint.
        /// </summary>
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event EApplication_WindowBeforeRightClickEventHandler WindowBeforeRightClick;
        public event EApplication_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;
        public event EApplication_PresentationCloseEventHandler PresentationClose;
        public event EApplication_PresentationSaveEventHandler PresentationSave;
        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_NewPresentationEventHandler NewPresentation;
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        public event EApplication_WindowActivateEventHandler WindowActivate;
        public event EApplication_WindowDeactivateEventHandler WindowDeactivate;
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        public event EApplication_SlideShowNextBuildEventHandler SlideShowNextBuild;
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;
        public event EApplication_PresentationPrintEventHandler PresentationPrint;
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
        public event EApplication_ColorSchemeChangedEventHandler ColorSchemeChanged;
        public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
        public event EApplication_SlideShowNextClickEventHandler SlideShowNextClick;
        public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        public event EApplication_PresentationSyncEventHandler PresentationSync;
        public event EApplication_SlideShowOnNextEventHandler SlideShowOnNext;
        public event EApplication_SlideShowOnPreviousEventHandler SlideShowOnPrevious;
        public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
        public event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
        public event EApplication_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
        public event EApplication_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
        public event EApplication_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        public event EApplication_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;
        public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
        public event EApplication_AfterDragDropOnSlideEventHandler AfterDragDropOnSlide;
        public event EApplication_AfterShapeSizeChangeEventHandler AfterShapeSizeChange;
    }
}
