namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// What an activity change asks of its listeners; Both also refreshes the button shape.
    /// </summary>
    public enum ActivityUpdateAction
    {
        UI,
        PptShape,
        Both,
        UpdateActivity,
        Refresh,
        Modified,
        Deleted,
    }
}
