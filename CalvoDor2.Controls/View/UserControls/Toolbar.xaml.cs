/*
 * Drives a presentation toolbar. It has a bottom row of navigation and tool buttons, and above
 * that a viewbox that shows one option panel (pen, highlighter, shapes or text) or the settings
 * menu. Checking a panel tool hides every panel, then shows the matching one, shifted sideways so
 * it sits over its button. Drawing-tool settings are read out with GetState, and a state handed in
 * earlier with SetToolbarState is applied once when the control loads. _lastCheckedRadioButton
 * remembers the active tool, so that closing the settings menu can check that tool again and
 * reopen its panel.
 */
namespace CalvoDor2.Controls.View.UserControls
{
    using Calvodor2.Logging;
    using CalvoDor2.Controls.CustomControls;
    using CalvoDor2.Controls.Model;
    using CalvoDor2.Core.DTO;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;

    public partial class Toolbar : UserControl
    {

        /// <summary>
        /// Raised at the end of HideToolbar_Checked, both from the hide toggle and from
        /// HideShowToolbar(false).
        /// </summary>
        public event EventHandler OnHideToolbar;

        /// <summary>
        /// Pending state from SetToolbarState. It is applied and then cleared in the Loaded
        /// handler, so it must be set before the control loads to take effect.
        /// </summary>
        private ToolbarState _toolbarState;

        public const double SizeRatio = 10.978260869565217;
        /// <summary>
        /// The tool to restore when the settings menu closes. Pen, highlighter, shapes, text,
        /// eraser, movable asset, cursor and laser set it; a press on a plain button clears it.
        /// </summary>
        private RadioButton _lastCheckedRadioButton;


        public Toolbar()
        {
            InitializeComponent();
            // A change made in an option panel reaches the view model through its tool's command.
            penSecondaryToolbar.PenAttrsChanged += (sender, e) => penToolbarItem.Command?.Execute(e);
            highlighterSecondaryToolbar.HighlighterAttrsChanged += (sender, e) => highlighterToolbarItem.Command?.Execute(e);
            shapesSecondaryToolbar.ShapeAttrsChanged += (sender, e) => shapesToolbarItem.Command?.Execute(e);
            textSecondaryToolbar.TextAttrsChanged += (sender, e) => textToolbarItem.Command?.Execute(e);
        }

        /// <summary>
        /// Filled in Loaded before SizeChanged is subscribed, so ScaleTooltip always finds it set.
        /// </summary>
        private ButtonBase[] buttons;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            buttons = new ButtonBase[]
            {
                myClassToolbarItem, indexToolbarItem, previousToolbarItem, nextToolbarItem, cursorToolbarItem, laserToolbarItem, penToolbarItem,
                highlighterToolbarItem, eraserToolbarItem, shapesToolbarItem, textToolbarItem, whiteboardToolbarItem, movableAssetToolbarItem,
                aiQuizToolbarItem, stopwatchToolbarItem, quickPollToolbarItem,pickNameToolbarItem, leaderboardToolbarItem, exitToolbarItem, qnaToolbarItem, hideToolbarToggle
            };


            foreach (var button in buttons)
            {
                var toolTip = button.ToolTip as ToolTip;
                // Only tooltips without a callback are given this one. The bottom-centre origin
                // makes any render transform grow from the edge that touches the button.
                if (toolTip != null && toolTip.CustomPopupPlacementCallback == null)
                {
                    toolTip.CustomPopupPlacementCallback = PopupPlacementCallback;
                    toolTip.RenderTransformOrigin = new Point(0.5, 1);
                }
            }

            // Applied here because the option panels exist only after InitializeComponent and
            // load.
            if (_toolbarState != null)
            {
                SetupToolbarStateInternal();
            }

            ScaleTooltip();

            // Removing before adding keeps a single subscription when Loaded fires more than once.
            this.SizeChanged -= Toolbar_SizeChanged;
            this.SizeChanged += Toolbar_SizeChanged;
        }

        private void Toolbar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ScaleTooltip();
        }


        /// <summary>
        /// Tooltips open in their own popup and so are not scaled with the toolbar. This copies the
        /// scale that the middle Viewbox puts on its first visual child onto each tooltip's layout
        /// transform, so tooltip size follows the button size.
        /// </summary>
        private void ScaleTooltip()
        {
            var tfGroup = VisualTreeHelper.GetChild(middleViewbox, 0) as ContainerVisual;
            foreach (var button in buttons)
            {
                var tt = button.ToolTip as ToolTip;
                if (tt != null)
                {
                    tt.LayoutTransform = tfGroup.Transform;
                }
            }
        }

        /// <summary>
        /// Centres the tooltip horizontally over the target and places it above, overlapping the
        /// target by 4 units. Example: a 40-wide target and a 100x30 popup give the offset (-30,
        /// -26).
        /// </summary>
        private CustomPopupPlacement[] PopupPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            var placement1 =
              new CustomPopupPlacement(
                new Point((targetSize.Width - popupSize.Width) / 2,
                          -popupSize.Height + 4),
                  PopupPrimaryAxis.None);

            return new CustomPopupPlacement[] { placement1 };
        }

        /// <summary>
        /// Opens the option panel of the checked tool. The panel viewbox is shifted so its centre
        /// lines up with the button's centre.
        /// </summary>
        private void secondaryToolbarItemChecked(object sender, RoutedEventArgs e)
        {
            var item = sender as RadioButton;
            _lastCheckedRadioButton = item;
            this.HideAllSecondaryToolbars();
            // TranslatePoint includes the Viewbox scaling, so this is the button's centre in
            // rootGrid coordinates.
            double xWithScale = item.TranslatePoint(new System.Windows.Point(0, 0), rootGrid).X + item.ActualWidth / 2;
            var margin = this.GetMarginForSecondaryToolbarBorder(xWithScale);
            // Only the four panel tools reach here, so the lookup finds a panel.
            var ctrl = this.GetSecondaryToolbar(sender);
            // Only a right margin is set on the stretched viewbox, so a margin of 2d moves its
            // centre left by d.
            this.secondaryViewBox.Margin = new System.Windows.Thickness(0, 0, margin, 1
                );
            ctrl.Visibility = System.Windows.Visibility.Visible;
            this.secondaryBorder.Visibility = System.Windows.Visibility.Visible;
        }

        private Control GetSecondaryToolbar(object item)
        {
            if (item == this.penToolbarItem)
            {
                return this.penSecondaryToolbar;
            }
            else if (item == this.highlighterToolbarItem)
            {
                return this.highlighterSecondaryToolbar;
            }
            else if (item == this.shapesToolbarItem)
            {
                return this.shapesSecondaryToolbar;
            }
            else if (item == this.textToolbarItem)
            {
                return this.textSecondaryToolbar;
            }

            return null;
        }

        /// <summary>
        /// Returns the right margin that centres the panel viewbox on x. Example: with rootGrid
        /// 1000 wide and x = 300, the distance is 200 and the margin is 400, so the viewbox spans 0
        /// to 600 with its centre at 300. When x is right of centre the margin is negative. The
        /// settings menu uses 1.8, which moves its centre only 0.9 of the distance.
        /// </summary>
        private double GetMarginForSecondaryToolbarBorder(double x, bool isSettingMenu = false)
        {
            var distanceCenterFromXpoint = rootGrid.ActualWidth / 2 - x;
            var margin = (distanceCenterFromXpoint * 2);
            if (isSettingMenu)
            {
                margin = (distanceCenterFromXpoint * 1.8);
            }

            return margin;
        }

        /// <summary>
        /// Leaves secondaryBorder as it is; callers show or hide it themselves. The settings menu
        /// sits outside that border, so it is hidden separately.
        /// </summary>
        private void HideAllSecondaryToolbars()
        {
            this.penSecondaryToolbar.Visibility = System.Windows.Visibility.Hidden;
            this.highlighterSecondaryToolbar.Visibility = System.Windows.Visibility.Hidden;
            this.shapesSecondaryToolbar.Visibility = System.Windows.Visibility.Hidden;
            this.textSecondaryToolbar.Visibility = System.Windows.Visibility.Hidden;
            this.settingsMenu.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Also called from the settings click with a Button sender. The name is then empty,
        /// nothing is recorded, and only the option panel border is closed.
        /// </summary>
        private void normalToolbarItemChecked(object sender, RoutedEventArgs e)
        {
            var item = sender as RadioButton;
            string itemName = "";
            if (item != null)
            {
                itemName = item.Name;
            }

            // Matches the names set in the markup, so renaming a button there stops it from being
            // remembered.
            if (itemName == "eraserToolbarItem"
                || itemName == "movableAssetToolbarItem"
                || itemName == "cursorToolbarItem"
                || itemName == "laserToolbarItem")
            {
                _lastCheckedRadioButton = item;
            }

            if (this.secondaryBorder.Visibility == System.Windows.Visibility.Visible)
            {
                this.secondaryBorder.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears the background and border, and hides both the panel area and the left and middle
        /// button groups, so only the right group (hide toggle and exit) stays visible.
        /// </summary>
        private void HideToolbar_Checked(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("[S] Clicked \"Hide\" toolbar menu item", noUsageLogging: true);
            this.secondaryViewBox.Visibility = System.Windows.Visibility.Hidden;
            this.primaryBorder.Background = null;
            this.primaryBorder.BorderThickness = new System.Windows.Thickness(0);

            leftViewBox.Visibility = System.Windows.Visibility.Hidden;
            middleViewbox.Visibility = System.Windows.Visibility.Hidden;
            settingsMenu.Visibility = System.Windows.Visibility.Hidden;

            this.OnHideToolbar?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Restores the look and the button groups. The settings menu was hidden when the toolbar
        /// was hidden and stays closed.
        /// </summary>
        private void HideToolbar_Unchecked(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("[S] Clicked \"Un-Hide\" toolbar button", noUsageLogging: true);

            this.secondaryViewBox.Visibility = System.Windows.Visibility.Visible;
            this.primaryBorder.Background = new SolidColorBrush(Colors.White);
            this.primaryBorder.BorderThickness = new System.Windows.Thickness(0, 1, 0, 0);

            leftViewBox.Visibility = System.Windows.Visibility.Visible;
            middleViewbox.Visibility = System.Windows.Visibility.Visible;
        }


        /// <summary>
        /// Reached through HideShowToolbar(true) with null arguments. It also calls
        /// HideSettingsMenu, which checks the remembered tool again and reopens its panel.
        /// </summary>
        private void ShowToolbar_Checked(object sender, RoutedEventArgs e)
        {
            LogService.LogInfo("[S] Clicked \"Un-Hide\" toolbar menu item", noUsageLogging: true);

            this.secondaryViewBox.Visibility = System.Windows.Visibility.Visible;
            this.primaryBorder.Background = new SolidColorBrush(Colors.White);
            this.primaryBorder.BorderThickness = new System.Windows.Thickness(0, 1, 0, 0);

            leftViewBox.Visibility = System.Windows.Visibility.Visible;
            middleViewbox.Visibility = System.Windows.Visibility.Visible;

            this.HideSettingsMenu();
        }

        public void SetSelectionShapeProperties(ToolBarShape shape, Color color, bool isFilled)
        {
            shapesSecondaryToolbar.SetSelectedShapeProperties(shape, color, isFilled);
        }

        public void SetSelectionTextProperties(Color textColor, Color? fillColor)
        {
            textSecondaryToolbar.SetSelectedTextProperties(textColor, fillColor);
        }

        public void SetSelectionNone()
        {
            shapesSecondaryToolbar.SetSelectionNone();
            textSecondaryToolbar.SetSelectionNone();
        }

        /// <summary>
        /// Colours are stored with Color.ToString, which gives the #AARRGGBB form that
        /// GetColorFromString parses back; the shape is stored as its integer value.
        /// </summary>
        public ToolbarState GetState()
        {
            return new ToolbarState
            {
                PenColor = this.penSecondaryToolbar.PenAttributesEventArgs.Color.ToString(),
                PenThickness = this.penSecondaryToolbar.PenAttributesEventArgs.Thickness,

                HighlighterColor = this.highlighterSecondaryToolbar.HighlighterAttributesEventArgs.Color.ToString(),
                HighlighterHeight = this.highlighterSecondaryToolbar.HighlighterAttributesEventArgs.Height,

                ShapeColor = this.shapesSecondaryToolbar.ShapeAttributesEventArgs.Color.ToString(),
                Shape = (int)this.shapesSecondaryToolbar.ShapeAttributesEventArgs.Shape,
                ShapeIsFilled = this.shapesSecondaryToolbar.ShapeAttributesEventArgs.IsFilled,

                TextForeground = this.textSecondaryToolbar.TextAttributesEventArgs.Color.ToString(),
                TextBackground = this.textSecondaryToolbar.TextAttributesEventArgs.BgColor.ToString(),
            };
        }

        /// <summary>
        /// Only stores the state; the panels change on the next Loaded.
        /// </summary>
        public void SetToolbarState(ToolbarState toolbarState)
        {
            _toolbarState = toolbarState;

        }

        private void SetupToolbarStateInternal()
        {
            this.penSecondaryToolbar.SetInitialState(GetColorFromString(_toolbarState.PenColor), _toolbarState.PenThickness);
            this.highlighterSecondaryToolbar.SetInitialState(GetColorFromString(_toolbarState.HighlighterColor), _toolbarState.HighlighterHeight);
            this.shapesSecondaryToolbar.SetInitialState((ToolBarShape)_toolbarState.Shape, GetColorFromString(_toolbarState.ShapeColor), _toolbarState.ShapeIsFilled);
            this.textSecondaryToolbar.SetInitialState(GetColorFromString(_toolbarState.TextForeground), GetColorFromString(_toolbarState.TextBackground));

            // Cleared so that a later Loaded does not apply the old values over the user's
            // changes.
            this._toolbarState = null;
        }

        /// <summary>
        /// Parses named colours or hex strings, such as "#FFFF0000" or "Red". Any string that fails
        /// to convert gives null instead of an exception.
        /// </summary>
        private Color? GetColorFromString(string color)
        {
            Color? c = null;
            try
            {
                var colorObj = ColorConverter.ConvertFromString(color);
                if (colorObj != null)
                {
                    c = (Color)colorObj;
                }
            }
            catch
            {
                // ignored
            }
            return c;
        }


        private void settingsToolbarItem_Click(object sender, RoutedEventArgs e)
        {
            // Closes any open option panel first.
            this.normalToolbarItemChecked(sender, e);
            var item = sender as Button;
            // A second click closes the menu and returns to the cursor tool. Checking the cursor
            // raises normalToolbarItemChecked, which records it as the last tool.
            if (this.settingsMenu.Visibility == System.Windows.Visibility.Visible)
            {
                this.cursorToolbarItem.IsChecked = true;
                this.cursorToolbarItem.Command.Execute(null);
                this.HideAllSecondaryToolbars();
                return;
            }
            this.HideAllSecondaryToolbars();
            double xWithScale = item.TranslatePoint(new System.Windows.Point(0, 0), rootGrid).X + item.ActualWidth / 2;
            var margin = this.GetMarginForSecondaryToolbarBorder(xWithScale, true);
            this.secondaryViewBox.Margin = new System.Windows.Thickness(0, 0, margin, 1);
            // Made visible even if hiding the toolbar had hidden it.
            this.secondaryViewBox.Visibility = System.Windows.Visibility.Visible;
            this.settingsMenu.Visibility = System.Windows.Visibility.Visible;
        }

        public void HideShowToolbar(bool val)
        {
            // run on_checked_event if val is true;
            if (val)
            {
                ShowToolbar_Checked(null, null);
            }
            else
            {
                HideToolbar_Checked(null, null);
            }
        }

        /// <summary>
        /// Any left-button release that reaches the control switches to the cursor tool and runs
        /// its command, and also closes the settings menu if it is open.
        /// </summary>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.cursorToolbarItem.IsChecked = true;
            this.cursorToolbarItem.Command.Execute(null);
            if (this.settingsMenu.Visibility == System.Windows.Visibility.Visible)
            {
                this.HideAllSecondaryToolbars();
                return;
            }
        }

        /// <summary>
        /// After closing the menu, checks the remembered tool again. Checking a radio button that
        /// is already checked raises no Checked event, so panel tools call
        /// secondaryToolbarItemChecked directly to reopen their panel.
        /// </summary>
        public void HideSettingsMenu()
        {
            if (this.settingsMenu.Visibility == System.Windows.Visibility.Visible)
            {
                this.HideAllSecondaryToolbars();
            }

            if (_lastCheckedRadioButton != null)
            {
                _lastCheckedRadioButton.IsChecked = true;
                var name = _lastCheckedRadioButton.Name;
                if (name == "penToolbarItem"
                    || name == "highlighterToolbarItem"
                    || name == "shapesToolbarItem"
                    || name == "textToolbarItem")
                {
                    secondaryToolbarItemChecked(_lastCheckedRadioButton, null);
                }
            }
        }

        /// <summary>
        /// Restores the tool before clearing it, so the restore still uses the remembered button.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.HideSettingsMenu();
            _lastCheckedRadioButton = null;
        }
    }
}
