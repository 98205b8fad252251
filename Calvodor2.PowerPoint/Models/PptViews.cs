using Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Models
{
    /// <summary>
    /// The view a response slide is inserted from: the running show's view, or the editor's.
    /// One of the two is set.
    /// </summary>
    public class PptViews
    {
        public SlideShowView SlideShowView { get; set; }
        public View View { get; set; }
    }
}
