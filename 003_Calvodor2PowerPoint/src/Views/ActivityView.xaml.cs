using System;
using System.Drawing;
using System.Windows;
using Calvodor2.Logging;
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.Navigation;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel.Activities;
using GalaSoft.MvvmLight.Ioc;
using NextOverlays.Location.Trackers;

namespace Calvodor2.PowerPoint.Views
{
    /// <summary>
    /// The window laid over the slide's activity button during a slide show. It shows the
    /// activity control bound to the shared ActivitySlideShowControlViewModel, which it
    /// initialises with the show's web view, slide processing and presentation name.
    /// </summary>
    public partial class ActivityView : Window, IDisposable
    {
        private readonly SizeF _slideSize;
        private readonly PptWindowTracker _pptWindowTracker;
        private RectangleF _buttonRect = RectangleF.Empty;
        private bool _isClosed;

        public ActivityView(SizeF slideSize, PptWindowTracker pptWindowTracker, IShowWebViewService showWebViewService, string pptName, SlideProcessingService slideProcessingService)
        {
            LogService.LogDebug("Ctor: ActivityView()");
            InitializeComponent();
            _slideSize = slideSize;
            _pptWindowTracker = pptWindowTracker;

            var viewModel = SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>();
            viewModel.Initialize(showWebViewService, slideProcessingService, pptName);
            activitySlideShowControl.DataContext = viewModel;

            SourceInitialized += (sender, e) => this.HideFromAltTab();
            Closed += (sender, e) => _isClosed = true;
        }

        /// <summary>
        /// Moves the view over the activity button, given in slide points.
        /// </summary>
        public void Load(RectangleF rect)
        {
            _buttonRect = rect;
            OverlayPlacement.Place(this, _slideSize, _buttonRect);
        }

        public void Dispose()
        {
            if (!_isClosed)
            {
                Close();
            }
        }
    }
}
