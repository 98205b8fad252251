/*
 * Keeps one process-wide flag, IsSyncedWithHost, in a static property.
 */
namespace Calvodor2.PowerPoint.Helpers
{
    internal class WebviewStatus
    {
        public static bool IsSyncedWithHost
        {
            get; set;
        }
    }
}
