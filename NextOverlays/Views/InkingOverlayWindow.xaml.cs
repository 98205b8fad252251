using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Calvodor2.Logging;
using NextOverlays.Extensions;
using NextOverlays.Location.Trackers;
using NextOverlays.Models;
using NextOverlays.PptTags;
using NextOverlays.Trackers.SlideShow;
using NextOverlays.Utilities;
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Models;
using Overlays.Annotations.Elements.Shapes;
using Overlays.Annotations.Elements.Texts;
using PptShape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace NextOverlays.Views
{
    /// <summary>
    /// Transparent window over the slide show where the teacher draws: pen and highlighter ink,
    /// an eraser, shapes and text boxes (annotation hosts on the ink canvas), a laser pointer, and
    /// dragging the slide's movable shapes. In arrow mode clicks pass through to PowerPoint. Each
    /// slide keeps its own ink and annotations while the show moves between slides.
    /// </summary>
    public partial class InkingOverlayWindow : Window, IDisposable
    {
        private const double DefaultShapeThickness = 3d;

        private readonly IntPtr _ownerHandle;
        private readonly PptWindowTracker _pptWindowTracker;
        private readonly SlideShowTracker _slideShowTracker;
        private readonly BoundingBoxHandleProperties _handleProperties;
        private readonly Dispatcher _pptDispatcher;
        private readonly float _slideWidth;
        private readonly float _slideHeight;
        private readonly SyncInkingActionProps _inkingActionProps = new SyncInkingActionProps();
        private readonly Dictionary<int, InkSlideData> _slides = new Dictionary<int, InkSlideData>();

        private InkSlideData _currentSlide;
        private CursorMode _cursorMode = CursorMode.Arrow;
        private ShapeAttributes _shapeAttributes = new ShapeAttributes { Color = Colors.Red, Shape = "rect" };
        private TextAttributes _textAttributes = new TextAttributes { TextColor = Colors.Black };
        private ResizeHostBase _drawingHost;
        private Point _drawingStart;
        private PptShape _draggedShape;
        private Point _dragLast;
        private bool _isDebugMode;
        private bool _isDisposed;

        public InkingOverlayWindow(IntPtr ownerHandle, PptWindowTracker pptWindowTracker, SlideShowTracker slideShowTracker,
            BoundingBoxHandleProperties handleProperties, Dispatcher pptDispatcher, bool isFreeVersion, float slideWidth, float slideHeight)
        {
            InitializeComponent();

            _ownerHandle = ownerHandle;
            _pptWindowTracker = pptWindowTracker;
            _slideShowTracker = slideShowTracker;
            _handleProperties = handleProperties ?? new BoundingBoxHandleProperties();
            _pptDispatcher = pptDispatcher;
            _slideWidth = slideWidth;
            _slideHeight = slideHeight;
            IsFreeVersion = isFreeVersion;

            SlideArea.Width = slideWidth;
            SlideArea.Height = slideHeight;

            _currentSlide = NewSlideData(ReadCurrentSlideId());
            _slides[_currentSlide.Id] = _currentSlide;
            InkCanvas.Strokes = _currentSlide.Strokes;

            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged += PptWindowTracker_PptRectChanged;
            }
            if (_slideShowTracker != null)
            {
                _slideShowTracker.SlideIdChanged += SlideShowTracker_SlideIdChanged;
            }

            SourceInitialized += (s, e) =>
            {
                PlaceOverSlideShow(PptWindowTracker.GetPptRect(_ownerHandle, _slideWidth, _slideHeight));
                ApplyClickThrough();
            };
        }

        public event EventHandler<InkingActionsUpdatedEventArgs> InkingActionsChanged;

        public bool IsFreeVersion { get; }

        #region Modes

        public void SetCursorArrow()
        {
            SetMode(CursorMode.Arrow, InkCanvasEditingMode.None);
        }

        public void SetPen(Color color, double thickness)
        {
            InkCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = color,
                Width = thickness,
                Height = thickness,
                FitToCurve = true,
                IsHighlighter = false,
                StylusTip = StylusTip.Ellipse
            };
            SetMode(CursorMode.Pen, InkCanvasEditingMode.Ink);
        }

        public void SetHighlighter(Color color, double height)
        {
            InkCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = color,
                Width = Math.Max(height / 2d, 1d),
                Height = height,
                FitToCurve = true,
                IsHighlighter = true,
                StylusTip = StylusTip.Rectangle
            };
            SetMode(CursorMode.Highlighter, InkCanvasEditingMode.Ink);
        }

        /// <summary>
        /// Erasing by point cuts strokes where the eraser passes; otherwise a touched stroke goes
        /// whole. A click on an annotation removes it.
        /// </summary>
        public void SetEraser(bool isEraseByPoint, double thickness)
        {
            var size = Math.Max(thickness, 1d);
            InkCanvas.EraserShape = new EllipseStylusShape(size, size);
            SetMode(CursorMode.Eraser,
                isEraseByPoint ? InkCanvasEditingMode.EraseByPoint : InkCanvasEditingMode.EraseByStroke);
        }

        /// <summary>
        /// Drawing on empty canvas adds a shape of the kind given ("rect", "ellipse", "triangle",
        /// "line", "arrow"); a click on an annotation selects it to move or resize it.
        /// </summary>
        public void SetShape(ShapeAttributes shapeAttributes)
        {
            _shapeAttributes = shapeAttributes;
            SetMode(CursorMode.Shape, InkCanvasEditingMode.Select);
        }

        /// <summary>
        /// A click on empty canvas opens a text box there; a click in a text box edits it.
        /// </summary>
        public void SetText(TextAttributes textAttributes)
        {
            _textAttributes = textAttributes;
            SetMode(CursorMode.Text, InkCanvasEditingMode.None);
        }

        public void SetLaser()
        {
            SetMode(CursorMode.Laser, InkCanvasEditingMode.None);
        }

        /// <summary>
        /// The slide's movable shapes can be dragged to another place on the slide.
        /// </summary>
        public void SetMovableAsset()
        {
            SetMode(CursorMode.MovableAsset, InkCanvasEditingMode.None);
        }

        public void ToggleDebugMode()
        {
            _isDebugMode = !_isDebugMode;
            DebugFrame.Visibility = _isDebugMode ? Visibility.Visible : Visibility.Collapsed;
            LogService.LogDebug($"{nameof(InkingOverlayWindow)}: debug mode {_isDebugMode}, slide {_currentSlide?.Id}, mode {_cursorMode}");
        }

        /// <summary>
        /// Gives the keyboard back to the slide show, so its keys work again.
        /// </summary>
        public void SetPptWindowFocus()
        {
            IntPtr hWnd = _ownerHandle;
            try
            {
                if (_slideShowTracker != null)
                {
                    hWnd = new IntPtr(_slideShowTracker.SlideShowWindow.HWND);
                }
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{nameof(SetPptWindowFocus)}: {ex.Message}");
            }

            if (hWnd == IntPtr.Zero) return;
            User32.SetForegroundWindow(hWnd);
            User32.SetFocus(hWnd);
        }

        private void SetMode(CursorMode cursorMode, InkCanvasEditingMode editingMode)
        {
            EndDrawing();
            _cursorMode = cursorMode;
            InkCanvas.Select(new StrokeCollection(), new UIElement[0]);
            InkCanvas.EditingMode = editingMode;
            InkCanvas.UseCustomCursor = cursorMode == CursorMode.Laser || cursorMode == CursorMode.Shape
                || cursorMode == CursorMode.Text || cursorMode == CursorMode.MovableAsset;
            InkCanvas.Cursor = cursorMode == CursorMode.Laser ? Cursors.None
                : cursorMode == CursorMode.Shape ? Cursors.Cross
                : cursorMode == CursorMode.Text ? Cursors.IBeam
                : cursorMode == CursorMode.MovableAsset ? Cursors.Hand
                : null;
            LaserPointer.Visibility = Visibility.Collapsed;
            ApplyClickThrough();
        }

        /// <summary>
        /// In arrow mode the window lets every click through to the slide show.
        /// </summary>
        private void ApplyClickThrough()
        {
            var hWnd = new WindowInteropHelper(this).Handle;
            if (hWnd == IntPtr.Zero) return;
            User32.SetClickThrough(hWnd, _cursorMode == CursorMode.Arrow);
        }

        #endregion

        #region Inking actions

        public void ResetInkingActionProps()
        {
            _inkingActionProps.Reset();
            RaiseInkingActionsChanged();
        }

        private void RaiseInkingActionsChanged()
        {
            InkingActionsChanged?.Invoke(this, new InkingActionsUpdatedEventArgs { InkingActionProps = _inkingActionProps.DeepCopy() });
        }

        private void InkCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            _inkingActionProps.IncrementInk();
            RaiseInkingActionsChanged();
        }

        #endregion

        #region Mouse

        private void InkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var point = e.GetPosition(InkCanvas);
            switch (_cursorMode)
            {
                case CursorMode.Shape:
                    if (IsOnSelectionOrHost(e, point)) return;
                    InkCanvas.Select(new StrokeCollection(), new UIElement[0]);
                    BeginShape(point);
                    e.Handled = true;
                    break;

                case CursorMode.Text:
                    // A click on an annotation goes to it (a text box takes the caret).
                    if (FindHost(e.OriginalSource as DependencyObject) != null) return;
                    AddTextBox(point);
                    e.Handled = true;
                    break;

                case CursorMode.Eraser:
                    var host = FindHost(e.OriginalSource as DependencyObject);
                    if (host != null)
                    {
                        InkCanvas.Children.Remove(host);
                        e.Handled = true;
                    }
                    break;

                case CursorMode.MovableAsset:
                    _draggedShape = FindMovableShape(point);
                    if (_draggedShape != null)
                    {
                        _dragLast = point;
                        InkCanvas.CaptureMouse();
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void InkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var point = e.GetPosition(InkCanvas);
            switch (_cursorMode)
            {
                case CursorMode.Laser:
                    LaserPointer.Visibility = Visibility.Visible;
                    Canvas.SetLeft(LaserPointer, point.X - LaserPointer.Width / 2);
                    Canvas.SetTop(LaserPointer, point.Y - LaserPointer.Height / 2);
                    break;

                case CursorMode.Shape:
                    if (_drawingHost != null)
                    {
                        SizeShape(_drawingHost, _drawingStart, point);
                        e.Handled = true;
                    }
                    break;

                case CursorMode.MovableAsset:
                    if (_draggedShape != null)
                    {
                        var delta = point - _dragLast;
                        _dragLast = point;
                        try
                        {
                            _draggedShape.Left += (float)delta.X;
                            _draggedShape.Top += (float)delta.Y;
                        }
                        catch (Exception ex)
                        {
                            LogService.LogDebug($"{nameof(InkingOverlayWindow)}: moving a movable shape failed: {ex.Message}");
                            _draggedShape = null;
                            InkCanvas.ReleaseMouseCapture();
                        }
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void InkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_cursorMode == CursorMode.Shape && _drawingHost != null)
            {
                SizeShape(_drawingHost, _drawingStart, e.GetPosition(InkCanvas));
                InkCanvas.UpdateLayout();
                var host = _drawingHost;
                EndDrawing();
                if (host.IsInitialSizeTooSmall())
                {
                    InkCanvas.Children.Remove(host);
                }
                else
                {
                    _inkingActionProps.IncrementAddShape();
                    RaiseInkingActionsChanged();
                }
                e.Handled = true;
            }
            else if (_cursorMode == CursorMode.MovableAsset && _draggedShape != null)
            {
                _draggedShape = null;
                InkCanvas.ReleaseMouseCapture();
                _inkingActionProps.IncrementDragObject();
                RaiseInkingActionsChanged();
                e.Handled = true;
            }
        }

        private void InkCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            LaserPointer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True when the click lands on the current selection or on an annotation, which it then
        /// selects; the canvas moves or resizes it from there.
        /// </summary>
        private bool IsOnSelectionOrHost(MouseButtonEventArgs e, Point point)
        {
            if (InkCanvas.GetSelectedElements().Count > 0 && InkCanvas.HitTestSelection(point) != InkCanvasSelectionHitResult.None)
            {
                return true;
            }

            var host = FindHost(e.OriginalSource as DependencyObject);
            if (host == null) return false;
            InkCanvas.Select(new StrokeCollection(), new UIElement[] { host });
            return true;
        }

        private ResizeHostBase FindHost(DependencyObject source)
        {
            while (source != null && !(source is InkCanvas))
            {
                if (source is ResizeHostBase host && InkCanvas.Children.Contains(host)) return host;
                source = source is Visual || source is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(source)
                    : LogicalTreeHelper.GetParent(source);
            }
            return null;
        }

        #endregion

        #region Shapes and text

        private void BeginShape(Point point)
        {
            ResizeHostBase host;
            switch (_shapeAttributes.Shape)
            {
                case "ellipse": host = new EllipseResizeHost(_handleProperties); break;
                case "triangle": host = new TriangleResizeHost(_handleProperties); break;
                case "line": host = new LineResizeHost(_handleProperties); break;
                case "arrow": host = new LineArrowResizeHost(_handleProperties); break;
                default: host = new RectangleResizeHost(_handleProperties); break;
            }

            host.Stroke = new SolidColorBrush(_shapeAttributes.Color);
            host.StrokeThickness = DefaultShapeThickness;
            if (host is BoundingBoxHostBase boxHost && _shapeAttributes.IsFilled)
            {
                boxHost.IsFilled = true;
                boxHost.Fill = new SolidColorBrush(_shapeAttributes.Color);
            }

            _drawingHost = host;
            _drawingStart = point;
            SizeShape(host, point, point);
            InkCanvas.Children.Add(host);
            InkCanvas.CaptureMouse();
        }

        private static void SizeShape(ResizeHostBase host, Point start, Point end)
        {
            if (host is TwoPointsHostBase twoPoints)
            {
                twoPoints.SetPoints(start, end);
                return;
            }

            InkCanvas.SetLeft(host, Math.Min(start.X, end.X));
            InkCanvas.SetTop(host, Math.Min(start.Y, end.Y));
            host.Width = Math.Abs(end.X - start.X);
            host.Height = Math.Abs(end.Y - start.Y);
        }

        private void EndDrawing()
        {
            if (_drawingHost == null) return;
            _drawingHost = null;
            InkCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Opens a text box at the point. It counts as added once it loses the keyboard with some
        /// text in it, and goes away if left empty.
        /// </summary>
        private void AddTextBox(Point point)
        {
            var host = new TextResizeHost(_handleProperties)
            {
                Stroke = new SolidColorBrush(_textAttributes.TextColor),
                IsFilled = _textAttributes.BgColor.HasValue,
                Fill = _textAttributes.BgColor.HasValue ? new SolidColorBrush(_textAttributes.BgColor.Value) : null
            };
            InkCanvas.SetLeft(host, point.X);
            InkCanvas.SetTop(host, point.Y);

            bool isCounted = false;
            host.LostKeyboardFocus += (s, e) =>
            {
                if (host.IsKeyboardFocusWithin) return;
                if (host.IsInitialSizeTooSmall())
                {
                    InkCanvas.Children.Remove(host);
                }
                else if (!isCounted)
                {
                    isCounted = true;
                    _inkingActionProps.IncrementAddTextbox();
                    RaiseInkingActionsChanged();
                }
            };
            host.Loaded += (s, e) => host.BeginEdit();
            InkCanvas.Children.Add(host);
            Activate();
        }

        #endregion

        #region Movable shapes

        /// <summary>
        /// The topmost movable shape of the slide on screen under the point (in slide points).
        /// </summary>
        private PptShape FindMovableShape(Point point)
        {
            try
            {
                var slide = _slideShowTracker?.SlideShowWindow.View.Slide;
                if (slide == null) return null;

                return slide.Shapes.Cast<PptShape>().Reverse().FirstOrDefault(s =>
                    s.HasMovableTag()
                    && point.X >= s.Left && point.X <= s.Left + s.Width
                    && point.Y >= s.Top && point.Y <= s.Top + s.Height);
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{nameof(FindMovableShape)}: {ex.Message}");
                return null;
            }
        }

        #endregion

        #region Slides

        /// <summary>
        /// Every slide's ink and annotations so far, the slide on screen included.
        /// </summary>
        internal List<InkSlideData> GetInkSlideData()
        {
            StoreCurrentSlide();
            return _slides.Values.ToList();
        }

        private void SlideShowTracker_SlideIdChanged(object sender, int slideId)
        {
            Dispatcher.BeginInvoke(new Action(() => SwitchToSlide(slideId)));
        }

        /// <summary>
        /// Puts the ink and annotations of the slide left aside and shows those of the slide now on
        /// screen (none the first time).
        /// </summary>
        private void SwitchToSlide(int slideId)
        {
            if (_isDisposed || _currentSlide.Id == slideId) return;

            EndDrawing();
            InkCanvas.Select(new StrokeCollection(), new UIElement[0]);
            StoreCurrentSlide();
            InkCanvas.Children.Clear();

            if (!_slides.TryGetValue(slideId, out var data))
            {
                data = NewSlideData(slideId);
                _slides[slideId] = data;
            }

            _currentSlide = data;
            InkCanvas.Strokes = data.Strokes;
            foreach (var element in data.Elements)
            {
                InkCanvas.Children.Add(element);
            }
        }

        private void StoreCurrentSlide()
        {
            _currentSlide.Strokes = InkCanvas.Strokes;
            _currentSlide.Elements = InkCanvas.Children.Cast<UIElement>().ToList();
        }

        private InkSlideData NewSlideData(int slideId)
        {
            int number = -1;
            try
            {
                number = _slideShowTracker?.SlideShowWindow.View.Slide.SlideIndex ?? -1;
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{nameof(NewSlideData)}: {ex.Message}");
            }

            return new InkSlideData
            {
                Id = slideId,
                Number = number,
                StrokesId = Guid.NewGuid().ToString(),
                Strokes = new StrokeCollection(),
                Elements = new List<UIElement>()
            };
        }

        private int ReadCurrentSlideId()
        {
            try
            {
                return _slideShowTracker?.SlideShowWindow.View.Slide.SlideID ?? -1;
            }
            catch (Exception ex)
            {
                LogService.LogDebug($"{nameof(ReadCurrentSlideId)}: {ex.Message}");
                return -1;
            }
        }

        #endregion

        #region Placement

        private void PptWindowTracker_PptRectChanged(object sender, PptRect rect)
        {
            Dispatcher.BeginInvoke(new Action(() => PlaceOverSlideShow(rect)));
        }

        /// <summary>
        /// Covers the slide-show window; the slide area inside scales to the slide as it is shown.
        /// </summary>
        private void PlaceOverSlideShow(PptRect rect)
        {
            if (_isDisposed || rect == null || rect.Window.IsEmpty) return;

            var dpi = VisualTreeHelper.GetDpi(this);
            var place = rect.Window.ToDpiAware(dpi.DpiScaleX, dpi.DpiScaleY);
            Left = place.Left;
            Top = place.Top;
            Width = place.Width;
            Height = place.Height;
        }

        #endregion

        public void Dispose()
        {
            if (_isDisposed) return;
            _isDisposed = true;

            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged -= PptWindowTracker_PptRectChanged;
            }
            if (_slideShowTracker != null)
            {
                _slideShowTracker.SlideIdChanged -= SlideShowTracker_SlideIdChanged;
            }

            InkingActionsChanged = null;
            Close();
        }
    }
}
