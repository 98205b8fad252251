/*
 * Sizes and places WPF pop-up windows over the slide-show window. Native window rectangles are in
 * device pixels, and WPF positions are in device-independent units, so values are converted by the
 * window's DPI scale. SetWindowSizeAndPosition either centers the window on the owner handle's
 * rectangle or hands off to PositionOnParentWindow, which sizes the pop-up to a share of the
 * slide. Both paths rely on GetScalingFactor and on GetNonClientSize, which reads border and title
 * sizes from the native handle.
 */
using System;
using System.Drawing;
using System.Windows;
using CalvoDor2.Controls.Helpers;
using System.Windows.Interop;
using System.Windows.Media;
using NextOverlays.Location.Trackers;
using Size = System.Windows.Size;

namespace CalvoDor2.Controls.Extensions
{
    public static class WindowExtension
    {
        /// <summary>
        /// Position the window on its parent
        /// </summary>
        /// <param name="window">Window to position</param>
        /// <param name="owner">parent window</param>
        /// <param name="size">Slide size</param>
        /// <param name="smaller">Decrease size of width and height</param>
        /// <param name="isCenterScreen">Set to center screen</param>
        /// <param name="isTimer">Timer won't be positioned if true</param>
        /// <param name="isSlideShowOnBoarding">Slideshow onboarding window</param>
        public static void SetWindowSizeAndPosition(this Window window, IntPtr owner, SizeF? size = null, bool smaller = false, bool isCenterScreen = false, bool isTimer = false, bool isSlideShowOnBoarding = false)
        {
            // Any exception from measuring or positioning is logged at debug level and swallowed,
            // leaving the window where it was.
            try
            {
                // Without a slide size only centering is possible, because PositionOnParentWindow
                // reads size.Value.
                if (isCenterScreen || !size.HasValue)
                {
                    User32.Rect pptRect = new User32.Rect();

                    //Get PPT dimensions
                    User32.GetWindowRect(owner, ref pptRect);

                    //Container window sizes
                    double pptWidth = pptRect.right - pptRect.left;
                    double pptHeight = pptRect.bottom - pptRect.top;

                    //Get the scaling factor
                    var dpr = window.GetScalingFactor();

                    //Get Top of windows, minus the actual window height + borders
                    double winHeight = window.ActualHeight - window.GetTopAndBottomBorderHeight();


                    // ActualWidth is in WPF units, so it is scaled to pixels, centered within the
                    // owner's rectangle and scaled back for Left. E.g. owner left 0 and width
                    // 1920, ActualWidth 800 and scale 1.5 give (1920 − 1200) / 2 = 360 pixels, so
                    // Left = 240.
                    var left = (pptWidth - (window.ActualWidth * dpr.Item1)) / 2 + pptRect.left;
                    // The vertical centering uses winHeight, which is the window's height minus
                    // its border and title height.
                    var top = (pptHeight - (winHeight) * dpr.Item2) / 2 + pptRect.top;

                    window.Left = left / dpr.Item1;
                    window.Top = top / dpr.Item2;

                    window.Focus();
                }
                else
                    PositionOnParentWindow(window, size, owner, smaller, isTimer, isSlideShowOnBoarding);
            }
            catch (Exception x)
            {
                Calvodor2.Logging.LogService.LogDebug(x.ToString());
            }
        }

        /// <summary>
        /// Get the top and bottom borders
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static double GetTopAndBottomBorderHeight(this Window window)
        {
            //Get UI scaling
            var dpr = window.GetScalingFactor();

            //Accomodate borders and title size
            var extraHeight = window.GetNonClientSize().Height / dpr.Item2;
            // GetNonClientSize returns pixels, and dividing by the vertical scale gives WPF units;
            // e.g. 39 pixels at scale 1.5 become 26.
            return extraHeight;
        }

        /// <summary>
        /// Get left and right borders
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static double GetLeftAndRightBorderWidth(this Window window)
        {
            //Get UI scaling
            var dpr = window.GetScalingFactor();

            //Accomodate borders and title size
            var extraWidth = window.GetNonClientSize().Width / dpr.Item1;
            return extraWidth;
        }

        /// <summary>
        /// Get Window border size
        /// </summary>
        /// <param name="w"></param>
        /// <returns></returns>
        public static Size GetNonClientSize(this Window w)
        {
            var clientRect = new User32.Rect();
            var windowRect = new User32.Rect();

            // Side effect: a minimized window is switched back to Normal before its rectangles are
            // read.
            if (w.WindowState == WindowState.Minimized)
                w.WindowState = WindowState.Normal;

            //Get Window Handle
            var hWnd = new WindowInteropHelper(w).Handle;

            User32.GetWindowRect(hWnd, ref windowRect);
            User32.GetClientRect(hWnd, ref clientRect);

            //Calculate size of borders
            var width = (windowRect.right - clientRect.right + clientRect.left) - windowRect.left;
            var height = (windowRect.bottom - clientRect.bottom + clientRect.top) - windowRect.top;

            return new Size(width, height);
        }

        /// <summary>
        /// Get Client size of window.
        /// We want to get the sum of our height/width and window borders
        /// </summary>
        /// <param name="w"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static Size GetClientSize(this Window w, double width, double height)
        {
            // The border size is subtracted in pixels without scaling, so width and height should
            // also be pixel values.
            Size nonClientSize = w.GetNonClientSize();
            return new Size(width - nonClientSize.Width, height - nonClientSize.Height);
        }

        /// <summary>
        /// Position the window according to parent's dimensions
        /// </summary>
        /// <param name="w"></param>
        /// <param name="size"></param>
        /// <param name="pptWindowHandle"></param>
        /// <param name="smaller"></param>
        /// <param name="isTimer"></param>
        /// <param name="isSlideShowOnBoarding"></param>
        /// <returns></returns>
        private static bool PositionOnParentWindow(Window w, SizeF? size, IntPtr pptWindowHandle, bool smaller, bool isTimer, bool isSlideShowOnBoarding)
        {

            // Runs only with a slide size present. rect.Slide supplies the slide's width and
            // height and rect.Window the area to center in, both treated as pixels since every
            // result is divided by the scale.
            var rect = PptWindowTracker.GetPptRect(pptWindowHandle, size.Value.Width, size.Value.Height);
            var dpr = w.GetScalingFactor();

            var dx = dpr.Item1;
            var dy = dpr.Item2;

            float newHeight;
            double newWidth, newClientHeight;
            // ratio is the pop-up's width-to-height ratio and ratioFactor is its share of the
            // slide: 0.85 normally or 0.75 when smaller is set. The timer and onboarding branches
            // override both.
            double ratio = 1.5625;
            float ratioFactor = smaller ? 0.75f : 0.85f;

            if (isTimer)
            {
                // Timer: height is 24% of the slide height and width is 2.14 times that height,
                // centered in the window area.
                ratioFactor = 0.24f;
                ratio = 2.14;
                newHeight = (float)rect.Slide.Height * ratioFactor;
                double newSlideWidth = newHeight * ratio;
                w.Left = (rect.Window.Left + (rect.Window.Width - newSlideWidth) / 2) / dx;
                w.Top = (rect.Window.Top + (rect.Window.Height - newHeight) / 2) / dy;
                // newClientHeight holds the pop-up's client height in WPF units.
                newClientHeight = newHeight / dy;
                newWidth = newSlideWidth / dx;
            }
            else if (isSlideShowOnBoarding)
            {
                // Onboarding: height is 70% of the slide height and width is 1.375 times that
                // height.
                ratioFactor = 0.7f;
                ratio = 1.375;
                newHeight = (float)rect.Slide.Height * ratioFactor;
                double newSlideWidth = newHeight * ratio;
                w.Left = (rect.Window.Left + (rect.Window.Width - newSlideWidth) / 2) / dx;
                w.Top = (rect.Window.Top + (rect.Window.Height - newHeight) / 2) / dy;
                newClientHeight = newHeight / dy;
                newWidth = newSlideWidth / dx;
            }
            else if ((rect.Slide.Width / rect.Slide.Height) > ratio)
            {
                // A slide wider than the ratio is height-bound; e.g. 1920×1080 (1.78 > 1.5625)
                // gives height 0.85 × 1080 = 918 and width 918 × 1.5625 ≈ 1434.4 pixels.
                newHeight = (float)rect.Slide.Height * ratioFactor;
                double newSlideWidth = newHeight * ratio;
                w.Left = (rect.Window.Left + (rect.Window.Width - newSlideWidth) / 2) / dx;
                w.Top = (rect.Window.Top + (rect.Window.Height - newHeight) / 2) / dy;
                newClientHeight = newHeight / dy;
                newWidth = newSlideWidth / dx;
            }
            else
            {
                // Otherwise the width binds; e.g. a 1440×1080 slide gives width 0.85 × 1440 = 1224
                // and height 1224 / 1.5625 ≈ 783.4 pixels.
                newWidth = (float)rect.Slide.Width * ratioFactor;
                double newSlideHeight = newWidth / ratio;
                w.Left = (rect.Window.Left + (rect.Window.Width - newWidth) / 2) / dx;
                w.Top = (rect.Window.Top + (rect.Window.Height - newSlideHeight) / 2) / dy;
                newWidth = newWidth / dx;
                newClientHeight = newSlideHeight / dy;
            }

            var nonClientSize = w.GetNonClientSize();

            // The borders are added on top so that the client area, not the outer frame, gets the
            // computed size; Left and Top were centered on that client size.
            w.Width = newWidth + nonClientSize.Width / dx;
            w.Height = newClientHeight + nonClientSize.Height / dy;
            w.Focus();

            return true;
        }

        /// <summary>
        /// Get Window dpi scaling
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public static ValueTuple<double, double> GetScalingFactor(this Window window)
        {
            try
            {
                // DpiScaleX and DpiScaleY are 1.0 at 96 DPI and 1.5 at 144 DPI. Any failure falls
                // back to (1, 1), treating the screen as unscaled.
                var dpr = VisualTreeHelper.GetDpi(window);

                return new ValueTuple<double, double>(dpr.DpiScaleX, dpr.DpiScaleY);
            }
            catch (Exception)
            {
                return new ValueTuple<double, double>(1, 1);
            }
        }

        /// <summary>
        /// Hide form on Alt+Tab
        /// </summary>
        /// <param name="window"></param>
        public static void HideFromAltTab(this Window window)
        {
            window.ShowInTaskbar = false;
            // Handle is IntPtr.Zero until the native window has been created, so this and the
            // minimize helpers act on a real window only after it exists.
            var hWnd = new WindowInteropHelper(window).Handle;
            User32.HideFromAltTab(hWnd);
        }

        /// <summary>
        /// Disable minimize of window
        /// </summary>
        /// <param name="window"></param>
        public static void DisableMinimizeButton(this Window window)
        {
            var hWnd = new WindowInteropHelper(window).Handle;
            User32.DisableMinimizeButton(hWnd);
        }

        /// <summary>
        /// Enable minimize
        /// </summary>
        /// <param name="window"></param>
        public static void EnableMinimizeButton(this Window window)
        {
            var hWnd = new WindowInteropHelper(window).Handle;
            User32.EnableMinimizeButton(hWnd);
        }
    }
}
