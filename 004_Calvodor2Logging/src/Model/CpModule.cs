namespace Calvodor2.Logging.Model
{
    public enum CpModule
    {
        /// <summary>
        /// Logged through ToString as the "module" tag, so renaming a member changes the reported
        /// values.
        /// </summary>
        Taskpane, Webview, Overlay, PptEvents, Ribbon, Config,   Localization, Update, SignIn, Others
    }
}
