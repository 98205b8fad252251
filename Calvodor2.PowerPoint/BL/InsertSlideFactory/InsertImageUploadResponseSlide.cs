/*
 * Places one uploaded image, sent as a base64 string, on a new slide under a title header. The
 * image is written to a temporary file, inserted and embedded, and then its shape is cut to
 * rounded corners. If a caption is given, a centred italic line is added at the bottom, and the
 * space the image may use shrinks by the caption's height. The image is then fitted into the main
 * section with its aspect ratio kept and centred. The temporary file is deleted last.
 */
using Calvodor2.PowerPoint.Helpers;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System;
using System.Drawing;
using System.IO;
using Task = System.Threading.Tasks.Task;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertImageUploadResponseSlide : InsertResponseSlideBase
    {
        public override void InsertResponseSlide(Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, Models.PptViews views, string imgPath)
        {
            Views = views;
            var customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);
            var slide = presentation.Slides.AddSlide(slideIndex, customLayout);
            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;
            var headerHeight = GetHeaderHeight(presentation);

            var bottomMargin = 0.05f * slideHeight;
            var slideRatio = CalculateSlideAspectRatio(presentation);

            // Only the first response is used.
            var response = slideInfo.Responses[0];
            AddTitle(presentation, slide, slideRatio, slideInfo.Title, "image_upload.png");

            string imagePath = ConvertBase64StringToImage(response.ResponseData);

            float height = GetMainSectionHeight(presentation);
            float width = GetMainSectionWidth(presentation);

            // Inserted at native size (-1, -1), embedded rather than linked, so the slide keeps
            // the picture after the temporary file is deleted.
            Shape imageShape = slide.Shapes.AddPicture(imagePath,
                MsoTriState.msoFalse, MsoTriState.msoTrue, 0, headerHeight, -1, -1);
            // Changes the picture's outline to a rounded rectangle; the adjustment sets how
            // rounded the corners are.
            imageShape.AutoShapeType = MsoAutoShapeType.msoShapeRoundedRectangle;

            imageShape.Adjustments[1] = 0.05752f;
            // With the ratio locked, setting Width or Height below also scales the other
            // dimension.
            imageShape.LockAspectRatio = MsoTriState.msoTrue;

            Shape captionTextbox = null;
            if (!string.IsNullOrEmpty(response.Caption))
            {
                captionTextbox = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 262.2f, 231.8f);

                // No wrapping and shape-to-text auto-size make the box take its text's height, and
                // that height is used to place it and to shrink the image area.
                captionTextbox.TextFrame.WordWrap = MsoTriState.msoFalse;
                captionTextbox.TextFrame.AutoSize = PpAutoSize.ppAutoSizeShapeToFitText;
                captionTextbox.TextFrame.TextRange.Font.Name = FONTNAME;
                captionTextbox.TextFrame.TextRange.Font.Size = slideWidth / 720f * 12f;
                captionTextbox.TextFrame.TextRange.Font.Italic = MsoTriState.msoCTrue;
                captionTextbox.TextFrame.TextRange.Font.Color.RGB = System.Drawing.ColorTranslator.ToOle(System.Drawing.Color.Black);
                captionTextbox.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
                captionTextbox.TextFrame.TextRange.ParagraphFormat.SpaceBefore = 0;
                captionTextbox.TextFrame.TextRange.ParagraphFormat.SpaceAfter = 0;
                captionTextbox.TextFrame.TextRange.ParagraphFormat.SpaceWithin = 1.3f;

                captionTextbox.TextFrame.TextRange.Text = response.Caption;
                captionTextbox.Fill.Visible = MsoTriState.msoFalse;
                captionTextbox.Line.Visible = MsoTriState.msoFalse;
                captionTextbox.Width = 262.2f * slideWidth / DEFAULTSLIDEWIDTH;
                captionTextbox.Left = (slideWidth - captionTextbox.Width) / 2;
                // Sits just above a bottom margin of 5% of the slide height.
                captionTextbox.Top = slideHeight - bottomMargin - captionTextbox.Height;

                // Reduces the image's allowed height by the caption box's so it does not run into
                // the caption.
                height = height - captionTextbox.Height;
            }

            // On a 960x540 slide with no caption, the area is 864 wide by 415.8 high. A 1600x900
            // image has ratio 1.78, and 415.8 * 1.78 is about 739, which is within 864. So the
            // height is set to 415.8 and the width follows to about 739.
            var imageSize = ImageHelper.GetImageSize(imagePath);
            var aspectRatio = (double)imageSize.Width / (double)imageSize.Height;
            if ((height * aspectRatio) > width)
            {
                imageShape.Width = width;
            }
            else
            {
                imageShape.Height = height;
            }
            // Top is set again after the resize so the image starts right under the header.
            imageShape.Top = headerHeight;
            imageShape.Left = (slideWidth - imageShape.Width) / 2;

            // A failed delete is only logged, so the finished slide is kept.
            try
            {
                if (File.Exists(imagePath))
                {
                    File.Delete(imagePath);
                }
            }
            catch (Exception ex)
            {
                Calvodor2.Logging.LogService.LogDebug(ex.ToString());
            }
        }
    }
}
