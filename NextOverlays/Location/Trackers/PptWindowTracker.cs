using System;
using System.Windows;
using System.Windows.Threading;
using Calvodor2.Logging;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Extensions;
using NextOverlays.Utilities;

namespace NextOverlays.Location.Trackers
{
    /// <summary>
    /// Follows the slide-show window: while started it reads the window's place on screen on the
    /// given dispatcher and raises PptRectChanged whenever the window or the slide in it moves or
    /// changes size.
    /// </summary>
    public class PptWindowTracker : IDisposable
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(250);

        private readonly SlideShowWindow _slideShowWindow;
        private readonly DispatcherTimer _timer;
        private bool _isDisposed;

        public PptWindowTracker(SlideShowWindow slideShowWindow, Dispatcher dispatcher)
        {
            _slideShowWindow = slideShowWindow;
            _timer = new DispatcherTimer(Interval, DispatcherPriority.Background, (s, e) => Update(), dispatcher);
            _timer.Stop();
        }

        public event EventHandler<PptRect> PptRectChanged;

        /// <summary>
        /// The last place read; null before the first read.
        /// </summary>
        public PptRect CurrentRect { get; private set; }

        public void Start()
        {
            if (_isDisposed) return;
            Update();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;
            _timer.Stop();
            PptRectChanged = null;
        }

        /// <summary>
        /// The window's rectangle and the slide's rectangle inside it, for a slide of the given size
        /// in points. An invalid handle gives empty rectangles.
        /// </summary>
        public static PptRect GetPptRect(IntPtr hWnd, float slideWidth, float slideHeight)
        {
            var nativeRect = new User32.Rect();
            if (hWnd == IntPtr.Zero || !User32.GetWindowRect(hWnd, ref nativeRect))
            {
                return new PptRect { Window = Rect.Empty, Slide = Rect.Empty };
            }

            var window = nativeRect.ToRect();
            return new PptRect { Window = window, Slide = FitSlide(window, slideWidth, slideHeight) };
        }

        /// <summary>
        /// The largest rectangle of the slide's aspect ratio that fits the window, centred in it.
        /// </summary>
        internal static Rect FitSlide(Rect window, float slideWidth, float slideHeight)
        {
            if (slideWidth <= 0 || slideHeight <= 0 || window.Width <= 0 || window.Height <= 0)
            {
                return window;
            }

            double scale = Math.Min(window.Width / slideWidth, window.Height / slideHeight);
            double width = slideWidth * scale;
            double height = slideHeight * scale;
            return new Rect(window.Left + (window.Width - width) / 2, window.Top + (window.Height - height) / 2, width, height);
        }

        private void Update()
        {
            try
            {
                var hWnd = new IntPtr(_slideShowWindow.HWND);
                var pageSetup = _slideShowWindow.Presentation.PageSetup;
                var rect = GetPptRect(hWnd, pageSetup.SlideWidth, pageSetup.SlideHeight);
                if (!rect.Equals(CurrentRect))
                {
                    CurrentRect = rect;
                    PptRectChanged?.Invoke(this, rect);
                }
            }
            catch (Exception ex)
            {
                // The window may be going away with the show; the next tick or Stop settles it.
                LogService.LogDebug($"{nameof(PptWindowTracker)}: {ex.Message}");
            }
        }
    }
}
