using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using CalvoDor2.Controls.Extensions;
using NextOverlays.Location.Trackers;

namespace Calvodor2.PowerPoint.Views
{
    /// <summary>
    /// Places an overlay window over a part of the slide as the slide show shows it. Slide
    /// rectangles are in slide points. The show's place on screen is the tracker's last reading,
    /// or before its first one, that of the window that owns the overlay, which covers the show.
    /// </summary>
    internal static class OverlayPlacement
    {
        /// <summary>
        /// Null while the window has no owner and the tracker has read nothing.
        /// </summary>
        public static PptRect GetPptRect(Window window, PptWindowTracker tracker, SizeF slideSize)
        {
            if (tracker?.CurrentRect != null && !tracker.CurrentRect.Window.IsEmpty)
            {
                return tracker.CurrentRect;
            }

            var owner = new WindowInteropHelper(window).Owner;
            return owner == IntPtr.Zero ? null : PptWindowTracker.GetPptRect(owner, slideSize.Width, slideSize.Height);
        }

        /// <summary>
        /// Leaves the window where it is while the show's place is unknown or the rectangle is
        /// empty.
        /// </summary>
        public static void Place(Window window, PptWindowTracker tracker, SizeF slideSize, RectangleF slideRect)
        {
            var pptRect = GetPptRect(window, tracker, slideSize);
            if (pptRect == null || pptRect.Slide.IsEmpty || slideRect.IsEmpty || slideSize.Width <= 0)
            {
                return;
            }

            // Screen pixels per slide point; the slide keeps its aspect ratio on screen.
            double scale = pptRect.Slide.Width / slideSize.Width;
            var dpi = window.GetScalingFactor();

            window.Left = (pptRect.Slide.Left + slideRect.Left * scale) / dpi.Item1;
            window.Top = (pptRect.Slide.Top + slideRect.Top * scale) / dpi.Item2;
            window.Width = slideRect.Width * scale / dpi.Item1;
            window.Height = slideRect.Height * scale / dpi.Item2;
        }
    }
}
