namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// A user's subscription plan, sent by the server by name.
    /// </summary>
    public enum PlanType
    {
        Basic,
        Pro,
    }
}
