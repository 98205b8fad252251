/*
 * Shows the text colour and background choices for the text tool, and reports both together
 * whenever one changes. OnApplyTemplate looks up the colour list, the background colour list and
 * the two background buttons, hooks their change events and applies the preset from
 * SetInitialState once. GetEventArgs reads the choices, with no background giving a null
 * BgColor, and stores them in TextAttributesEventArgs; the handlers pass them to TextAttrsChanged.
 * SetSelectedTextProperties moves the controls from outside without raising that event.
 */
using CalvoDor2.Controls.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalvoDor2.Controls.CustomControls
{
    [TemplatePart(Name = "PART_ColorsItems", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_BgColorsItems", Type = typeof(ListView))]
    [TemplatePart(Name = "PART_NotFillRadio", Type = typeof(RadioButton))]
    [TemplatePart(Name = "PART_FillRadio", Type = typeof(RadioButton))]
    public class AppV3TextSecondaryToolbar : Control
    {
        public static readonly DependencyProperty TextAttributesEventArgsProperty =
            DependencyProperty.Register("TextAttributesEventArgs", typeof(TextAttributesEventArgs), typeof(AppV3TextSecondaryToolbar),
                new PropertyMetadata(new TextAttributesEventArgs
                {
                    Color = Color.FromRgb(28, 27, 31),
                    BgColor = null,
                }));

        public event EventHandler<TextAttributesEventArgs> TextAttrsChanged;

        private ListView _colorItemsControl, _bgColorItemsControl;
        private RadioButton _notFillRadioButton, _fillRadioButton;
        private bool _isInitialStateLoaded;
        private Color? _initialColor;
        private Color? _initialBgColor;
        private bool _isIgnoreChange;

        static AppV3TextSecondaryToolbar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AppV3TextSecondaryToolbar),
                new FrameworkPropertyMetadata(typeof(AppV3TextSecondaryToolbar)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _colorItemsControl = GetTemplateChild("PART_ColorsItems") as ListView;
            _bgColorItemsControl = GetTemplateChild("PART_BgColorsItems") as ListView;
            _notFillRadioButton = GetTemplateChild("PART_NotFillRadio") as RadioButton;
            _fillRadioButton = GetTemplateChild("PART_FillRadio") as RadioButton;

            _colorItemsControl.SelectionChanged += OnChanged;
            _bgColorItemsControl.SelectionChanged += OnChanged;
            _notFillRadioButton.Checked += OnChanged;
            _fillRadioButton.Checked += OnChanged;
            _colorItemsControl.PreviewKeyDown += (s, e) => e.Handled = true;
            _bgColorItemsControl.PreviewKeyDown += (s, e) => e.Handled = true;

            if (_isInitialStateLoaded == false)
            {
                this.SetInitialStateInternal();
                _isInitialStateLoaded = true;
            }
        }

        private void OnChanged(object sender, RoutedEventArgs e)
        {
            if (_isIgnoreChange == false)
                TextAttrsChanged?.Invoke(this, this.GetEventArgs());
        }

        private TextAttributesEventArgs GetEventArgs()
        {
            var color = (Color)(_colorItemsControl.SelectedItem ?? _colorItemsControl.ItemsSource.Cast<Color>().ElementAt(0));
            Color? bgColor = null;
            if (_fillRadioButton.IsChecked.GetValueOrDefault())
            {
                bgColor = (Color)(_bgColorItemsControl.SelectedItem ?? _bgColorItemsControl.ItemsSource.Cast<Color>().ElementAt(0));
            }

            var eventArgs = new TextAttributesEventArgs
            {
                Color = color,
                BgColor = bgColor
            };
            this.TextAttributesEventArgs = eventArgs;
            return eventArgs;
        }

        public TextAttributesEventArgs TextAttributesEventArgs
        {
            get { return (TextAttributesEventArgs)GetValue(TextAttributesEventArgsProperty); }
            private set { SetValue(TextAttributesEventArgsProperty, value); }
        }

        /// <summary>
        /// Shows the colours of the selected text box; ignored until the template is applied.
        /// </summary>
        public void SetSelectedTextProperties(Color textColor, Color? fillColor)
        {
            if (IsLoaded == false || _colorItemsControl == null)
                return;

            _isIgnoreChange = true;
            _colorItemsControl.SelectedItem = textColor;
            if (fillColor.HasValue)
            {
                _bgColorItemsControl.SelectedItem = fillColor.Value;
                _fillRadioButton.IsChecked = true;
            }
            else
            {
                _notFillRadioButton.IsChecked = true;
            }
            _isIgnoreChange = false;
        }

        /// <summary>
        /// Nothing is selected any more: the controls go back to the tool's own choices.
        /// </summary>
        public void SetSelectionNone()
        {
            this.SetSelectedTextProperties(this.TextAttributesEventArgs.Color, this.TextAttributesEventArgs.BgColor);
        }

        public void SetInitialState(Color? color, Color? bgColor)
        {
            _initialColor = color;
            _initialBgColor = bgColor;
        }

        private void SetInitialStateInternal()
        {
            if (_initialColor.HasValue)
                _colorItemsControl.SelectedItem = _initialColor;
            if (_initialBgColor.HasValue)
            {
                _bgColorItemsControl.SelectedItem = _initialBgColor;
                _fillRadioButton.IsChecked = true;
            }
            else
            {
                _notFillRadioButton.IsChecked = true;
            }
        }
    }
}
