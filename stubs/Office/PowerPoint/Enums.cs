// Stands in for the PowerPoint object model's enums (Microsoft.Office.Interop.PowerPoint) that the
// add-in uses; values as in PowerPoint.
namespace Microsoft.Office.Interop.PowerPoint
{
    public enum MsoAnimEffect
    {
        msoAnimEffectCustom = 0,
        msoAnimEffectAppear = 1
    }

    public enum MsoAnimTriggerType
    {
        msoAnimTriggerNone = 0,
        msoAnimTriggerOnPageClick = 1,
        msoAnimTriggerWithPrevious = 2,
        msoAnimTriggerAfterPrevious = 3
    }

    public enum MsoAnimateByLevel
    {
        msoAnimateLevelMixed = -1,
        msoAnimateLevelNone = 0
    }

    public enum PpAutoSize
    {
        ppAutoSizeMixed = -2,
        ppAutoSizeNone = 0,
        ppAutoSizeShapeToFitText = 1
    }

    public enum PpBorderType
    {
        ppBorderTop = 1,
        ppBorderLeft = 2,
        ppBorderBottom = 3,
        ppBorderRight = 4
    }

    public enum PpBulletType
    {
        ppBulletMixed = -2,
        ppBulletNone = 0,
        ppBulletUnnumbered = 1,
        ppBulletNumbered = 2,
        ppBulletPicture = 3
    }

    public enum PpEntryEffect
    {
        ppEffectMixed = -2,
        ppEffectNone = 0,
        ppEffectPushLeft = 3852
    }

    public enum PpFixedFormatIntent
    {
        ppFixedFormatIntentScreen = 1,
        ppFixedFormatIntentPrint = 2
    }

    public enum PpFixedFormatType
    {
        ppFixedFormatTypeXPS = 1,
        ppFixedFormatTypePDF = 2
    }

    public enum PpNumberedBulletStyle
    {
        ppBulletStyleMixed = -2,
        ppBulletAlphaLCPeriod = 0,
        ppBulletAlphaUCPeriod = 1
    }

    public enum PpParagraphAlignment
    {
        ppAlignmentMixed = -2,
        ppAlignLeft = 1,
        ppAlignCenter = 2,
        ppAlignRight = 3,
        ppAlignJustify = 4
    }

    public enum PpPasteDataType
    {
        ppPasteDefault = 0,
        ppPasteText = 2,
        ppPasteHTML = 8,
        ppPasteRTF = 9
    }

    public enum PpPlaceholderType
    {
        ppPlaceholderMixed = -2,
        ppPlaceholderTitle = 1,
        ppPlaceholderBody = 2,
        ppPlaceholderPicture = 18
    }

    public enum PpPrintHandoutOrder
    {
        ppPrintHandoutVerticalFirst = 1,
        ppPrintHandoutHorizontalFirst = 2
    }

    public enum PpPrintOutputType
    {
        ppPrintOutputSlides = 1
    }

    public enum PpPrintRangeType
    {
        ppPrintAll = 1,
        ppPrintSelection = 2,
        ppPrintCurrent = 3,
        ppPrintSlideRange = 4,
        ppPrintNamedSlideShow = 5
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsDefault = 11,
        ppSaveAsOpenXMLPresentation = 24
    }

    public enum PpSelectionType
    {
        ppSelectionNone = 0,
        ppSelectionSlides = 1,
        ppSelectionShapes = 2,
        ppSelectionText = 3
    }

    public enum PpShapeFormat
    {
        ppShapeFormatGIF = 0,
        ppShapeFormatJPG = 1,
        ppShapeFormatPNG = 2,
        ppShapeFormatBMP = 3,
        ppShapeFormatWMF = 4,
        ppShapeFormatEMF = 5
    }

    public enum PpSlideLayout
    {
        ppLayoutMixed = -2,
        ppLayoutTitle = 1,
        ppLayoutText = 2,
        ppLayoutBlank = 12,
        ppLayoutCustom = 32
    }

    public enum PpSlideShowPointerType
    {
        ppSlideShowPointerNone = 0,
        ppSlideShowPointerArrow = 1,
        ppSlideShowPointerPen = 2,
        ppSlideShowPointerAlwaysHidden = 3,
        ppSlideShowPointerAutoArrow = 4,
        ppSlideShowPointerEraser = 5
    }

    public enum PpSlideShowRangeType
    {
        ppShowAll = 1,
        ppShowSlideRange = 2,
        ppShowNamedSlideShow = 3
    }

    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowPaused = 2,
        ppSlideShowBlackScreen = 3,
        ppSlideShowWhiteScreen = 4,
        ppSlideShowDone = 5
    }

    public enum PpTransitionSpeed
    {
        ppTransitionSpeedMixed = -2,
        ppTransitionSpeedSlow = 1,
        ppTransitionSpeedMedium = 2,
        ppTransitionSpeedFast = 3
    }

    public enum PpViewType
    {
        ppViewSlide = 1,
        ppViewSlideMaster = 2,
        ppViewNotesPage = 3,
        ppViewOutline = 6,
        ppViewSlideSorter = 7,
        ppViewNormal = 9
    }

    public enum PpProtectedViewCloseReason
    {
        ppProtectedViewCloseNormal = 0,
        ppProtectedViewCloseEdit = 1,
        ppProtectedViewCloseForced = 2
    }
}
