/*
 * Program areas used as the module tag that LogService.LogError adds to an error; the short
 * LogError overload passes Unknown.
 */
namespace Calvodor2.Logging.Model
{
    public enum CpModule
    {
        Taskpane, Webview, Overlay, PptEvents, Ribbon, Config,   Localization, Update, SignIn, Others,
        Activity, Annotations, Application, Backend, CPPowerPoint, CpWebviewControl, Draggable, Draw, Editor,
        FendeLix, General, Logging, PPT_TO_STROKE, PowerPoint, PptGeneral, PptOverlays, SlideShow, Tasks, UI, Unknown
    }
}
