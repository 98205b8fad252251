using System;
using System.Collections.Generic;
using System.Linq;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Base.JsonModels;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.Models;
using NextOverlays.Trackers.SlideShow;
using NextOverlays.Views;

namespace NextOverlays.Services
{
    /// <summary>
    /// Keeps what is drawn on the inking overlay: on every slide change the overlay's ink and
    /// annotations are written as JSON to the file given, and at the end of the show
    /// SaveInkDataToSlides turns them into native shapes on their slides, tagged with the session.
    /// </summary>
    public class InkOverlayDataService
    {
        private readonly Application _application;
        private readonly SlideShowWindow _slideShowWindow;
        private readonly InkingOverlayWindow _inkingOverlayWindow;
        private readonly SlideShowTracker _slideShowTracker;
        private readonly string _dataFilePath;
        private readonly string _sessionId;
        private readonly object _fileLock = new object();

        public InkOverlayDataService(Application application, SlideShowWindow slideShowWindow, InkingOverlayWindow inkingOverlayWindow,
            SlideShowTracker slideShowTracker, string dataFilePath, string sessionId)
        {
            _application = application;
            _slideShowWindow = slideShowWindow;
            _inkingOverlayWindow = inkingOverlayWindow ?? throw new NullReferenceException(nameof(inkingOverlayWindow));
            _slideShowTracker = slideShowTracker ?? throw new NullReferenceException(nameof(slideShowTracker));
            _dataFilePath = dataFilePath;
            _sessionId = sessionId;

            _slideShowTracker.SlideIdChanged += SlideShowTracker_SlideIdChanged;
        }

        /// <summary>
        /// Writes the overlay's ink and annotations of every slide so far to the data file.
        /// </summary>
        public void SaveInkDataToFile()
        {
            var slides = _inkingOverlayWindow.Dispatcher.Invoke(() => ToJsonData(_inkingOverlayWindow.GetInkSlideData()));
            lock (_fileLock)
            {
                InkDataFile.Write(_dataFilePath, slides);
            }
        }

        /// <summary>
        /// Writes the latest drawing to the data file, then adds everything in it to the
        /// presentation's slides as native shapes.
        /// </summary>
        public void SaveInkDataToSlides(Presentation presentation)
        {
            _slideShowTracker.SlideIdChanged -= SlideShowTracker_SlideIdChanged;
            try
            {
                SaveInkDataToFile();
            }
            catch (Exception ex)
            {
                LogService.LogError("Writing the ink data file failed", ex, nameof(SaveInkDataToSlides), PptMode.SlideShow, CpModule.Annotations);
            }

            List<InkSlideJsonData> slides;
            lock (_fileLock)
            {
                slides = InkDataFile.Read(_dataFilePath);
            }
            InkDataFile.AddToSlides(slides, presentation, _sessionId);
        }

        /// <summary>
        /// Queued on the overlay's thread, so PowerPoint's thread that raised the change doesn't
        /// wait for it.
        /// </summary>
        private void SlideShowTracker_SlideIdChanged(object sender, int slideId)
        {
            _inkingOverlayWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    SaveInkDataToFile();
                }
                catch (Exception ex)
                {
                    LogService.LogError("Writing the ink data file failed", ex, nameof(SlideShowTracker_SlideIdChanged), PptMode.SlideShow, CpModule.Annotations);
                }
            }));
        }

        /// <summary>
        /// Slides with nothing drawn are left out.
        /// </summary>
        private static List<InkSlideJsonData> ToJsonData(List<InkSlideData> slides)
        {
            var result = new List<InkSlideJsonData>();
            foreach (var slide in slides)
            {
                var elements = slide.Elements.Select(e => e.ToJsonModel()).Where(e => e != null).ToList();
                bool hasInk = slide.Strokes != null && slide.Strokes.Count > 0;
                if (elements.Count == 0 && !hasInk) continue;

                result.Add(new InkSlideJsonData
                {
                    Id = slide.Id,
                    Number = slide.Number,
                    Elements = elements,
                    Ink = hasInk ? (InkJson)slide.Strokes.ToJsonModel(slide.StrokesId) : null
                });
            }
            return result;
        }
    }
}
