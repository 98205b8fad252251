/*
 * Adds a slide with the FullWhiteBackground layout that shows the first response's base64 image
 * data as a picture under a title. The data is written to a temporary file and the picture is
 * placed from it. The picture is then cropped to a rounded rectangle, scaled to fit the main
 * section with its aspect kept, and centred. The file is removed afterwards.
 */
using System;
using CalvoDor2.Core;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Models;
using Microsoft.Office.Core;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;
using System.IO;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertSlideDrawingResponseSlide : InsertResponseSlideBase
    {
        #region Public Methods

        /// <summary>
        /// slideInfo.Responses needs at least one entry, and only the first is shown.
        /// </summary>
        public override void InsertResponseSlide(MSPowerPoint.Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, PptViews views, string imgPath)
        {
            Views = views;
            var customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);
            var slide = presentation.Slides.AddSlide(slideIndex, customLayout);

            float slideWidth = presentation.PageSetup.SlideWidth;
            float headerSpace = GetHeaderHeight(presentation);
            float ratio = CalculateSlideAspectRatio(presentation);

            Response userResponse = slideInfo.Responses[0];

            // title
            AddTitle(presentation, slide, ratio, slideInfo.Title, "slide_drawing.png");

            // The base64 data is written to a file because AddPicture needs a path. The picture is
            // embedded, not linked, and the file is deleted once the picture is placed, whether or
            // not placing it succeeds.
            var filename = ConvertBase64StringToImage(userResponse.ResponseData);
            try
            {
                float mainHeight = GetMainSectionHeight(presentation);
                float maxWidth = GetMainSectionWidth(presentation);

                var picture = slide.Shapes.AddPicture(filename,
                    MsoTriState.msoFalse,
                    MsoTriState.msoTrue,
                    Top:headerSpace,
                    Left:0);
                // Crops the picture into a rounded rectangle; the first adjustment sets the corner
                // size.
                picture.AutoShapeType = MsoAutoShapeType.msoShapeRoundedRectangle;
                picture.Adjustments[1] = 0.05752f; // rounded corner amount
                // With aspect locked, setting only Width or Height below scales the other to
                // match.
                picture.LockAspectRatio = MsoTriState.msoTrue;
                var size = ImageHelper.GetImageSize(filename);
                var imageRatio = (double)size.Width / size.Height;
                // Fits the picture to the main section. Example: an 800 by 600 image (ratio 1.33)
                // at a 400-point main height needs 533 points of width. If maxWidth is 500, the
                // width is set to 500 and the height becomes 375; otherwise the height is set to
                // 400.
                if (mainHeight * imageRatio > maxWidth)
                {
                    picture.Width = maxWidth;
                }
                else
                {
                    picture.Height = mainHeight;
                }

                // Position is set again after resizing, placing the picture under the header and
                // centring it.
                picture.Top = headerSpace;
                picture.Left = (slideWidth - picture.Width) / 2;
            }
            finally
            {
                try
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                catch (Exception e)
                {
                    // Delete failures are only logged, so an error here cannot replace an
                    // exception thrown while placing the picture.
                    LogService.LogDebug(e.ToString());
                }
            }
        }

        #endregion
    }
}
