/*
 * Shows a colour list and three thickness radio buttons for a pen, and reports the chosen colour
 * and thickness. OnApplyTemplate finds the template parts and subscribes to their changes. On the
 * first application only, it also applies the preset stored by SetInitialState. Each change goes
 * through GetEventArgs, which builds the attributes from the current controls, saves them in
 * PenAttributesEventArgs and raises PenAttrsChanged with them.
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
using System.Windows.Threading;

namespace CalvoDor2.Controls.CustomControls
{
    [TemplatePart(Name = "PART_ColorsItems", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_PenSmallRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_PenMediumRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_PenLargeRadio", Type = typeof(RadioButton))]
    public class AppV3PenSecondaryToolbar : Control
    {
        public const double ExpectedWidth = 307;

        public const double THICKNESS_SMALL = 2;
        public const double THICKNESS_MEDIUM = 4;
        public const double THICKNESS_LARGE = 8;

        /// <summary>
        /// Until the first change is reported, the property returns this default instance with
        /// THICKNESS_SMALL.
        /// </summary>
        public static readonly DependencyProperty PenAttributesEventArgsProperty =
            DependencyProperty.Register("PenAttributesEventArgs", typeof(PenAttributesEventArgs), typeof(AppV3PenSecondaryToolbar),
                new PropertyMetadata(new PenAttributesEventArgs
                {
                    Color = System.Windows.Media.Color.FromRgb(28, 27, 31),
                    Thickness = THICKNESS_SMALL,
                }));


        public event EventHandler<PenAttributesEventArgs> PenAttrsChanged;


        private ListView _colorItemsControl;
        private RadioButton _smallPenRadioButton, _mediumPenRadioButton, _largePenRadioButton;

        /// <summary>
        /// Guards the preset so that it is pushed into the parts only the first time a template is
        /// applied.
        /// </summary>
        private bool _isInitialStateLoaded;
        /// <summary>
        /// Defaults to THICKNESS_SMALL, so without a preset the small button is checked when the
        /// template loads.
        /// </summary>
        private double _initialThickness = AppV3PenSecondaryToolbar.THICKNESS_SMALL;
        private System.Windows.Media.Color? _initialColor;

        static AppV3PenSecondaryToolbar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppV3PenSecondaryToolbar),
                new FrameworkPropertyMetadata(typeof(AppV3PenSecondaryToolbar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is looked up with as and then used without a null check, so the template
            // must contain all four parts with these names and types.
            _colorItemsControl = GetTemplateChild("PART_ColorsItems") as ListView;
            _smallPenRadioButton = GetTemplateChild("PART_PenSmallRadio") as RadioButton;
            _mediumPenRadioButton = GetTemplateChild("PART_PenMediumRadio") as RadioButton;
            _largePenRadioButton = GetTemplateChild("PART_PenLargeRadio") as RadioButton;

            _colorItemsControl.SelectionChanged += _colorItemsControl_SelectionChanged;
            _smallPenRadioButton.Checked += _smallPenRadioButton_Checked;
            _mediumPenRadioButton.Checked += _mediumPenRadioButton_Checked;
            _largePenRadioButton.Checked += _largePenRadioButton_Checked;

            _colorItemsControl.PreviewKeyDown += ColorItemsControl_PreviewKeyDown;

            // The handlers are already attached here, so applying the preset raises
            // PenAttrsChanged once for each control it changes.
            if (_isInitialStateLoaded == false)
            {
                this.SetInitialStateInternal();
                _isInitialStateLoaded = true;
            }
        }

        /// <summary>
        /// Swallows every key before the colour list handles it, so the colour cannot be changed
        /// from the keyboard.
        /// </summary>
        private void ColorItemsControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void _colorItemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PenAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _smallPenRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PenAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _mediumPenRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PenAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _largePenRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            PenAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private PenAttributesEventArgs GetEventArgs()
        {
            // When nothing is selected, the first colour of ItemsSource is used.
            var color = (System.Windows.Media.Color)(_colorItemsControl.SelectedItem ?? _colorItemsControl.ItemsSource.Cast<System.Windows.Media.Color>().ElementAt(0));
            var penAttrs = new PenAttributesEventArgs
            {
                Color = color,
                Thickness = this.GetPenThickness()
            };

            // Stored before returning, so the property and the event always carry the same
            // attributes.
            this.PenAttributesEventArgs = penAttrs;

            return penAttrs;
        }

        private double GetPenThickness()
        {
            // The buttons are tested in the order small, medium, large; the first checked one
            // wins, and none checked gives THICKNESS_SMALL.
            if (_smallPenRadioButton.IsChecked.GetValueOrDefault())
                return THICKNESS_SMALL;
            else if (_mediumPenRadioButton.IsChecked.GetValueOrDefault())
                return THICKNESS_MEDIUM;
            else if (_largePenRadioButton.IsChecked.GetValueOrDefault())
                return THICKNESS_LARGE;

            return THICKNESS_SMALL;
        }

        public PenAttributesEventArgs PenAttributesEventArgs
        {
            get { return (PenAttributesEventArgs)GetValue(PenAttributesEventArgsProperty); }
            private set { SetValue(PenAttributesEventArgsProperty, value); }
        }

        /// <summary>
        /// Only records the preset. Nothing reaches the controls until OnApplyTemplate runs, and a
        /// call after the first template application has no visible effect.
        /// </summary>
        public void SetInitialState(System.Windows.Media.Color? color, double thickness)
        {
            _initialColor = color;
            _initialThickness = thickness;
        }

        private void SetInitialStateInternal()
        {
            if (_initialColor.HasValue)
                _colorItemsControl.SelectedItem = _initialColor;

            // The thickness must equal 2, 4 or 8 exactly: a preset of 3 checks nothing, so
            // GetPenThickness falls back to 2 unless the template had a button checked.
            switch (_initialThickness)
            {
                case THICKNESS_SMALL: _smallPenRadioButton.IsChecked = true; break;
                case THICKNESS_MEDIUM: _mediumPenRadioButton.IsChecked = true; break;
                case THICKNESS_LARGE: _largePenRadioButton.IsChecked = true; break;
            }
        }
    }
}
