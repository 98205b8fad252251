/*
 * Inserts a slide into a PowerPoint presentation and, for the generic overloads, moves the view to
 * it. The generic overloads get an inserter from InsertSlideResponseFactory, put the supplied view
 * into a PptViews holder, let the inserter build the slide at the given index, and then jump the
 * view to that index. The non-generic overload adds a blank slide holding one picture scaled to
 * fit the slide. It then records that slide's SlideID in
 * PowerpointUtility.PresentationToolImageSlideId.
 */
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Models;
using Calvodor2.PowerPoint.Services.Interfaces;
using CalvoDor2.Core.DTO;
using Microsoft.Office.Interop.PowerPoint;
using System.Drawing;

namespace Calvodor2.PowerPoint.Services
{
    public class InsertSlideService : IInsertSlideService
    {
        /// <summary>
        /// The type of T is tested at run time, and a SlideShowView is tried first; if T is neither
        /// kind of view, no slide is inserted and nothing happens.
        /// </summary>
        public void InsertSlide<T>(InsertActivityAsSlideInfo slideInfo, Presentation presentation, int index, T View, string imgPath)
        {
            BL.InsertSlideFactory.InsertResponseSlideBase objectInstance;
            var getSlideResponse = new BL.InsertSlideFactory.InsertSlideResponseFactory();
            objectInstance = getSlideResponse.GetInsertSlideResponse(slideInfo.ActivityType.Value, false);

            var data = new PptViews();
            if (View is SlideShowView)
            {
                // The cast goes through object because a generic T cannot be cast straight to a
                // concrete class.
                var view = (SlideShowView)(object)View;
                data.SlideShowView = view;
                objectInstance.InsertResponseSlide(presentation, index, slideInfo, data, imgPath);
                // The jump happens after insertion so the slide already exists at index; msoTrue
                // restarts that slide's animations.
                view.GotoSlide(index, Microsoft.Office.Core.MsoTriState.msoTrue);
            }
            else if (View is Microsoft.Office.Interop.PowerPoint.View)
            {
                var view = (Microsoft.Office.Interop.PowerPoint.View)(object)View;
                data.View = view;
                objectInstance.InsertResponseSlide(presentation, index, slideInfo, data, imgPath);
                view.GotoSlide(index);
            }
        }

        /// <summary>
        /// Only a slide show view is handled here, so for any other T no quiz slide is inserted; an
        /// empty image path is passed on.
        /// </summary>
        public void InsertSlide<T>(InsertAiQuizSlideInfo data, Presentation presentation, int index, T View)
        {
            BL.InsertSlideFactory.InsertResponseSlideBase objectInstance;
            var getSlideResponse = new BL.InsertSlideFactory.InsertSlideResponseFactory();
            objectInstance = getSlideResponse.GetInsertSlideResponse(CalvoDor2.Core.Model.ActivityType.Quiz, true);
            var pptView = new PptViews();

            if (View is SlideShowView)
            {
                var view = (SlideShowView)(object)View;
                pptView.SlideShowView = view;
                objectInstance.InsertResponseSlide(presentation, index, data, pptView, "");
                view.GotoSlide(index, Microsoft.Office.Core.MsoTriState.msoTrue);
            }
        }

        public void InsertSlide(Presentation presentation, int index, View view, string imgPath)
        {
            // With marginX at 0, the maximum image size equals the slide size; the 3.5 and 3
            // multipliers only take effect if the margin changes.
            float marginX = 0f;

            var slide = presentation.Slides.Add(index, Microsoft.Office.Interop.PowerPoint.PpSlideLayout.ppLayoutBlank);
            float width = presentation.PageSetup.SlideWidth;
            float height = presentation.PageSetup.SlideHeight;
            float top = 0;

            // Width and height of -1 keep the picture's native size, which is then rescaled below;
            // compression is turned off.
            var shape = slide.Shapes.AddPicture2(imgPath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoTrue, marginX, top, -1, -1, Microsoft.Office.Core.MsoPictureCompress.msoPictureCompressFalse);

            float maxImageHeight = height - (marginX * 3.5F);
            float maxImageWidth = width - (marginX * 3F);

            // With enlarge true, small images are scaled up as well. Example: an 800x600 picture
            // on a 960x540 slide gives ratios 1.2 and 0.9; the smaller, 0.9, yields 720x540, so
            // Left is (960-720)/2 = 120.
            var newSize = ResizeKeepAspectRatio(new Size((int)shape.Width, (int)shape.Height), (int)maxImageWidth, (int)maxImageHeight, true);
            shape.Height = newSize.Height;
            shape.Width = newSize.Width;
            shape.Left = (width - shape.Width) / 2;

            // The picture is centred vertically only when it is shorter than the slide; otherwise
            // Top stays 0, as set by AddPicture2.
            if (shape.Height < maxImageHeight)
                shape.Top = (height - shape.Height) / 2;

            PowerpointUtility.PresentationToolImageSlideId = slide.SlideID;
        }

        /// <summary>
        /// Scales src by one factor so that both sides fit the limits, keeping the aspect ratio; a
        /// zero source width or height makes the decimal division throw.
        /// </summary>
        private Size ResizeKeepAspectRatio(Size src, int maxWidth, int maxHeight, bool enlarge = false)
        {
            // Without enlarge, the limits are capped at the source size, so the factor can never
            // exceed 1 and the image only shrinks.
            maxWidth = enlarge ? maxWidth : System.Math.Min(maxWidth, src.Width);
            maxHeight = enlarge ? maxHeight : System.Math.Min(maxHeight, src.Height);

            decimal rnd = System.Math.Min(maxWidth / (decimal)src.Width, maxHeight / (decimal)src.Height);
            return new Size((int)System.Math.Round(src.Width * rnd), (int)System.Math.Round(src.Height * rnd));
        }
    }
}
