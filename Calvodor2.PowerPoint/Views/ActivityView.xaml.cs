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
    /// The window laid over the slide's activity button during a slide show. Its control shows the
    /// shared ActivitySlideShowControlViewModel, which the view initialises with the show's web
    /// view, slide processing and presentation name. It follows the show when the window moves.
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

            SimpleIoc.Default.GetInstance<ActivitySlideShowControlViewModel>().Initialize(showWebViewService, slideProcessingService, pptName);

            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged += PptWindowTracker_PptRectChanged;
            }
            SourceInitialized += (sender, e) => this.HideFromAltTab();
            Closed += (sender, e) => _isClosed = true;
        }

        /// <summary>
        /// Moves the view over the activity button, given in slide points.
        /// </summary>
        public void Load(RectangleF rect)
        {
            _buttonRect = rect;
            OverlayPlacement.Place(this, _pptWindowTracker, _slideSize, _buttonRect);
        }

        /// <summary>
        /// The tracker reports on PowerPoint's thread; the view moves on its own.
        /// </summary>
        private void PptWindowTracker_PptRectChanged(object sender, PptRect e)
        {
            Dispatcher.BeginInvoke(new Action(() => OverlayPlacement.Place(this, _pptWindowTracker, _slideSize, _buttonRect)));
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
