/*
 * Shows shape, colour and fill choices for drawing a shape, and reports all three together
 * whenever one changes. OnApplyTemplate looks up the five shape buttons, the colour list and the
 * two fill buttons, hooks their change events and applies the preset from SetInitialState once.
 * GetEventArgs reads the three choices and stores them in ShapeAttributesEventArgs, and the
 * handlers pass them to ShapeAttrsChanged. SetSelectedShapeProperties moves the controls from
 * outside without raising that event. It uses _isIgnoreChange as the shared switch that tells the
 * handlers to stay silent.
 */
using CalvoDor2.Controls.Model;
using CalvoDor2.Controls.ViewModel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace CalvoDor2.Controls.CustomControls
{
    [TemplatePart(Name = "PART_RectShapeRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_EllipseShapeRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_TriangleShapeRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_LineShapeRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_ArrowShapeRadio", Type = typeof(RadioButton))]

    [TemplatePart(Name = "PART_ColorsItems", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_NotFillRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_FillRadio", Type = typeof(RadioButton))]
    public class AppV3ShapesSecondaryToolbar : Control
    {
        public const double ExpectedWidth = 420;

        /// <summary>
        /// The property holds this metadata default, Rectangle and not filled, until the first
        /// change is reported.
        /// </summary>
        public static readonly DependencyProperty ShapeAttributesEventArgsProperty =
            DependencyProperty.Register("ShapeAttributesEventArgs", typeof(ShapeAttributesEventArgs), typeof(AppV3ShapesSecondaryToolbar),
                new PropertyMetadata(new ShapeAttributesEventArgs
                {
                    Shape = ToolBarShape.Rectangle,
                    Color = System.Windows.Media.Color.FromRgb(28, 27, 31),
                    IsFilled = false,
                }));


        public event EventHandler<ShapeAttributesEventArgs> ShapeAttrsChanged;

        private RadioButton _rectShapeRadio, _ellipseShapeRadio, _triangleShapeRadio, _lineShapeRadio, _arrowShapeRadio;
        private ListView _colorItemsControl;
        private RadioButton _notFillRadioButton, _fillRadioButton;

        /// <summary>
        /// Ensures the preset is applied on the first template application only.
        /// </summary>
        private bool _isInitialStateLoaded;
        private ToolBarShape _initialShape;
        private System.Windows.Media.Color? _initialColor;
        /// <summary>
        /// False by default, so with no preset the not-filled button is checked on load.
        /// </summary>
        private bool _initialIsFilled;
        /// <summary>
        /// True only while SetSelectedShapeProperties sets the controls; every change handler
        /// checks it and raises nothing in the meantime.
        /// </summary>
        private bool _isIgnoreChange;

        static AppV3ShapesSecondaryToolbar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppV3ShapesSecondaryToolbar),
                new FrameworkPropertyMetadata(typeof(AppV3ShapesSecondaryToolbar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The parts are cast with as and used below without null checks, so the template must
            // provide all eight parts with these names and types.
            _rectShapeRadio = GetTemplateChild("PART_RectShapeRadio") as RadioButton;
            _ellipseShapeRadio = GetTemplateChild("PART_EllipseShapeRadio") as RadioButton;
            _triangleShapeRadio = GetTemplateChild("PART_TriangleShapeRadio") as RadioButton;
            _lineShapeRadio = GetTemplateChild("PART_LineShapeRadio") as RadioButton;
            _arrowShapeRadio = GetTemplateChild("PART_ArrowShapeRadio") as RadioButton;

            _colorItemsControl = GetTemplateChild("PART_ColorsItems") as ListView;
            _notFillRadioButton = GetTemplateChild("PART_NotFillRadio") as RadioButton;
            _fillRadioButton = GetTemplateChild("PART_FillRadio") as RadioButton;

            _rectShapeRadio.Checked += _rectShapeRadio_Checked;
            _ellipseShapeRadio.Checked += _ellipseShapeRadio_Checked;
            _triangleShapeRadio.Checked += _triangleShapeRadio_Checked;
            _lineShapeRadio.Checked += _lineShapeRadio_Checked;
            _arrowShapeRadio.Checked += _arrowShapeRadio_Checked;

            _colorItemsControl.SelectionChanged += _colorItemsControl_SelectionChanged;
            _notFillRadioButton.Checked += _notFillRadioButton_Checked;
            _fillRadioButton.Checked += _fillRadioButton_Checked;

            _colorItemsControl.PreviewKeyDown += ColorItemsControl_PreviewKeyDown;

            // The preset runs with _isIgnoreChange false and the handlers attached, so it raises
            // ShapeAttrsChanged for each control it changes.
            if (_isInitialStateLoaded == false)
            {
                this.SetInitialStateInternal();
                _isInitialStateLoaded = true;
            }
        }

        /// <summary>
        /// Marks all keys on the colour list as handled before the ListView sees them, so the
        /// keyboard never changes the colour selection.
        /// </summary>
        private void ColorItemsControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The shape handlers hook only Checked, so unchecking raises nothing. The newly checked
        /// shape reports the change unless an outside update is in progress.
        /// </summary>
        private void _rectShapeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _ellipseShapeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _triangleShapeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _lineShapeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _arrowShapeRadio_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }


        private void _colorItemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _fillRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _notFillRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                ShapeAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private ShapeAttributesEventArgs GetEventArgs()
        {
            // Falls back to the first colour in ItemsSource when nothing is selected.
            var color = (System.Windows.Media.Color)(_colorItemsControl.SelectedItem ?? _colorItemsControl.ItemsSource.Cast<System.Windows.Media.Color>().ElementAt(0));
            // IsFilled reads only the fill button, so with neither fill button checked the shape
            // is reported as not filled.
            var eventArgs = new ShapeAttributesEventArgs
            {
                Color = color,
                IsFilled = _fillRadioButton.IsChecked.GetValueOrDefault(),
                Shape = this.GetShape()
            };

            // Updated only here, so during a suppressed update the property keeps the last
            // reported values even while the controls show new ones.
            this.ShapeAttributesEventArgs = eventArgs;


            return eventArgs;
        }

        private ToolBarShape GetShape()
        {
            // The first checked shape button in this order wins; with none checked, the result is
            // Rectangle.
            if (_rectShapeRadio.IsChecked.GetValueOrDefault())
                return ToolBarShape.Rectangle;
            else if (_ellipseShapeRadio.IsChecked.GetValueOrDefault())
                return ToolBarShape.Ellipse;
            else if (_triangleShapeRadio.IsChecked.GetValueOrDefault())
                return ToolBarShape.Trianlge;
            else if (_lineShapeRadio.IsChecked.GetValueOrDefault())
                return ToolBarShape.Line;
            else if (_arrowShapeRadio.IsChecked.GetValueOrDefault())
                return ToolBarShape.Arrow;

            return ToolBarShape.Rectangle;
        }

        public ShapeAttributesEventArgs ShapeAttributesEventArgs
        {
            get { return (ShapeAttributesEventArgs)GetValue(ShapeAttributesEventArgsProperty); }
            private set { SetValue(ShapeAttributesEventArgsProperty, value); }
        }


        public void SetSelectedShapeProperties(ToolBarShape shape, System.Windows.Media.Color color, bool isFilled)
        {
            // Calls made before the toolbar is loaded, or before its template parts exist, are
            // dropped rather than queued, so a starting selection belongs in SetInitialState.
            if (IsLoaded == false)
                return;
            if (_rectShapeRadio == null)
                return;

            // Set around the whole update, so the colour, shape and fill changes below raise no
            // ShapeAttrsChanged and do not update ShapeAttributesEventArgs.
            _isIgnoreChange = true;

            _colorItemsControl.SelectedItem = color;

            switch (shape)
            {
                case ToolBarShape.Rectangle: _rectShapeRadio.IsChecked = true; break;
                case ToolBarShape.Ellipse: _ellipseShapeRadio.IsChecked = true; break;
                case ToolBarShape.Trianlge: _triangleShapeRadio.IsChecked = true; break;
                case ToolBarShape.Line: _lineShapeRadio.IsChecked = true; break;
                case ToolBarShape.Arrow: _arrowShapeRadio.IsChecked = true; break;
            }

            if (isFilled)
                _fillRadioButton.IsChecked = true;
            else
                _notFillRadioButton.IsChecked = true;

            _isIgnoreChange = false;
        }

        /// <summary>
        /// Pushes the last reported attributes back into the controls without raising an event. For
        /// example, if the user picks Ellipse (which is reported) and SetSelectedShapeProperties
        /// then shows Line, this call checks Ellipse again.
        /// </summary>
        public void SetSelectionNone()
        {
            this.SetSelectedShapeProperties(this.ShapeAttributesEventArgs.Shape, this.ShapeAttributesEventArgs.Color, this.ShapeAttributesEventArgs.IsFilled);
        }


        /// <summary>
        /// Only records the preset. OnApplyTemplate applies it the first time the template is
        /// applied, and later calls change nothing on screen.
        /// </summary>
        public void SetInitialState(ToolBarShape shape, System.Windows.Media.Color? color, bool isFilled)
        {
            _initialShape = shape;
            _initialColor = color;
            _initialIsFilled = isFilled;
        }

        private void SetInitialStateInternal()
        {
            // The order is colour, then shape, then fill. Each step raises its own event, and each
            // event reads the other controls as they are at that moment, so earlier events can
            // carry choices that the later steps then change.
            if (_initialColor.HasValue)
                _colorItemsControl.SelectedItem = _initialColor;

            switch (_initialShape)
            {
                case ToolBarShape.Rectangle: _rectShapeRadio.IsChecked = true; break;
                case ToolBarShape.Ellipse: _ellipseShapeRadio.IsChecked = true; break;
                case ToolBarShape.Trianlge: _triangleShapeRadio.IsChecked = true; break;
                case ToolBarShape.Line: _lineShapeRadio.IsChecked = true; break;
                case ToolBarShape.Arrow: _arrowShapeRadio.IsChecked = true; break;
            }

            // A fill choice is always made here, so one of the two fill buttons ends up checked.
            if (_initialIsFilled)
                _fillRadioButton.IsChecked = true;
            else
                _notFillRadioButton.IsChecked = true;
        }
    }
}
