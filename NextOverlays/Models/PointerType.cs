namespace NextOverlays.Models
{
    /// <summary>
    /// Carried by InkingModeChangedEventArgs, which nothing raises yet.
    /// </summary>
    public enum PointerType
    {
    }
}
