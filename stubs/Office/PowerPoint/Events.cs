// Stands in for PowerPoint's application events (EApplication_Event and its handler delegates),
// with the signatures 003 BL/PptEventsWrapper implements.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public delegate void EApplication_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void EApplication_WindowBeforeRightClickEventHandler(Selection Sel, ref bool Cancel);
    public delegate void EApplication_WindowBeforeDoubleClickEventHandler(Selection Sel, ref bool Cancel);
    public delegate void EApplication_PresentationCloseEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationSaveEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_NewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationNewSlideEventHandler(Slide Sld);
    public delegate void EApplication_WindowActivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_WindowDeactivateEventHandler(Presentation Pres, DocumentWindow Wn);
    public delegate void EApplication_SlideShowBeginEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextBuildEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowNextSlideEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowEndEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationPrintEventHandler(Presentation Pres);
    public delegate void EApplication_SlideSelectionChangedEventHandler(SlideRange SldRange);
    public delegate void EApplication_ColorSchemeChangedEventHandler(SlideRange SldRange);
    public delegate void EApplication_PresentationBeforeSaveEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void EApplication_SlideShowNextClickEventHandler(SlideShowWindow Wn, Effect nEffect);
    public delegate void EApplication_AfterNewPresentationEventHandler(Presentation Pres);
    public delegate void EApplication_AfterPresentationOpenEventHandler(Presentation Pres);
    public delegate void EApplication_PresentationSyncEventHandler(Presentation Pres, MsoSyncEventType SyncEventType);
    public delegate void EApplication_SlideShowOnNextEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_SlideShowOnPreviousEventHandler(SlideShowWindow Wn);
    public delegate void EApplication_PresentationBeforeCloseEventHandler(Presentation Pres, ref bool Cancel);
    public delegate void EApplication_ProtectedViewWindowOpenEventHandler(ProtectedViewWindow ProtViewWindow);
    public delegate void EApplication_ProtectedViewWindowBeforeEditEventHandler(ProtectedViewWindow ProtViewWindow, ref bool Cancel);
    public delegate void EApplication_ProtectedViewWindowBeforeCloseEventHandler(ProtectedViewWindow ProtViewWindow, PpProtectedViewCloseReason ProtectedViewCloseReason, ref bool Cancel);
    public delegate void EApplication_ProtectedViewWindowActivateEventHandler(ProtectedViewWindow ProtViewWindow);
    public delegate void EApplication_ProtectedViewWindowDeactivateEventHandler(ProtectedViewWindow ProtViewWindow);
    public delegate void EApplication_PresentationCloseFinalEventHandler(Presentation Pres);
    public delegate void EApplication_AfterDragDropOnSlideEventHandler(Slide Sld, float X, float Y);
    public delegate void EApplication_AfterShapeSizeChangeEventHandler(Shape shp);

    /// <summary>
    /// Unlike the interop assembly's EApplication_Event, which carries ComEventInterface so that
    /// adding a handler connects it to PowerPoint's COM connection point, this interface is a plain
    /// .NET one, so its handlers run only when the class that implements it raises the events
    /// itself.
    /// </summary>
    public interface EApplication_Event
    {
        event EApplication_WindowSelectionChangeEventHandler WindowSelectionChange;
        event EApplication_WindowBeforeRightClickEventHandler WindowBeforeRightClick;
        event EApplication_WindowBeforeDoubleClickEventHandler WindowBeforeDoubleClick;
        event EApplication_PresentationCloseEventHandler PresentationClose;
        event EApplication_PresentationSaveEventHandler PresentationSave;
        event EApplication_PresentationOpenEventHandler PresentationOpen;
        event EApplication_NewPresentationEventHandler NewPresentation;
        event EApplication_PresentationNewSlideEventHandler PresentationNewSlide;
        event EApplication_WindowActivateEventHandler WindowActivate;
        event EApplication_WindowDeactivateEventHandler WindowDeactivate;
        event EApplication_SlideShowBeginEventHandler SlideShowBegin;
        event EApplication_SlideShowNextBuildEventHandler SlideShowNextBuild;
        event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        event EApplication_SlideShowEndEventHandler SlideShowEnd;
        event EApplication_PresentationPrintEventHandler PresentationPrint;
        event EApplication_SlideSelectionChangedEventHandler SlideSelectionChanged;
        event EApplication_ColorSchemeChangedEventHandler ColorSchemeChanged;
        event EApplication_PresentationBeforeSaveEventHandler PresentationBeforeSave;
        event EApplication_SlideShowNextClickEventHandler SlideShowNextClick;
        event EApplication_AfterNewPresentationEventHandler AfterNewPresentation;
        event EApplication_AfterPresentationOpenEventHandler AfterPresentationOpen;
        event EApplication_PresentationSyncEventHandler PresentationSync;
        event EApplication_SlideShowOnNextEventHandler SlideShowOnNext;
        event EApplication_SlideShowOnPreviousEventHandler SlideShowOnPrevious;
        event EApplication_PresentationBeforeCloseEventHandler PresentationBeforeClose;
        event EApplication_ProtectedViewWindowOpenEventHandler ProtectedViewWindowOpen;
        event EApplication_ProtectedViewWindowBeforeEditEventHandler ProtectedViewWindowBeforeEdit;
        event EApplication_ProtectedViewWindowBeforeCloseEventHandler ProtectedViewWindowBeforeClose;
        event EApplication_ProtectedViewWindowActivateEventHandler ProtectedViewWindowActivate;
        event EApplication_ProtectedViewWindowDeactivateEventHandler ProtectedViewWindowDeactivate;
        event EApplication_PresentationCloseFinalEventHandler PresentationCloseFinal;
        event EApplication_AfterDragDropOnSlideEventHandler AfterDragDropOnSlide;
        event EApplication_AfterShapeSizeChangeEventHandler AfterShapeSizeChange;
    }

    /// <summary>
    /// A window of a file opened in Protected View; the stand-in never opens one.
    /// </summary>
    public class ProtectedViewWindow
    {
    }
}
