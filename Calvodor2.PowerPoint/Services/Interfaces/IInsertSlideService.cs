/*
 * Declares three ways to insert a slide at an index: from activity response data with an image
 * path, from AI-quiz data, or from a view and an image path alone. The first two accept a view of
 * any type.
 */
using CalvoDor2.Core.DTO;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;

namespace Calvodor2.PowerPoint.Services.Interfaces
{
    public interface IInsertSlideService
    {
        void InsertSlide<T>(InsertActivityAsSlideInfo data, MSPowerPoint.Presentation presentation, int index, T View, string imgPath);
        void InsertSlide<T>(InsertAiQuizSlideInfo data, MSPowerPoint.Presentation presentation, int index, T View);
        void InsertSlide(MSPowerPoint.Presentation presentation, int index, MSPowerPoint.View View, string imgPath);
    }
}
