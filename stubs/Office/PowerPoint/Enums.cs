// Stands in for the PowerPoint object model's enums (Microsoft.Office.Interop.PowerPoint) that the
// add-in uses; values as in PowerPoint.
namespace Microsoft.Office.Interop.PowerPoint
{
    /// <summary>
    /// Like every enum in this file, it holds only the members listed here, where PowerPoint's enum
    /// has more.
    /// </summary>
    public enum MsoAnimEffect
    {
        msoAnimEffectAppear = 1
    }

    public enum MsoAnimTriggerType
    {
        msoAnimTriggerOnPageClick = 1
    }

    public enum MsoAnimateByLevel
    {
        msoAnimateLevelNone = 0
    }

    public enum PpAutoSize
    {
        ppAutoSizeNone = 0,
        ppAutoSizeShapeToFitText = 1
    }

    public enum PpBorderType
    {
        ppBorderBottom = 3
    }

    public enum PpBulletType
    {
        ppBulletNone = 0,
        ppBulletNumbered = 2
    }

    public enum PpEntryEffect
    {
        ppEffectNone = 0,
        ppEffectPushLeft = 3852
    }

    public enum PpFixedFormatIntent
    {
        ppFixedFormatIntentScreen = 1
    }

    public enum PpFixedFormatType
    {
        ppFixedFormatTypePDF = 2
    }

    public enum PpNumberedBulletStyle
    {
        ppBulletAlphaLCPeriod = 0,
        ppBulletAlphaUCPeriod = 1
    }

    public enum PpParagraphAlignment
    {
        ppAlignLeft = 1,
        ppAlignCenter = 2
    }

    public enum PpPasteDataType
    {
        ppPasteDefault = 0,
        ppPasteHTML = 8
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
        ppPrintHandoutVerticalFirst = 1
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
        ppPrintSlideRange = 4
    }

    public enum PpSaveAsFileType
    {
        ppSaveAsDefault = 11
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
        ppShapeFormatPNG = 2
    }

    public enum PpSlideLayout
    {
        ppLayoutBlank = 12
    }

    public enum PpSlideShowPointerType
    {
        ppSlideShowPointerNone = 0,
        ppSlideShowPointerArrow = 1,
        ppSlideShowPointerPen = 2,
        ppSlideShowPointerAutoArrow = 4,
        ppSlideShowPointerEraser = 5
    }

    public enum PpSlideShowRangeType
    {
        ppShowAll = 1,
        ppShowSlideRange = 2
    }

    public enum PpSlideShowState
    {
        ppSlideShowRunning = 1,
        ppSlideShowDone = 5
    }

    public enum PpTransitionSpeed
    {
        ppTransitionSpeedMedium = 2,
        ppTransitionSpeedFast = 3
    }

    public enum PpViewType
    {
        ppViewNormal = 9
    }

    /// <summary>
    /// Has no members here; PowerPoint's enum names the reasons a Protected View window closes.
    /// </summary>
    public enum PpProtectedViewCloseReason
    {
    }
}
