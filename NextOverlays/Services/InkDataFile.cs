using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Microsoft.Office.Interop.PowerPoint;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.Annotations.Elements.Shapes.PptConvert;
using NextOverlays.Annotations.Elements.Texts.JsonModels;
using NextOverlays.Models;
using Newtonsoft.Json;
using Overlays.Annotations.Elements.Shapes.PptConvert;
using Overlays.Annotations.Elements.Texts.PptConvert;

namespace NextOverlays.Services
{
    /// <summary>
    /// The slide show's ink and annotations as JSON (one InkSlideJsonData a slide) in a file, and
    /// their way onto the slides as native shapes.
    /// </summary>
    public static class InkDataFile
    {
        // Elements are stored under their base type, so each carries its own type name.
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto
        };

        public static void Write(string path, List<InkSlideJsonData> slides)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(slides, Formatting.None, Settings));
        }

        /// <summary>
        /// An empty list when there is no file yet.
        /// </summary>
        public static List<InkSlideJsonData> Read(string path)
        {
            if (!File.Exists(path)) return new List<InkSlideJsonData>();
            return JsonConvert.DeserializeObject<List<InkSlideJsonData>>(File.ReadAllText(path), Settings)
                ?? new List<InkSlideJsonData>();
        }

        /// <summary>
        /// Adds each slide's annotations and ink to the slide of the same id, tagged with the
        /// session. A slide no longer in the presentation is skipped, and one element that fails
        /// doesn't stop the others.
        /// </summary>
        public static void AddToSlides(IEnumerable<InkSlideJsonData> slides, Presentation presentation, string sessionId)
        {
            foreach (var data in slides)
            {
                Slide slide;
                try
                {
                    slide = presentation.Slides.FindBySlideID(data.Id);
                }
                catch (Exception ex)
                {
                    LogService.LogDebug($"{nameof(InkDataFile)}: slide {data.Id} not found: {ex.Message}");
                    continue;
                }

                foreach (var element in data.Elements ?? new List<BaseJson>())
                {
                    try
                    {
                        AddToSlide(element, slide, sessionId);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError($"Adding a {element?.GetType().Name} annotation to slide {data.Id} failed", ex,
                            nameof(AddToSlides), PptMode.SlideShow, CpModule.Annotations);
                    }
                }

                if (data.Ink != null && !string.IsNullOrEmpty(data.Ink.ISF))
                {
                    try
                    {
                        AddInkToSlide(data.Ink, slide, sessionId);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError($"Adding ink to slide {data.Id} failed", ex,
                            nameof(AddToSlides), PptMode.SlideShow, CpModule.Annotations);
                    }
                }
            }
        }

        // Kept apart because the ink goes through WPF strokes and the clipboard.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddInkToSlide(InkJson ink, Slide slide, string sessionId)
        {
            ink.AddToSlide(slide, sessionId);
        }

        private static void AddToSlide(BaseJson element, Slide slide, string sessionId)
        {
            switch (element)
            {
                case EllipseJson ellipse: ellipse.AddToSlide(slide, sessionId); break;
                case RectangleJson rectangle: rectangle.AddToSlide(slide, sessionId); break;
                case TriangleJson triangle: triangle.AddToSlide(slide, sessionId); break;
                case LineArrowJson lineArrow: lineArrow.AddToSlide(slide, sessionId); break;
                case LineJson line: line.AddToSlide(slide, sessionId); break;
                case TextJson text: text.AddToSlide(slide, sessionId); break;
            }
        }
    }
}
