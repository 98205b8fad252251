// Stands in for the Office core (Microsoft.Office.Core) enums the add-in uses; values as in Office.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTriStateMixed = -2,
        msoTrue = -1,
        msoFalse = 0,
        msoCTrue = 1
    }

    public enum MsoAutoShapeType
    {
        msoShapeRectangle = 1,
        msoShapeRoundedRectangle = 5,
        msoShapeIsoscelesTriangle = 7,
        msoShapeOval = 9
    }

    public enum MsoAutoSize
    {
        msoAutoSizeNone = 0,
        msoAutoSizeTextToFitShape = 2
    }

    public enum MsoEditingType
    {
        msoEditingCorner = 1
    }

    public enum MsoPictureCompress
    {
        msoPictureCompressDocDefault = -1,
        msoPictureCompressFalse = 0
    }

    public enum MsoScaleFrom
    {
        msoScaleFromTopLeft = 0,
        msoScaleFromMiddle = 1
    }

    public enum MsoSegmentType
    {
        msoSegmentLine = 0
    }

    public enum MsoShadowStyle
    {
        msoShadowStyleOuterShadow = 2
    }

    public enum MsoShapeType
    {
        msoAutoShape = 1,
        msoFreeform = 5,
        msoGroup = 6,
        msoLine = 9,
        msoPicture = 13,
        msoPlaceholder = 14,
        msoTextBox = 17,
        msoTable = 19,
        msoInk = 22,
        msoInkComment = 23
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal = 1
    }

    public enum MsoVerticalAnchor
    {
        msoAnchorTop = 1,
        msoAnchorMiddle = 3,
        msoAnchorBottom = 4
    }

    public enum MsoZOrderCmd
    {
        msoBringToFront = 0,
        msoSendToBack = 1,
        msoBringForward = 2
    }

    /// <summary>
    /// This enum has no members in this stub, while Office's MsoSyncEventType names its document
    /// sync events, so any value cast to it here prints as a bare number.
    /// </summary>
    public enum MsoSyncEventType
    {
    }

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionRight = 2
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNoChange = 1
    }
}
