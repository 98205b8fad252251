using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Services;
using Calvodor2.PowerPoint.Services.Activities;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using NextOverlays.Location.Trackers;
using NextOverlays.Services;

namespace Calvodor2.PowerPoint.Views
{
    /// <summary>
    /// The slide-show toolbar: 001's Toolbar bound to 003's ToolbarViewModel, along the bottom of
    /// the show. Its height is the share of the show's height the view model asks for.
    /// </summary>
    public partial class ToolbarView : Window, IDisposable
    {
        private readonly PptWindowTracker _pptWindowTracker;
        private readonly ToolbarViewModel _viewModel;
        private double _heightShare = 0.12;
        private bool _isClosed;

        public ToolbarView(PptWindowTracker pptWindowTracker, PptStateService pptStateService, InkOverlayStateService inkOverlayStateService,
            IShowWebViewService showWebViewService, ActivitiesWebViewService activitiesWebViewService, TimerWebViewService timerWebViewService,
            Dispatcher dispatcher)
        {
            LogService.LogDebug("Ctor: ToolbarView()");
            InitializeComponent();
            _pptWindowTracker = pptWindowTracker;
            // Whether the show is windowed is known once it is placed (PlaceOnShow).
            _viewModel = new ToolbarViewModel(pptStateService, showWebViewService, activitiesWebViewService, timerWebViewService, inkOverlayStateService, false)
            {
                ChangeToolbarHeight = ChangeToolbarHeight,
                OnHideToolbarEvent = show => toolbar.HideShowToolbar(show)
            };
            DataContext = _viewModel;

            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged += PptWindowTracker_PptRectChanged;
            }
            SourceInitialized += (sender, e) => this.HideFromAltTab();
            IsVisibleChanged += (sender, e) => PlaceOnShow();
            Closed += (sender, e) => _isClosed = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.LoadedCommand.Execute(null);
        }

        /// <summary>
        /// Only stored; the toolbar applies it when it loads.
        /// </summary>
        public void SetToolbarState(ToolbarState toolbarState)
        {
            toolbar.SetToolbarState(toolbarState);
        }

        public ToolbarState GetToolbarState()
        {
            return toolbar.GetState();
        }

        /// <summary>
        /// Gives the toolbar an owner window, which also opens the embedded browser over it.
        /// </summary>
        public void SetParent(IntPtr handle)
        {
            new WindowInteropHelper(this).Owner = handle;
            _viewModel.SetParent(handle);
        }

        private void ChangeToolbarHeight(double heightShare)
        {
            _heightShare = heightShare;
            PlaceOnShow();
        }

        /// <summary>
        /// The tracker reports on PowerPoint's thread; the toolbar moves on its own.
        /// </summary>
        private void PptWindowTracker_PptRectChanged(object sender, PptRect e)
        {
            Dispatcher.BeginInvoke(new Action(PlaceOnShow));
        }

        /// <summary>
        /// Centred along the bottom of the show, as wide as the toolbar's proportions make it.
        /// </summary>
        private void PlaceOnShow()
        {
            var pptRect = IsVisible ? OverlayPlacement.GetPptRect(this, _pptWindowTracker, SizeF.Empty) : null;
            if (pptRect == null || pptRect.Window.IsEmpty)
            {
                return;
            }

            var show = pptRect.Window;
            var screen = System.Windows.Forms.Screen.FromRectangle(new Rectangle((int)show.Left, (int)show.Top, (int)show.Width, (int)show.Height)).Bounds;
            _viewModel.IsSlideShowFullMode = show.Width >= screen.Width && show.Height >= screen.Height;
            var dpi = this.GetScalingFactor();
            double height = show.Height * _heightShare;
            double width = Math.Min(height * CalvoDor2.Controls.View.UserControls.Toolbar.SizeRatio, show.Width);

            Left = (show.Left + (show.Width - width) / 2) / dpi.Item1;
            Top = (show.Bottom - height) / dpi.Item2;
            Width = width / dpi.Item1;
            Height = height / dpi.Item2;
        }

        public void Dispose()
        {
            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged -= PptWindowTracker_PptRectChanged;
            }
            if (!_isClosed)
            {
                Close();
            }
        }
    }
}
