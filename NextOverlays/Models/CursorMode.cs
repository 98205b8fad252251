namespace NextOverlays.Models
{
    /// <summary>
    /// The tool the inking overlay is in.
    /// </summary>
    public enum CursorMode
    {
        Arrow,
        Pen,
        Highlighter,
        Eraser,
        Shape,
        Text,
        Laser,
        MovableAsset
    }
}
