// Stands in for PowerPoint's Presentations, Presentation, PageSetup and print options. A
// presentation lives in memory; Save and SaveCopyAs write a plain file that lists its slide IDs, Open
// reads such a file back (any other file opens as one blank slide), and Export and
// ExportAsFixedFormat2 write plain files that name the slides (nothing is rendered).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentations : HostCollection<Presentation>
    {
        private readonly Application _application;
        private int _untitled;

        internal Presentations(Application application)
        {
            _application = application;
        }

        public Presentation Open(
            string FileName,
            MsoTriState ReadOnly = MsoTriState.msoFalse,
            MsoTriState Untitled = MsoTriState.msoFalse,
            MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            if (!File.Exists(FileName))
            {
                throw new System.Runtime.InteropServices.COMException($"PowerPoint can't open {FileName}.");
            }
            var presentation = new Presentation(_application, FileName);
            var slideIds = PresentationFile.ReadSlideIds(FileName);
            if (slideIds.Count == 0)
            {
                presentation.Slides.Add(1, PpSlideLayout.ppLayoutBlank);
            }
            foreach (var slideId in slideIds)
            {
                presentation.Slides.Insert(presentation.Slides.Count + 1, slideId, presentation.SlideMaster.CustomLayouts[1]);
            }
            Items.Add(presentation);
            if (WithWindow != MsoTriState.msoFalse)
            {
                _application.AddWindow(new DocumentWindow(_application, presentation));
            }
            _application.OnOpened(presentation, false);
            return presentation;
        }

        public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
        {
            _untitled++;
            var presentation = new Presentation(_application, "Presentation" + _untitled);
            Items.Add(presentation);
            if (WithWindow != MsoTriState.msoFalse)
            {
                _application.AddWindow(new DocumentWindow(_application, presentation));
            }
            _application.OnOpened(presentation, true);
            return presentation;
        }
    }

    public class Presentation
    {
        internal Presentation(Application application, string fullName)
        {
            Application = application;
            FullName = fullName;
            PageSetup = new PageSetup();
            SlideMaster = new Master(this);
            Slides = new Slides(this);
            SlideShowSettings = new SlideShowSettings(this);
            PrintOptions = new PrintOptions();
        }

        public Application Application { get; }

        /// <summary>
        /// The file's path, or the window caption ("Presentation1") while it has never been saved.
        /// </summary>
        public string FullName { get; }

        public string Name => System.IO.Path.GetFileName(FullName);

        public Slides Slides { get; }

        public PageSetup PageSetup { get; }

        public Master SlideMaster { get; }

        public SlideShowSettings SlideShowSettings { get; }

        /// <summary>
        /// The window of the running slide show, or null when none runs.
        /// </summary>
        public SlideShowWindow SlideShowWindow { get; internal set; }

        public PrintOptions PrintOptions { get; }

        public void Save()
        {
            PresentationFile.Write(FullName, Slides);
            Application.OnSaved(this);
        }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored here, so the copy is always the stub's
        /// slide-ID list, where PowerPoint writes the chosen format.
        /// </summary>
        public void SaveCopyAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
        {
            PresentationFile.Write(FileName, Slides);
        }

        /// <summary>
        /// Writes one file per slide, Slide1.jpg, Slide2.jpg ..., into the folder Path.
        /// </summary>
        public void Export(string Path, string FilterName, int ScaleWidth = 0, int ScaleHeight = 0)
        {
            // FilterName only becomes the file extension, and ScaleWidth and ScaleHeight are
            // ignored, where PowerPoint renders each slide at that size in that graphics format.
            Directory.CreateDirectory(Path);
            foreach (var slide in Slides)
            {
                File.WriteAllText(System.IO.Path.Combine(Path, $"Slide{slide.SlideIndex}.{FilterName}"), $"Slide {slide.SlideIndex} (ID {slide.SlideID})");
            }
        }

        /// <summary>
        /// Writes a plain file at Path that names the slides the range would export; with no slide
        /// left to export it fails and writes nothing.
        /// </summary>
        public void ExportAsFixedFormat2(
            string Path,
            PpFixedFormatType FixedFormatType,
            PpFixedFormatIntent Intent = PpFixedFormatIntent.ppFixedFormatIntentScreen,
            MsoTriState FrameSlides = MsoTriState.msoFalse,
            PpPrintHandoutOrder HandoutOrder = PpPrintHandoutOrder.ppPrintHandoutVerticalFirst,
            PpPrintOutputType OutputType = PpPrintOutputType.ppPrintOutputSlides,
            MsoTriState PrintHiddenSlides = MsoTriState.msoFalse,
            PrintRange PrintRange = null,
            PpPrintRangeType RangeType = PpPrintRangeType.ppPrintAll,
            string SlideShowName = "",
            bool IncludeDocProperties = false,
            bool KeepIRMSettings = true,
            bool DocStructureTags = true,
            bool BitmapMissingFonts = true,
            bool UseISO19005_1 = false,
            bool IncludeMarkup = false,
            object ExternalExporter = null)
        {
            IEnumerable<Slide> slides = Slides;
            if (RangeType == PpPrintRangeType.ppPrintSlideRange && PrintRange != null)
            {
                slides = slides.Where(s => s.SlideIndex >= PrintRange.Start && s.SlideIndex <= PrintRange.End);
            }
            else if (RangeType == PpPrintRangeType.ppPrintSelection || RangeType == PpPrintRangeType.ppPrintCurrent)
            {
                var window = Application.Windows.FirstOrDefault(w => w.Presentation == this);
                var selected = window?.Selection.SlideRange?.ToList() ?? new List<Slide>();
                slides = slides.Where(selected.Contains);
            }
            if (PrintHiddenSlides == MsoTriState.msoFalse)
            {
                slides = slides.Where(s => s.SlideShowTransition.Hidden == MsoTriState.msoFalse);
            }
            if (!slides.Any())
            {
                throw new System.Runtime.InteropServices.COMException("There are no slides to export.");
            }
            File.WriteAllLines(Path, slides.Select(s => $"Slide {s.SlideIndex} (ID {s.SlideID})").ToArray());
        }

        public void Close()
        {
            SlideShowWindow?.View.Exit();
            Application.OnClosing(this);
            Application.Presentations.Items.Remove(this);
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; } = 960;

        public float SlideHeight { get; set; } = 540;
    }

    public class PrintOptions
    {
        public PrintRanges Ranges { get; } = new PrintRanges();
    }

    public class PrintRanges : HostCollection<PrintRange>
    {
        public PrintRange Add(int Start, int End)
        {
            var range = new PrintRange(Start, End);
            Items.Add(range);
            return range;
        }
    }

    public class PrintRange
    {
        internal PrintRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        public int Start { get; }

        public int End { get; }
    }

    /// <summary>
    /// The stand-in's own file: a first line that marks it, then one slide ID a line.
    /// </summary>
    internal static class PresentationFile
    {
        private const string Mark = "CalvoDor2 stand-in presentation";

        internal static void Write(string path, Slides slides)
        {
            var lines = new List<string> { Mark };
            lines.AddRange(slides.Select(s => s.SlideID.ToString()));
            File.WriteAllLines(path, lines.ToArray());
        }

        internal static List<int> ReadSlideIds(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0] != Mark)
            {
                return new List<int>();
            }
            return lines.Skip(1).Select(int.Parse).ToList();
        }
    }
}
