/*
 * Declares a contract for adding a response slide to a presentation, given a slide and a response
 * string.
 */
using CalvoDor2.Core.DTO;
using Microsoft.Office.Interop.PowerPoint;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    interface IInsertResposeSlide
    {
        void InsertResponseSlide(MSPowerPoint.Presentation presentation, MSPowerPoint.Slide slide, string response);
    }
}
