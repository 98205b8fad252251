using System;
using System.Windows.Media;
using NextOverlays.Models;
using NextOverlays.Views;

namespace NextOverlays.Services
{
    /// <summary>
    /// What the slide-show toolbar asks of the inking overlay: each call switches the overlay's
    /// tool, on the overlay's own thread.
    /// </summary>
    public class InkOverlayStateService
    {
        private readonly InkingOverlayWindow _inkingOverlayWindow;

        public InkOverlayStateService(InkingOverlayWindow inkingOverlayWindow)
        {
            _inkingOverlayWindow = inkingOverlayWindow;
        }

        public void SetCursorArrow()
        {
            OnOverlay(() => _inkingOverlayWindow.SetCursorArrow());
        }

        public void SetCursorLaser()
        {
            OnOverlay(() => _inkingOverlayWindow.SetLaser());
        }

        public void SetCursorMovableAsset()
        {
            OnOverlay(() => _inkingOverlayWindow.SetMovableAsset());
        }

        public void SetCursorEraser(bool isEraseByPoint, double thickness)
        {
            OnOverlay(() => _inkingOverlayWindow.SetEraser(isEraseByPoint, thickness));
        }

        /// <summary>
        /// shape is one of "rect", "ellipse", "triangle", "line", "arrow".
        /// </summary>
        public void SetCursorShape(Color color, string shape, bool isFilled)
        {
            OnOverlay(() => _inkingOverlayWindow.SetShape(new ShapeAttributes { Color = color, Shape = shape, IsFilled = isFilled }));
        }

        public void SetCursorText(Color textColor, Color? bgColor)
        {
            OnOverlay(() => _inkingOverlayWindow.SetText(new TextAttributes { TextColor = textColor, BgColor = bgColor }));
        }

        public void SetNextOverlayPen(Color color, double thickness)
        {
            OnOverlay(() => _inkingOverlayWindow.SetPen(color, thickness));
        }

        public void SetNextOverlayHighlighter(Color color, double height)
        {
            OnOverlay(() => _inkingOverlayWindow.SetHighlighter(color, height));
        }

        public void ToggleDebugMode()
        {
            OnOverlay(() => _inkingOverlayWindow.ToggleDebugMode());
        }

        public void SetPptWindowFocus()
        {
            OnOverlay(() => _inkingOverlayWindow.SetPptWindowFocus());
        }

        private void OnOverlay(Action action)
        {
            if (_inkingOverlayWindow == null) return;
            _inkingOverlayWindow.Dispatcher.Invoke(action);
        }
    }
}
