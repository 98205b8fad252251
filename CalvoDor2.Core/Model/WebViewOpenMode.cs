namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// How a web view is shown: in place, or in its own window.
    /// </summary>
    public enum WebViewOpenMode
    {
        None,
        Window,
    }
}
