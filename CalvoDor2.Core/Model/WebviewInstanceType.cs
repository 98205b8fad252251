namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// Which web view an instance is.
    /// </summary>
    public enum WebviewInstanceType
    {
        Edit,
        Activities,
        Timer,
        Toolbar,
        Tutorial,
        BrowserWebView,
    }
}
