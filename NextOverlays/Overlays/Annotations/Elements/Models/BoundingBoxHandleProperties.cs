namespace Overlays.Annotations.Elements.Models
{
    /// <summary>
    /// Settings shared by every annotation host of one overlay: the font size new text boxes start
    /// with.
    /// </summary>
    public class BoundingBoxHandleProperties
    {
        public double TextFontSize { get; set; } = 24;
    }
}
