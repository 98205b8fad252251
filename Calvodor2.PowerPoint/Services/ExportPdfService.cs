/*
 * Exports the active presentation to a PDF file, uploads it through the CalvoDor service to obtain
 * a signed URL, and posts that URL to the web view. The private ExportPdf chooses the slide range,
 * temporarily hides ink annotations and whiteboard slides as the request asks, and restores them
 * in a finally block. It returns the local path on success, or null after logging when print
 * options, the export call or the resulting file are missing; on null nothing is posted.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calvodor2.Logging;
using Calvodor2.Logging.Model;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Controls.Services.Interfaces;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services.Interfaces;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace Calvodor2.PowerPoint.Services;

internal class ExportPdfService : IExportPdfService
{
    #region Variables

    private ICalvoDorService _calvoDorService;

    #endregion

    #region Constructor

    public ExportPdfService(ICalvoDorService calvoDorService)
    {
        LogService.LogDebug("Ctor: ExportPdfService()");
        _calvoDorService = calvoDorService;
    }

    #endregion

    #region Methods

    public async Task ExportPdf(ExportPdf info, IShowWebViewService webviewService)
    {
        LogService.LogDebug("ExportPdf");
        var pdf = ExportPdf(info);
        if (!string.IsNullOrEmpty(pdf))
        {
            // The service receives the local file path and returns the URL that is sent to the web
            // view.
            var signedurl = await _calvoDorService.GetExportedPdfUrl(pdf);
            var payLoad = new RootPayload() { Type = PayloadStatus.ExportPdf, Data = ActivityManager.Instance.ToJson(signedurl) };
            webviewService.PostWebMessage(payLoad, false);
        }
    }

    /// <summary>
    /// Exports the Pdf.
    /// </summary>
    private string ExportPdf(ExportPdf info)
    {
        var application = Globals.ThisAddIn.Application;
        var path = Utility.GetExportPdfPath();

        // Selected-only exports start as a slide range. With more than one selected slide the
        // selection itself is exported and no PrintRange object is built; otherwise the current
        // slide becomes a one-slide range, for example 4 to 4.
        var printRange = PpPrintRangeType.ppPrintAll;
        if (info.SelectedOnly)
        {
            printRange = PpPrintRangeType.ppPrintSlideRange;
        }

        if (!info.IncludeAnnotations)
        {
            // Hidden here and made visible again in the finally block, so every return inside the
            // try, including the early null returns, restores the annotations.
            ShowHideAnnotations(MsoTriState.msoFalse);
        }

        if (!info.IncludeWhiteboard)
        {
            // Whiteboard slides are marked hidden for the export, and the export is told not to
            // print hidden slides, which keeps them out of the PDF.
            ShowHideWhiteboardSlides(MsoTriState.msoTrue);
        }

        try
        {
            PrintRange range = null;
            if (info.SelectedOnly)
            {
                if (PowerpointUtility.GetSelectSlidesCount() > 1)
                {
                    printRange = PpPrintRangeType.ppPrintSelection;
                }
                else
                {
                    var printRanges = ComSafeExecutor.Execute(
                        () => application.ActivePresentation.PrintOptions.Ranges,
                        () => null,
                        "ExportPdfService.ExportPdf.GetPrintOptionsRanges",
                        PptMode.Editing,
                        CpModule.Logging,
                        retryCount: 1,
                        delayMs: 200,
                        additionalValidityCheck: () => application?.ActivePresentation?.PrintOptions != null);
                    
                    if (printRanges == null)
                    {
                        LogService.LogError("Unable to access presentation print options for PDF export", 
                            new InvalidOperationException("PrintOptions.Ranges is null"),
                            nameof(ExportPdf),
                            PptMode.Editing,
                            CpModule.Logging);
                        return null;
                    }
                    
                    var index = PowerpointUtility.GetCurrentSlideIdx();
                    range = printRanges.Add(index, index);
                }
            }

            var success = ComSafeExecutor.Execute(
                () => {
                    // IncludeMarkup follows the same flag as the annotation hiding, so unwanted
                    // markup is left out in two ways.
                    application.ActivePresentation.ExportAsFixedFormat2(
                        path, // Path
                        PpFixedFormatType.ppFixedFormatTypePDF, // FixedFormatType
                        PpFixedFormatIntent.ppFixedFormatIntentScreen, // Intent
                        MsoTriState.msoCTrue, // FrameSlides
                        PpPrintHandoutOrder.ppPrintHandoutVerticalFirst, // HandoutOrder
                        PpPrintOutputType.ppPrintOutputSlides, // OutputType
                        MsoTriState.msoFalse, // PrintHiddenSlides
                        range, // PrintRange
                        printRange, // PrintRangeType
                        "", // SlideShowName
                        false, // IncludeDocProperties
                        true, // KeepIRMSettings
                        true, // DocStructureTags
                        true, // BitmapMissingFonts
                        false, // UseISO19005_1
                        info.IncludeAnnotations, // IncludeMarkup
                        Type.Missing // ExternalExporter
                    );
                    return true;
                },
                () => false,
                "ExportPdfService.ExportPdf.ExportAsFixedFormat2",
                PptMode.Editing,
                CpModule.Logging,
                retryCount: 1,
                delayMs: 200,
                additionalValidityCheck: () => application?.ActivePresentation != null);
                
            if (!success)
            {
                LogService.LogError("PDF export failed due to COM access issues", 
                    new InvalidOperationException("ExportAsFixedFormat2 failed"),
                    nameof(ExportPdf),
                    PptMode.Editing,
                    CpModule.Logging);
                return null;
            }
            
            // A successful call is not trusted on its own; the file must exist at the path before
            // the path is returned.
            if (!File.Exists(path))
            {
                LogService.LogError("PDF export completed but file not found at path: " + path,
                    new FileNotFoundException("PDF file not found at: " + path),
                    nameof(ExportPdf),
                    PptMode.Editing,
                    CpModule.Logging);
                return null;
            }
        }
        finally
        {
            if (!info.IncludeAnnotations)
            {
                ShowHideAnnotations(MsoTriState.msoTrue);
            }

            if (!info.IncludeWhiteboard)
            {
                ShowHideWhiteboardSlides(MsoTriState.msoFalse);
            }
        }

        return path;
    }

    /// <summary>
    /// The argument is written to each whiteboard slide's Hidden flag, so msoTrue hides them. This
    /// is the opposite sense of ShowHideAnnotations, where msoFalse hides.
    /// </summary>
    private void ShowHideWhiteboardSlides(MsoTriState msoState)
    {
        var slides = ComSafeExecutor.Execute(
            () => Globals.ThisAddIn.Application.ActivePresentation.Slides,
            () => null,
            "ExportPdfService.ShowHideWhiteboardSlides.GetSlides",
            PptMode.Editing,
            CpModule.Logging,
            retryCount: 1,
            delayMs: 200,
            additionalValidityCheck: () => Globals.ThisAddIn?.Application?.ActivePresentation != null);
            
        // When slides cannot be reached, nothing is changed and only a warning is logged, so the
        // later restore call also finds nothing to undo.
        if (slides == null)
        {
            LogService.LogWarning("Unable to access presentation slides for whiteboard hiding");
            return;
        }
        
        foreach (Slide slide in slides.OfType<Slide>().Where(t => t.IsWhiteboardSlide()))
        {
            slide.SlideShowTransition.Hidden = msoState;
        }
    }

    /// <summary>
    /// Only ink and ink-comment shapes on slides that are not whiteboard slides are toggled; ink on
    /// whiteboard slides keeps its visibility.
    /// </summary>
    private void ShowHideAnnotations(MsoTriState state)
    {
        LogService.LogDebug("ShowHideAnnotations");
        var slides = ComSafeExecutor.Execute(
            () => Globals.ThisAddIn.Application.ActivePresentation.Slides,
            () => null,
            "ExportPdfService.ShowHideAnnotations.GetSlides",
            PptMode.Editing,
            CpModule.Logging,
            retryCount: 1,
            delayMs: 200,
            additionalValidityCheck: () => Globals.ThisAddIn?.Application?.ActivePresentation != null);
            
        if (slides == null)
        {
            LogService.LogWarning("Unable to access presentation slides for annotation hiding");
            return;
        }
        
        foreach (Slide s in slides)
        {
            if (!s.IsWhiteboardSlide())
            {
                foreach (Shape shape in s.Shapes)
                {
                    if (shape.Type == MsoShapeType.msoInk || shape.Type == MsoShapeType.msoInkComment)
                    {
                        shape.Visible = state;
                    }
                }
            }
        }
    }

    #endregion
}
