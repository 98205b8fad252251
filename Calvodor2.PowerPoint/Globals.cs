namespace Calvodor2.PowerPoint
{
    /// <summary>
    /// The add-in's way back to itself, as VSTO generates it: ThisAddIn is set when the runtime
    /// creates the add-in, and through it the code reaches PowerPoint's Application and the task
    /// panes.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
