namespace NextOverlays.Annotations.Elements.Models
{
    /// <summary>
    /// The kind of annotation a host draws.
    /// </summary>
    public enum ElementType
    {
        None,
        Path,
        Rectangle,
        Ellipse,
        Triangle,
        Line,
        LineArrow,
        Arrow,
        Text
    }
}
