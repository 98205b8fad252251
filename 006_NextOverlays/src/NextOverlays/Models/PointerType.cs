namespace NextOverlays.Models
{
    /// <summary>
    /// What the mouse pointer shows over the overlay.
    /// </summary>
    public enum PointerType
    {
        Arrow,
        Pen,
        Eraser,
        Cross,
        IBeam,
        Laser,
        Hand
    }
}
