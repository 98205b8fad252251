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
    /// rectangles are in slide points; the slide's place on screen comes from the window that owns
    /// the overlay, which covers the slide show.
    /// </summary>
    internal static class OverlayPlacement
    {
        /// <summary>
        /// Returns false, leaving the window where it is, while it has no owner or the rectangle is
        /// empty.
        /// </summary>
        public static bool Place(Window window, SizeF slideSize, RectangleF slideRect)
        {
            var owner = new WindowInteropHelper(window).Owner;
            if (owner == IntPtr.Zero || slideRect.IsEmpty || slideSize.Width <= 0 || slideSize.Height <= 0)
            {
                return false;
            }

            var pptRect = PptWindowTracker.GetPptRect(owner, slideSize.Width, slideSize.Height);
            // Screen pixels per slide point; the slide keeps its aspect ratio on screen.
            double scale = pptRect.Slide.Width / slideSize.Width;
            var dpi = window.GetScalingFactor();

            window.Left = (pptRect.Slide.Left + slideRect.Left * scale) / dpi.Item1;
            window.Top = (pptRect.Slide.Top + slideRect.Top * scale) / dpi.Item2;
            window.Width = slideRect.Width * scale / dpi.Item1;
            window.Height = slideRect.Height * scale / dpi.Item2;
            return true;
        }
    }
}
