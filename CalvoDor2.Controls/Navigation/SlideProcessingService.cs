/*
 * During a slide show, keeps a picture of the slide and build step on screen for the audience
 * viewer and for activity results. StartProcessing follows the show's window: on every new slide
 * or click it exports the current slide as a PNG, remembers the file under its slide id and step,
 * and posts it to the slide-show web view with UPLOAD_SLIDE. The page uploads it and answers with
 * UploadedSlideInfo, which the slide manager hands to AddSlideInfo, so the upload's address is
 * known from then on. All work runs on the dispatcher the service was created with.
 */
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Navigation.Exporters;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Trackers.SlideShow;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;

namespace CalvoDor2.Controls.Navigation
{
    /// <summary>
    /// A slide step's picture: the local file, and the uploaded address once the page reported it.
    /// </summary>
    public class SlideUploadStatus
    {
        public string FilePath { get; set; }
        public string Url { get; set; }
    }

    public class SlideProcessingService
    {
        private readonly IConfigService _configService;
        private readonly EApplication_Event _events;
        private readonly Dispatcher _dispatcher;
        private readonly Dictionary<(int slideId, int step), SlideUploadStatus> _uploads = new Dictionary<(int, int), SlideUploadStatus>();

        private IShowWebViewService _webViewService;
        private SlideShowTracker _tracker;
        private SlideShowWindow _window;
        private int _currentSlideId;
        private int _currentStep;

        public SlideProcessingService(Application application, IConfigService configService, EApplication_Event events, Dispatcher dispatcher)
        {
            _configService = configService;
            _events = events;
            _dispatcher = dispatcher;
        }

        public void RegisterWebViewService(IShowWebViewService webViewService)
        {
            _webViewService = webViewService;
        }

        /// <summary>
        /// The tracker of the show's window; kept so it lives as long as the processing.
        /// </summary>
        public void RegisterTracker(SlideShowTracker tracker)
        {
            _tracker = tracker;
        }

        public void StartProcessing(SlideShowWindow window)
        {
            StopProcessing();
            _window = window;
            _events.SlideShowNextSlide += OnSlideShowNextSlide;
            _events.SlideShowNextClick += OnSlideShowNextClick;
            _dispatcher.BeginInvoke(new Action(() => ProcessCurrentStep(0)));
        }

        public void StopProcessing()
        {
            _events.SlideShowNextSlide -= OnSlideShowNextSlide;
            _events.SlideShowNextClick -= OnSlideShowNextClick;
            _window = null;
        }

        /// <summary>
        /// Posts the current step's picture again.
        /// </summary>
        public void Sync()
        {
            lock (_uploads)
            {
                if (_uploads.TryGetValue((_currentSlideId, _currentStep), out var status))
                {
                    PostSlide(_currentSlideId, _currentStep, status.FilePath);
                }
            }
        }

        public void AddSlideInfo(UploadedSlideInfo info)
        {
            if (info == null)
            {
                return;
            }

            lock (_uploads)
            {
                if (_uploads.TryGetValue((info.SlideId, info.CurrentStep), out var status))
                {
                    status.Url = info.ImageUrl;
                }
                else
                {
                    _uploads[(info.SlideId, info.CurrentStep)] = new SlideUploadStatus { Url = info.ImageUrl };
                }
            }
        }

        /// <summary>
        /// The picture of the step on screen, or null until it has been exported.
        /// </summary>
        public SlideUploadStatus GetCurrentSlideAndStepUploadStatus()
        {
            lock (_uploads)
            {
                return _uploads.TryGetValue((_currentSlideId, _currentStep), out var status) && status.FilePath != null ? status : null;
            }
        }

        /// <summary>
        /// The path of the slide's latest exported picture, or null when none was exported.
        /// </summary>
        public string GetSlideImage(int slideId)
        {
            lock (_uploads)
            {
                return _uploads.Where(u => u.Key.slideId == slideId && u.Value.FilePath != null && File.Exists(u.Value.FilePath))
                    .OrderByDescending(u => u.Key.step)
                    .Select(u => u.Value.FilePath)
                    .FirstOrDefault();
            }
        }

        private void OnSlideShowNextSlide(SlideShowWindow window)
        {
            _dispatcher.BeginInvoke(new Action(() => ProcessCurrentStep(0)));
        }

        private void OnSlideShowNextClick(SlideShowWindow window, Effect effect)
        {
            _dispatcher.BeginInvoke(new Action(() => ProcessCurrentStep(_currentStep + 1)));
        }

        private void ProcessCurrentStep(int step)
        {
            var window = _window;
            if (window == null)
            {
                return;
            }

            try
            {
                var slide = window.View.Slide;
                _currentSlideId = slide.SlideID;
                _currentStep = step;

                var path = StepExporter.SaveSlideImage(slide, slide.Master.Width, slide.Master.Height, false).Result;
                lock (_uploads)
                {
                    _uploads[(_currentSlideId, _currentStep)] = new SlideUploadStatus { FilePath = path };
                }

                PostSlide(_currentSlideId, _currentStep, path);
            }
            catch (Exception ex)
            {
                LogService.LogError("Failed to process the slide show step", ex, nameof(ProcessCurrentStep), PptMode.SlideShow, CpModule.SlideShow);
            }
        }

        private void PostSlide(int slideId, int step, string path)
        {
            var window = _window;
            if (_webViewService == null || window == null || path == null)
            {
                return;
            }

            var info = new SlideHubInfo
            {
                IsAudienceSlideViewerEnabled = _configService.GetConfig().UserInfo.WebviewSettings.IsShowAudienceSlideViewer,
                TotalSlideCount = window.Presentation.Slides.Count,
                Email = _configService.GetConfig().UserInfo.User?.Email,
                SlideId = slideId,
                CurrentSlideIndex = window.View.Slide.SlideIndex,
                CurrentStep = step,
                Base64EncodedImage = Convert.ToBase64String(File.ReadAllBytes(path))
            };

            _webViewService.PostWebMessage(new RootPayload
            {
                Type = PayloadStatus.UPLOAD_SLIDE,
                Data = ActivityManager.Instance.ToJson(info)
            }, false);
        }
    }
}
