namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// A slide of the presentation a class session starts with.
    /// </summary>
    public class Slide
    {
    }
}
