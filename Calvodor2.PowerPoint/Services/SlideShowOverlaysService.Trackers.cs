/*
 * Holds SlideShowOverlaysService's window and slide-show trackers and its ink-overlay data
 * service. It subscribes handlers to slide-id changes, next-slide and the appearance of
 * PowerPoint's child and optical-zoom window classes. While the slide-show tracker is unset
 * nothing is attached, so the call must come after it is created, and each call adds the handlers
 * once more.
 */
using NextOverlays.Location.Trackers;
using NextOverlays.Services;
using NextOverlays.Trackers.SlideShow;

namespace Calvodor2.PowerPoint.Services
{
    public partial class SlideShowOverlaysService
    {
        private PptWindowTracker _pptWindowTracker;
        private SlideShowTracker _slideShowTracker;
        private InkOverlayDataService _inkingOverlayDataService;

        /// <summary>
        /// Attaches the slide-show tracker's handlers once the overlay windows exist.
        /// </summary>
        private void RegisterEvents()
        {
            if (_slideShowTracker == null)
            {
                return;
            }

            _slideShowTracker.SlideIdChanged += slideShowTracker_SlideIdChanged;
            _slideShowTracker.SlideShowNextSlide += slideShowTracker_SlideShowNextSlide;
            _slideShowTracker.PpChildClassExistenceChanged += SlideShowTracker_PpChildClassExistenceChanged;
            _slideShowTracker.PpOpticalZoomClassExistenceChanged += SlideShowTracker_PpOpticalZoomClassExistenceChanged;
        }
    }
}
