using System;
using System.Drawing;
using System.Windows;
using System.Windows.Threading;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.ViewModel;
using CalvoDor2.Controls.Extensions;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Controls.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using NextOverlays.Location.Trackers;

namespace Calvodor2.PowerPoint.Views
{
    /// <summary>
    /// The class-code label across the top right of the slide during a slide show: the class
    /// code, which opens the class panel, and the running timer, which hands its time over to the
    /// timer panel. Its DataContext is the ClassCodeVeiwModel.
    /// </summary>
    public partial class ClassCodeView : Window, IDisposable
    {
        private readonly SizeF _slideSize;
        private readonly PptWindowTracker _pptWindowTracker;
        private bool _isClosed;

        public ClassCodeView(SizeF slideSize, PptWindowTracker pptWindowTracker, IShowWebViewService showWebViewService, Dispatcher dispatcher)
        {
            LogService.LogDebug("Ctor: ClassCodeView()");
            InitializeComponent();
            _slideSize = slideSize;
            _pptWindowTracker = pptWindowTracker;
            timerText.DataContext = SimpleIoc.Default.GetInstance<TimerControlViewModel>();

            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged += PptWindowTracker_PptRectChanged;
            }
            DataContextChanged += ClassCodeView_DataContextChanged;
            SourceInitialized += (sender, e) => this.HideFromAltTab();
            IsVisibleChanged += (sender, e) => PlaceOnSlide();
            Closed += (sender, e) => _isClosed = true;
        }

        /// <summary>
        /// The label's timer is the shared TimerControlViewModel, so the view model can hand its
        /// time over to the timer panel.
        /// </summary>
        private void ClassCodeView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ClassCodeVeiwModel viewModel)
            {
                viewModel.SetChildViewModel(SimpleIoc.Default.GetInstance<TimerControlViewModel>());
            }
        }

        /// <summary>
        /// The tracker reports on PowerPoint's thread; the label moves on its own.
        /// </summary>
        private void PptWindowTracker_PptRectChanged(object sender, PptRect e)
        {
            Dispatcher.BeginInvoke(new Action(PlaceOnSlide));
        }

        /// <summary>
        /// A strip across the top right of the slide, three tenths of its width.
        /// </summary>
        private void PlaceOnSlide()
        {
            if (IsVisible)
            {
                OverlayPlacement.Place(this, _pptWindowTracker, _slideSize, new RectangleF(_slideSize.Width * 0.7f, 0, _slideSize.Width * 0.3f, _slideSize.Height * 0.07f));
            }
        }

        public void Dispose()
        {
            if (_pptWindowTracker != null)
            {
                _pptWindowTracker.PptRectChanged -= PptWindowTracker_PptRectChanged;
            }
            (DataContext as ClassCodeVeiwModel)?.UnRegisterMessages();
            if (!_isClosed)
            {
                Close();
            }
        }
    }
}
