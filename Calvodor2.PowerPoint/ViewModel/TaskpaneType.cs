/*
 * Names three task pane kinds: activity, draggable and select.
 */
namespace Calvodor2.PowerPoint.ViewModel
{
    public enum TaskpaneType
    {
        Activity,
        Draggable,
        Select
    }
}
