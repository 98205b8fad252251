using System;
using System.Threading;
using Calvodor2.Logging;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Utilities;

namespace NextOverlays.Trackers.SlideShow
{
    /// <summary>
    /// Watches one slide show: forwards PowerPoint's SlideShowNextSlide for its window, tells when
    /// the slide on screen changes (SlideIdChanged), when PowerPoint puts one of its own windows
    /// over the show (a child window, or the zoom), and when the show's window can no longer be
    /// read (SlideShowWindowInvalid). The window is polled while the tracker is started; events
    /// come on the thread that noticed them.
    /// </summary>
    public class SlideShowTracker : IDisposable
    {
        /// <summary>
        /// Class of the windows PowerPoint opens inside the show's window (menus, "see all slides").
        /// </summary>
        public const string PpChildClassName = "paneClassDC";

        /// <summary>
        /// Class of the window PowerPoint shows while zooming into the slide.
        /// </summary>
        public const string PpOpticalZoomClassName = "OpticalZoomClass";

        private const int PollIntervalMs = 300;

        private readonly EApplication_Event _applicationEvents;
        private readonly object _lock = new object();
        private Timer _timer;
        private int _currentSlideId = -1;
        private bool _isChildClassPresent;
        private bool _isOpticalZoomClassPresent;
        private bool _isWindowInvalidRaised;
        private bool _isDisposed;

        public SlideShowTracker(EApplication_Event applicationEvents, SlideShowWindow slideShowWindow, string officeVersion)
        {
            _applicationEvents = applicationEvents;
            SlideShowWindow = slideShowWindow;
            _applicationEvents.SlideShowNextSlide += ApplicationEvents_SlideShowNextSlide;
        }

        public event EventHandler SlideShowWindowInvalid;
        public event EventHandler<int> SlideIdChanged;
        public event EApplication_SlideShowNextSlideEventHandler SlideShowNextSlide;
        public event EventHandler<bool> PpChildClassExistenceChanged;
        public event EventHandler<bool> PpOpticalZoomClassExistenceChanged;

        public SlideShowWindow SlideShowWindow { get; }

        /// <summary>
        /// Starts polling the window. With initializeWindowStateBeforeStart the current slide and
        /// child windows are read first, so what is already there raises no event.
        /// </summary>
        public void Start(bool initializeWindowStateBeforeStart = false)
        {
            if (_isDisposed) return;

            if (initializeWindowStateBeforeStart)
            {
                lock (_lock)
                {
                    TryGetSlideId(out _currentSlideId);
                    var hWnd = GetWindowHandle();
                    _isChildClassPresent = HasChild(hWnd, PpChildClassName);
                    _isOpticalZoomClassPresent = HasChild(hWnd, PpOpticalZoomClassName);
                }
            }

            _timer?.Dispose();
            _timer = new Timer(_ => Poll(), null, PollIntervalMs, PollIntervalMs);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            Stop();
            _applicationEvents.SlideShowNextSlide -= ApplicationEvents_SlideShowNextSlide;
            SlideShowWindowInvalid = null;
            SlideIdChanged = null;
            SlideShowNextSlide = null;
            PpChildClassExistenceChanged = null;
            PpOpticalZoomClassExistenceChanged = null;
        }

        private void ApplicationEvents_SlideShowNextSlide(SlideShowWindow Wn)
        {
            if (_isDisposed || !IsTrackedWindow(Wn)) return;

            CheckSlideId();
            SlideShowNextSlide?.Invoke(Wn);
        }

        /// <summary>
        /// One look at the window: the slide on screen, PowerPoint's own windows over it, and
        /// whether it can still be read.
        /// </summary>
        private void Poll()
        {
            if (_isDisposed) return;

            try
            {
                if (!CheckSlideId()) return;

                var hWnd = GetWindowHandle();
                bool isChildClassPresent = HasChild(hWnd, PpChildClassName);
                bool isOpticalZoomClassPresent = HasChild(hWnd, PpOpticalZoomClassName);

                if (isChildClassPresent != _isChildClassPresent)
                {
                    _isChildClassPresent = isChildClassPresent;
                    PpChildClassExistenceChanged?.Invoke(this, isChildClassPresent);
                }

                if (isOpticalZoomClassPresent != _isOpticalZoomClassPresent)
                {
                    _isOpticalZoomClassPresent = isOpticalZoomClassPresent;
                    PpOpticalZoomClassExistenceChanged?.Invoke(this, isOpticalZoomClassPresent);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{nameof(SlideShowTracker)}.{nameof(Poll)}: {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the slide on screen and raises SlideIdChanged when it is another one. Returns false
        /// (raising SlideShowWindowInvalid once) when the window can't be read.
        /// </summary>
        private bool CheckSlideId()
        {
            int slideId;
            lock (_lock)
            {
                if (!TryGetSlideId(out slideId))
                {
                    if (!_isWindowInvalidRaised)
                    {
                        _isWindowInvalidRaised = true;
                        SlideShowWindowInvalid?.Invoke(this, EventArgs.Empty);
                    }
                    return false;
                }

                _isWindowInvalidRaised = false;
                if (slideId == _currentSlideId) return true;
                _currentSlideId = slideId;
            }

            SlideIdChanged?.Invoke(this, slideId);
            return true;
        }

        private bool TryGetSlideId(out int slideId)
        {
            try
            {
                slideId = SlideShowWindow.View.Slide.SlideID;
                return true;
            }
            catch (Exception)
            {
                slideId = -1;
                return false;
            }
        }

        private bool IsTrackedWindow(SlideShowWindow wn)
        {
            try
            {
                return wn == SlideShowWindow || wn.HWND == SlideShowWindow.HWND;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private IntPtr GetWindowHandle()
        {
            try
            {
                return new IntPtr(SlideShowWindow.HWND);
            }
            catch (Exception)
            {
                return IntPtr.Zero;
            }
        }

        private static bool HasChild(IntPtr hWnd, string className)
        {
            if (hWnd == IntPtr.Zero) return false;
            IntPtr child = User32.FindWindowEx(hWnd, IntPtr.Zero, className, null);
            return child != IntPtr.Zero && User32.IsWindowVisible(child);
        }
    }
}
