/*
 * Keeps a SlideProcessingService reference in SlideManagerService's state.
 */
using CalvoDor2.Controls.Navigation;

namespace Calvodor2.PowerPoint.Services
{
    public partial class SlideManagerService
    {
        private SlideProcessingService _slideProcessingService;
    }
}
