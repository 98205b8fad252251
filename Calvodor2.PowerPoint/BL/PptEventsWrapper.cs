/*
 * Declares every PowerPoint application event as an ordinary C# event so that one object can
 * satisfy the EApplication_Event interface in place of the PowerPoint Application's own event
 * source. Subscribers attach handlers exactly as they would to the Application events. Nine of
 * those events, covering slide show begin, advance, next and previous navigation, click effects
 * and end, plus window activation, window selection and slide selection changes, can be fired from
 * outside through the public Raise methods. Because C# lets only the declaring class invoke an
 * event, those Raise methods are the only way for other code to fire them.
 */
using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.BL
{
    /// <summary>
    /// Implements the interop event interface only through field-like events, so each event keeps
    /// its own invocation list with no shared state between them; adding or removing handlers
    /// follows normal C# event rules and does not touch PowerPoint.
    /// </summary>
    public class PptEventsWrapper : EApplication_Event
    {
        #region Event Raising

        // Public methods for raising events
        public void RaiseSlideShowBegin(SlideShowWindow Wn)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op; when handlers
            // exist they run synchronously on the caller's thread, in subscription order, and an
            // exception from one handler stops the rest and reaches the caller.
            SlideShowBegin?.Invoke(Wn);
        }

        public void RaiseSlideShowNextSlide(SlideShowWindow Wn)
        {
            // Raises the slide-advance notification with the slide show window that is passed in,
            // so handlers read the current slide from that window rather than from any state kept
            // here.
            SlideShowNextSlide?.Invoke(Wn);
        }

        public void RaiseSlideShowOnNext(SlideShowWindow Wn)
        {
            // Unlike SlideShowNextSlide, this fires the navigation-forward event; both take only
            // the window, so a caller decides which of the two matches the action it is reporting.
            SlideShowOnNext?.Invoke(Wn);
        }

        public void RaiseSlideShowOnPrevious(SlideShowWindow Wn)
        {
            // Mirrors RaiseSlideShowOnNext for backward navigation and passes the same window
            // argument through unchanged.
            SlideShowOnPrevious?.Invoke(Wn);
        }

        public void RaiseSlideShowNextClick(SlideShowWindow Wn, Effect nEffect)
        {
            // Forwards both the window and the animation effect object to handlers, matching the
            // two-argument delegate signature of the next-click event.
            SlideShowNextClick?.Invoke(Wn, nEffect);
        }

        public void RaiseSlideShowEnd(Presentation Pres)
        {
            // The end event carries the Presentation rather than a SlideShowWindow, so handlers
            // for the show's end receive the presentation whose show stopped.
            SlideShowEnd?.Invoke(Pres);
        }

        public void RaiseWindowSelectionChange(Selection Sel)
        {
            // Passes the editing-window Selection straight through; handlers must check the
            // selection type themselves because nothing here filters it.
            WindowSelectionChange?.Invoke(Sel);
        }

        public void RaiseWindowActivate(Presentation Pres, DocumentWindow Wn)
        {
            // Argument order, presentation first and window second, must match the WindowActivate
            // delegate; swapping them would not compile because the parameter types differ.
            WindowActivate?.Invoke(Pres, Wn);
        }

        public void RaiseSlideSelectionChanged(SlideRange SldRange)
        {
            // Passes the range of slides currently selected; handlers receive whatever SlideRange
            // the caller supplies, including one with no slides.
            SlideSelectionChanged?.Invoke(SldRange);
        }

        #endregion

        #region Event Implementations

        // SlideShowNextSlide event implementation
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;

        // WindowSelectionChange event implementation
        public event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;

        // PresentationClose event implementation
        public event EApplication_PresentationCloseEventHandler PresentationClose;

        // PresentationOpen event implementation
        public event EApplication_PresentationOpenEventHandler PresentationOpen;

        // WindowActivate event implementation
        public event EApplication_WindowActivateEventHandler WindowActivate;

        // WindowDeactivate event implementation
        public event EApplication_WindowDeactivateEventHandler WindowDeactivate;

        // SlideShowBegin event implementation
        public event EApplication_SlideShowBeginEventHandler SlideShowBegin;

        // SlideShowEnd event implementation
        public event EApplication_SlideShowEndEventHandler SlideShowEnd;

        // SlideSelectionChanged event implementation
        public event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;

        // ColorSchemeChanged event implementation
        public event EApplication_ColorSchemeChangedEventHandler ColorSchemeChanged;

        // PresentationBeforeSave event implementation
        public event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;

        // SlideShowNextClick event implementation
        public event EApplication_SlideShowNextClickEventHandler SlideShowNextClick;

        // AfterNewPresentation event implementation
        public event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;

        // AfterPresentationOpen event implementation
        public event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;

        // PresentationSync event implementation
        public event EApplication_PresentationSyncEventHandler PresentationSync;

        // SlideShowOnNext event implementation
        public event EApplication_SlideShowOnNextEventHandler SlideShowOnNext;

        // SlideShowOnPrevious event implementation
        public event EApplication_SlideShowOnPreviousEventHandler SlideShowOnPrevious;

        // PresentationBeforeClose event implementation
        public event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;

        // ProtectedViewWindowOpen event implementation
        public event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;

        // ProtectedViewWindowBeforeEdit event implementation
        public event EApplication_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;

        // ProtectedViewWindowBeforeClose event implementation
        public event EApplication_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;

        // ProtectedViewWindowActivate event implementation
        public event EApplication_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;

        // ProtectedViewWindowDeactivate event implementation
        public event EApplication_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;

        // PresentationCloseFinal event implementation
        public event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;

        // AfterDragDropOnSlide event implementation
        public event EApplication_AfterDragDropOnSlideEventHandler AfterDragDropOnSlide;

        // AfterShapeSizeChange event implementation
        public event EApplication_AfterShapeSizeChangeEventHandler AfterShapeSizeChange;

        // WindowBeforeRightClick event implementation
        public event EApplication_WindowBeforeRightClickEventHandler WindowBeforeRightClick;

        // WindowBeforeDoubleClick event implementation
        public event EApplication_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;

        // PresentationSave event implementation
        public event EApplication_PresentationSaveEventHandler PresentationSave;

        // NewPresentation event implementation
        public event EApplication_NewPresentationEventHandler NewPresentation;

        // PresentationNewSlide event implementation
        public event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;

        // SlideShowNextBuild event implementation
        public event EApplication_SlideShowNextBuildEventHandler SlideShowNextBuild;

        // PresentationPrint event implementation
        public event EApplication_PresentationPrintEventHandler PresentationPrint;

        #endregion
    }
}
