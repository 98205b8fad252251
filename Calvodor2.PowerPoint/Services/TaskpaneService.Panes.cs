/*
 * Holds the VSTO custom task pane collection that TaskpaneService works with.
 */
using Microsoft.Office.Tools;

namespace Calvodor2.PowerPoint.Services
{
    public partial class TaskpaneService
    {
        private CustomTaskPaneCollection _customTaskPanes;
    }
}
