/*
 * Builds a response slide from a ready-made picture, chosen by activity type. It adds a title with
 * an icon: multiple choice, word cloud and AI quiz each have their own, and any other type falls
 * back to a browser icon. The picture at imgPath is placed below the header, scaled up or down to
 * fill the main section with its aspect ratio kept, and centred horizontally.
 */
using Calvodor2.PowerPoint.Models;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using System.Drawing;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertMultipleChoiceAndWordCloudResponseSlide : InsertResponseSlideBase
    {
        public override void InsertResponseSlide(Microsoft.Office.Interop.PowerPoint.Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, PptViews views, string imgPath)
        {
            Views = views;
            var customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);
            var slide = presentation.Slides.AddSlide(slideIndex, customLayout);
            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;
            var headerHeight = GetHeaderHeight(presentation);

            var slideRatio = CalculateSlideAspectRatio(presentation);

            string imgName;
            if (slideInfo.ActivityType == ActivityType.MultipleChoice)
            {
                imgName = "multiple_choice.png";
            }
            else if (slideInfo.ActivityType == ActivityType.WordCloud)
            {
                imgName = "Word_Cloud.png";
            }
            else if (slideInfo.ActivityType == ActivityType.AIQuiz)
            {
                imgName = "AI.png";
            }
            else
            {
                imgName = "browser.png";
            }
            AddTitle(presentation, slide, slideRatio, slideInfo.Title, imgName);

            // Inserted at native size, 15 points from the left and at the header's bottom edge,
            // without compression.
            var shape = slide.Shapes.AddPicture2(imgPath,
             Microsoft.Office.Core.MsoTriState.msoTrue,
             Microsoft.Office.Core.MsoTriState.msoTrue,
             15, headerHeight, -1, -1, Microsoft.Office.Core.MsoPictureCompress.msoPictureCompressFalse);
            var height = GetMainSectionHeight(presentation);
            var width = GetMainSectionWidth(presentation);

            
            // enlarge is true, so small pictures are scaled up as well. For example, 400x300 into
            // 864x415 uses min(2.16, 1.383) and becomes 553x415.
            Size size = new Size((int)shape.Width, (int)shape.Height);
            size = ResizeKeepAspectRatio(size, (int)width, (int)height, true);
            shape.Height = size.Height;
            shape.Width = size.Width;
            // Only the horizontal position is centred; the top stays at the header height.
            shape.Left = (slideWidth - shape.Width) / 2;
        }
    }
}
