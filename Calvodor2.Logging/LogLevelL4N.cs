/*
 * Severity levels that LogService.WriteLog maps onto the matching log4net calls.
 */
namespace Calvodor2.Logging
{
    public enum LogLevelL4N
    {
        DEBUG = 1,
        ERROR = 2,
        FATAL = 3,
        INFO = 4,
        WARN = 5
    }
}
