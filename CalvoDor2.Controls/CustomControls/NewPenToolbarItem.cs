/*
 * One pen in a pens toolbar segment: a radio button that carries a colour and a thickness, picked
 * from its template's colour list and slider. A change of either runs its command with its
 * parameter, so the segment hears about edits to the pen; the template's add and delete buttons
 * raise AddClicked and DeleteClicked, and their IsAddEnabled and IsDeleteEnabled let the segment
 * keep the number of pens within its limits.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CalvoDor2.Controls.CustomControls
{
    /// <summary>
    /// Both parts are optional: OnApplyTemplate checks each for null, so a template without them
    /// simply never raises AddClicked or DeleteClicked.
    /// </summary>
    [TemplatePart(Name = "PART_AddButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DeleteButton", Type = typeof(ButtonBase))]
    public class NewPenToolbarItem : RadioButton
    {
        /// <summary>
        /// Both events pass the item itself as sender with EventArgs.Empty, so a handler that
        /// serves several pens tells them apart by sender.
        /// </summary>
        public event EventHandler AddClicked;
        public event EventHandler DeleteClicked;

        /// <summary>
        /// Kept between template applications so OnApplyTemplate can unhook the previous template's
        /// buttons before hooking the new ones.
        /// </summary>
        private ButtonBase _addButton, _deleteButton;

        /// <summary>
        /// The callback ignores the old and new values and only runs ColorChangedCommand. Changing
        /// Black to Red runs it once, and setting Red again runs nothing, because WPF calls the
        /// callback only when the value changes. A change made while ColorChangedCommand is still
        /// null is dropped and not replayed later.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(NewPenToolbarItem),
                new PropertyMetadata(System.Windows.Media.Colors.Black, (d, e) => ((NewPenToolbarItem)d).Run(((NewPenToolbarItem)d).ColorChangedCommand, ((NewPenToolbarItem)d).ColorChangedCommandParameter)));

        /// <summary>
        /// Works like SelectedColor with a default of 2.0: a change from 2.0 to 4.0 runs
        /// ThicknessChangedCommand once. Nothing here holds Thickness between MinimumThickness and
        /// MaximumThickness.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(double), typeof(NewPenToolbarItem),
                new PropertyMetadata(2.0, (d, e) => ((NewPenToolbarItem)d).Run(((NewPenToolbarItem)d).ThicknessChangedCommand, ((NewPenToolbarItem)d).ThicknessChangedCommandParameter)));

        /// <summary>
        /// This has no default, so it is null until it is set, and no callback runs when it
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ColorsProperty =
            DependencyProperty.Register("Colors", typeof(IEnumerable<Color>), typeof(NewPenToolbarItem));

        /// <summary>
        /// Without metadata this and MaximumThickness both start at 0.0.
        /// </summary>
        public static readonly DependencyProperty MinimumThicknessProperty =
            DependencyProperty.Register("MinimumThickness", typeof(double), typeof(NewPenToolbarItem));

        public static readonly DependencyProperty MaximumThicknessProperty =
            DependencyProperty.Register("MaximumThickness", typeof(double), typeof(NewPenToolbarItem));

        /// <summary>
        /// This class only stores this flag and IsDeleteEnabled, so the template decides what they
        /// disable.
        /// </summary>
        public static readonly DependencyProperty IsAddEnabledProperty =
            DependencyProperty.Register("IsAddEnabled", typeof(bool), typeof(NewPenToolbarItem), new PropertyMetadata(true));

        public static readonly DependencyProperty IsDeleteEnabledProperty =
            DependencyProperty.Register("IsDeleteEnabled", typeof(bool), typeof(NewPenToolbarItem), new PropertyMetadata(true));

        /// <summary>
        /// Lets the theme's style for this type apply instead of the RadioButton style.
        /// </summary>
        static NewPenToolbarItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NewPenToolbarItem), new FrameworkPropertyMetadata(typeof(NewPenToolbarItem)));
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public double Thickness
        {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        public IEnumerable<Color> Colors
        {
            get { return (IEnumerable<Color>)GetValue(ColorsProperty); }
            set { SetValue(ColorsProperty, value); }
        }

        public double MinimumThickness
        {
            get { return (double)GetValue(MinimumThicknessProperty); }
            set { SetValue(MinimumThicknessProperty, value); }
        }

        public double MaximumThickness
        {
            get { return (double)GetValue(MaximumThicknessProperty); }
            set { SetValue(MaximumThicknessProperty, value); }
        }

        public bool IsAddEnabled
        {
            get { return (bool)GetValue(IsAddEnabledProperty); }
            set { SetValue(IsAddEnabledProperty, value); }
        }

        public bool IsDeleteEnabled
        {
            get { return (bool)GetValue(IsDeleteEnabledProperty); }
            set { SetValue(IsDeleteEnabledProperty, value); }
        }

        /// <summary>
        /// These are plain properties, so they cannot be Binding targets. Each one is read when its
        /// value's change callback fires.
        /// </summary>
        public ICommand ColorChangedCommand { get; set; }
        public object ColorChangedCommandParameter { get; set; }
        public ICommand ThicknessChangedCommand { get; set; }
        public object ThicknessChangedCommandParameter { get; set; }

        /// <summary>
        /// This can run again when the template is replaced. Removing the old handlers first stops
        /// the earlier buttons from raising events and stops a returning button from getting a
        /// second handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_addButton != null) _addButton.Click -= AddButton_Click;
            if (_deleteButton != null) _deleteButton.Click -= DeleteButton_Click;

            // The "as" cast gives null when a part is missing or is not a ButtonBase.
            _addButton = GetTemplateChild("PART_AddButton") as ButtonBase;
            _deleteButton = GetTemplateChild("PART_DeleteButton") as ButtonBase;

            if (_addButton != null) _addButton.Click += AddButton_Click;
            if (_deleteButton != null) _deleteButton.Click += DeleteButton_Click;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            AddClicked?.Invoke(this, EventArgs.Empty);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// CanExecute gets the same parameter as Execute. When the command is null or CanExecute is
        /// false, the change goes unreported and is not retried.
        /// </summary>
        private void Run(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
