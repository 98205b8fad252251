/*
 * Shows a colour list and three size radio buttons for a highlighter, and reports the chosen
 * colour and height. OnApplyTemplate finds the template parts and hooks their selection and
 * Checked events. On the first application only, it then pushes the preset kept by SetInitialState
 * into them. Every change runs through GetEventArgs, which reads the controls, stores the result
 * in HighlighterAttributesEventArgs and passes it to HighlighterAttrsChanged. SetInitialState
 * therefore has to be called before the template is applied.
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
    [TemplatePart(Name = "PART_HighlighterSmallRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_HighlighterMediumRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_HighlighterLargeRadio", Type = typeof(RadioButton))]
    public class AppV3HighlighterSecondaryToolbar : Control
    {
        public const double ExpectedWidth = 275;

        public const double HEIGHT_SMALL = 16;
        public const double HEIGHT_MEDIUM = 28;
        public const double HEIGHT_LARGE = 40;

        /// <summary>
        /// Until GetEventArgs first runs, the property returns this metadata default, a single
        /// instance with HEIGHT_SMALL.
        /// </summary>
        public static readonly DependencyProperty HighlighterAttributesEventArgsProperty =
            DependencyProperty.Register("HighlighterAttributesEventArgs", typeof(HighlighterAttributesEventArgs), typeof(AppV3HighlighterSecondaryToolbar),
                new PropertyMetadata(new HighlighterAttributesEventArgs
                {
                    Color = System.Windows.Media.Color.FromRgb(244, 230, 24),
                    Height = HEIGHT_SMALL,
                }));


        public event EventHandler<HighlighterAttributesEventArgs> HighlighterAttrsChanged;


        private ListView _colorItemsControl;
        private RadioButton _smallHighlighterRadioButton, _mediumHighlighterRadioButton, _largeHighlighterRadioButton;

        /// <summary>
        /// Set once the preset is applied, so a later template application does not apply it again.
        /// </summary>
        private bool _isInitialStateLoaded;
        /// <summary>
        /// Starts at HEIGHT_SMALL, so a toolbar given no preset checks the small button on load.
        /// </summary>
        private double _initialHeight = AppV3HighlighterSecondaryToolbar.HEIGHT_SMALL;
        private System.Windows.Media.Color? _initialColor;

        static AppV3HighlighterSecondaryToolbar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppV3HighlighterSecondaryToolbar),
                new FrameworkPropertyMetadata(typeof(AppV3HighlighterSecondaryToolbar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as-casts yield null for a missing part, and the handlers below are attached
            // without checks, so the template must supply all four parts.
            _colorItemsControl = GetTemplateChild("PART_ColorsItems") as ListView;
            _smallHighlighterRadioButton = GetTemplateChild("PART_HighlighterSmallRadio") as RadioButton;
            _mediumHighlighterRadioButton = GetTemplateChild("PART_HighlighterMediumRadio") as RadioButton;
            _largeHighlighterRadioButton = GetTemplateChild("PART_HighlighterLargeRadio") as RadioButton;

            _colorItemsControl.SelectionChanged += _colorItemsControl_SelectionChanged;
            _smallHighlighterRadioButton.Checked += _smallHighlighterRadioButton_Checked;
            _mediumHighlighterRadioButton.Checked += _mediumHighlighterRadioButton_Checked;
            _largeHighlighterRadioButton.Checked += _largeHighlighterRadioButton_Checked;

            _colorItemsControl.PreviewKeyDown += ColorItemsControl_PreviewKeyDown;

            // The preset is applied after the handlers are attached, so it raises
            // HighlighterAttrsChanged just as a user change would.
            if (_isInitialStateLoaded == false)
            {
                this.SetInitialStateInternal();
                _isInitialStateLoaded = true;
            }
        }

        /// <summary>
        /// Every key press on the colour list is marked handled before the ListView acts on it, so
        /// keys never move the colour selection.
        /// </summary>
        private void ColorItemsControl_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }

        private void _colorItemsControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HighlighterAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        /// <summary>
        /// Only Checked is hooked, so a button being unchecked raises nothing; the newly checked
        /// one reports the change.
        /// </summary>
        private void _smallHighlighterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HighlighterAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _mediumHighlighterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HighlighterAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private void _largeHighlighterRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            HighlighterAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private HighlighterAttributesEventArgs GetEventArgs()
        {
            // With nothing selected, the first colour in ItemsSource is reported.
            var color = (System.Windows.Media.Color)(_colorItemsControl.SelectedItem ?? _colorItemsControl.ItemsSource.Cast<System.Windows.Media.Color>().ElementAt(0));
            var eventArgs = new HighlighterAttributesEventArgs
            {
                Color = color,
                Height = this.GetHighlighterHeight()
            };

            // Kept in the property so that it always matches the last raised event.
            this.HighlighterAttributesEventArgs = eventArgs;


            return eventArgs;
        }

        private double GetHighlighterHeight()
        {
            // The first checked button wins; with none checked, the height falls back to
            // HEIGHT_SMALL.
            if (_smallHighlighterRadioButton.IsChecked.GetValueOrDefault())
                return HEIGHT_SMALL;
            else if (_mediumHighlighterRadioButton.IsChecked.GetValueOrDefault())
                return HEIGHT_MEDIUM;
            else if (_largeHighlighterRadioButton.IsChecked.GetValueOrDefault())
                return HEIGHT_LARGE;

            return HEIGHT_SMALL;
        }

        public HighlighterAttributesEventArgs HighlighterAttributesEventArgs
        {
            get { return (HighlighterAttributesEventArgs)GetValue(HighlighterAttributesEventArgsProperty); }
            private set { SetValue(HighlighterAttributesEventArgsProperty, value); }
        }


        public void SetInitialState(System.Windows.Media.Color? color, double height)
        {
            _initialColor = color;
            _initialHeight = height;
        }

        private void SetInitialStateInternal()
        {
            // The colour goes first, so its SelectionChanged event reports whatever size is
            // checked at that moment; checking the preset size below then raises a second event
            // with the final height.
            if (_initialColor.HasValue)
                _colorItemsControl.SelectedItem = _initialColor;

            // Matches are exact: a preset of 20 checks no button, so GetHighlighterHeight reports
            // 16 unless some button was already checked.
            switch (_initialHeight)
            {
                case HEIGHT_SMALL: _smallHighlighterRadioButton.IsChecked = true; break;
                case HEIGHT_MEDIUM: _mediumHighlighterRadioButton.IsChecked = true; break;
                case HEIGHT_LARGE: _largeHighlighterRadioButton.IsChecked = true; break;
            }
        }
    }
}
