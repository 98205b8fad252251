/*
 * Gives the response-slide builders shared layout and measuring code. Subclasses override
 * InsertResponseSlide, get a named custom layout from GetCustomLayout (created once per
 * presentation and reused by name), then use AddTitle for the icon-and-caption header. The size
 * helpers derive the header band and main content area as fixed fractions of the slide size. This
 * lets tables and images scale with any page setup.
 */
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.BL.InsertSlideFactory;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Models;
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
    public abstract class InsertResponseSlideBase
    {
        /// <summary>
        /// A reference slide size; the image upload slide scales its caption width by slideWidth /
        /// DEFAULTSLIDEWIDTH.
        /// </summary>
        protected const float DEFAULTSLIDEWIDTH = 960;
        protected const float DEFAULTSLIDEHEIGHT = 540;

        protected const float DEFAULTTABLEFONT = 15;
        protected const float DEFAULTHEADERFONT = 24;

        protected const float CONTENTTOP = 150;
        protected const float CONTENTMARGIN = 15;

        protected const string FONTNAME = "Roboto";

        /// <summary>
        /// Name given to the title textbox that AddTitle creates.
        /// </summary>
        protected const string TOPSHAPENAME = "Header top shape";

        public abstract void InsertResponseSlide(Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, PptViews views, string imgPath);
        /// <summary>
        /// By default inserts nothing for AI quiz slide info unless a subclass overrides it.
        /// </summary>
        public virtual void InsertResponseSlide(Presentation presentation, int slideIndex, InsertAiQuizSlideInfo slideInfo, PptViews views, string imgPath)
        {
            
        }

        public PptViews Views { get; set; }
        /// <summary>
        /// Maps each layout choice to a named layout and its colours. Any value other than
        /// WhiteHeader or PurpleHeader gets the all-white background layout.
        /// </summary>
        public CustomLayout GetCustomLayout(Presentation presentation, FendelixCustomLayouts layouts)
        {
            if (layouts == FendelixCustomLayouts.WhiteHeader)
            {
                return this.CreateCustomLayout(
                    presentation,
                    "CP2_WHITE_HEADER_LAYOUT",
                    Color.FromArgb(0x0, 0xf3, 0xf4, 0xff),
                    Color.White, Color.FromArgb(0x0, 0xa6, 0xa6, 0xa6));
            }
            else if (layouts == FendelixCustomLayouts.PurpleHeader)
            {
                return this.CreateCustomLayout(
                    presentation,
                    "CP2_PURPLE_HEADER_LAYOUT",
                    Color.White,
                    Color.FromArgb(0x0, 0xf3, 0xf4, 0xff),
                    Color.FromArgb(0x0, 0xa6, 0xa6, 0xa6));
            }
            else
            {
                return this.CreateCustomLayout(
                    presentation,
                    "CP2_WHITE_BACKGROUND_LAYOUT",
                    Color.White,
                    Color.White,
                    Color.White);
            }
        }

        /// <summary>
        /// Looks up a layout by name and builds it only when it is missing, so later slides reuse
        /// the same layout.
        /// </summary>
        private CustomLayout CreateCustomLayout(Presentation presentation, string layoutName, Color layoutColor, Color shapeColor, Color shadowColor)
        {
            var customLayout = presentation.GetCustomLayout(layoutName);
            if (customLayout == null)
            {
                // The new layout is added at position 1 of the slide master's layouts, then
                // emptied before the header band is drawn.
                customLayout = presentation.SlideMaster.CustomLayouts.Add(1);
                customLayout.Name = layoutName;

                // Clear new customlayout template
                customLayout.ClearCustomLayout();
                customLayout.CustomLayoutSetup(layoutColor);

                var headerHeight = GetHeaderHeight(presentation);

                // With a 540-high slide the header is 81, the padding is 26.08 on top and 17.16
                // below, and the placeholder is 37.76 high.
                var imagePlaceholderPaddingTop = 0.322f * headerHeight;
                var imagePlaceholderPaddingBottom = 0.21180001f * headerHeight;
                var imagePlaceholderHeight = headerHeight - (imagePlaceholderPaddingBottom + imagePlaceholderPaddingTop);

                var shape = customLayout.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, presentation.PageSetup.SlideWidth, headerHeight);
                shape.SetupCustomSlideShape(shapeColor, shadowColor);
                customLayout.AddImagePlaceHolderShape(imagePlaceholderPaddingTop, imagePlaceholderHeight);
            }
            return customLayout;
        }

        protected float CalculateSlideAspectRatio(Microsoft.Office.Interop.PowerPoint.Presentation presentation)
        {
            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;
            return slideWidth / slideHeight;
        }

        /// <summary>
        /// Adds the icon and the caption, then lines them up as one group. The caption's vertical
        /// centre matches the icon's, and the icon-plus-text width is centred on the slide. It
        /// returns the caption textbox.
        /// </summary>
        protected Shape AddTitle(Presentation presentation, Slide slide, float slideRatio, string caption, string imageName)
        {
            var slideWidth = presentation.PageSetup.SlideWidth;
            // The font scales with width: 20 at 720 points, and ceil(26.67) = 27 at 960.
            var tableHeaderFont = (float)Math.Ceiling((20f * slideWidth / 720f));

            var imagePath = ResourceHelper.GetImagePath(imageName);
            var imageShape = slide.Shapes.AddPicture(imagePath, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0);
            imageShape.LockAspectRatio = MsoTriState.msoTrue;
            var captionPos = slideWidth / 1.5f;

            var captionTextbox = slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, 0, 0, captionPos, 0);
            captionTextbox.Name = TOPSHAPENAME;
            captionTextbox.Line.Visible = MsoTriState.msoFalse;
            captionTextbox.TextFrame.TextRange.Text = caption;
            captionTextbox.TextFrame.TextRange.Font.Color.RGB = ColorTranslator.ToOle(Color.FromArgb(0x0, 0x49, 0x45, 0x4f));
            captionTextbox.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignLeft;
            captionTextbox.TextFrame.TextRange.Font.Name = FONTNAME;
            captionTextbox.TextFrame.TextRange.Font.Size = tableHeaderFont;
            captionTextbox.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeTextToFitShape;
            captionTextbox.Fill.Visible = MsoTriState.msoFalse;

            var marginBottom = imageShape.Top + imageShape.Height / 2 - captionTextbox.Height / 2;
            // The group is iconWidth + textWidth wide. Centring it puts the text's left edge at
            // (slideWidth + iconWidth - textWidth) / 2, with the icon right before it.
            var marginLeft = (slideWidth + imageShape.Width - captionTextbox.TextFrame.TextRange.BoundWidth) / 2;
            captionTextbox.Top = marginBottom;
            captionTextbox.Left = marginLeft;
            imageShape.Left = marginLeft - imageShape.Width;
            return captionTextbox;
        }

        /// <summary>
        /// Scales src by one factor so it fits within maxWidth by maxHeight. Without enlarge, the
        /// limits are capped at the source size, so the result never grows.
        /// </summary>
        protected Size ResizeKeepAspectRatio(Size src, int maxWidth, int maxHeight, bool enlarge = false)
        {
            maxWidth = enlarge ? maxWidth : Math.Min(maxWidth, src.Width);
            maxHeight = enlarge ? maxHeight : Math.Min(maxHeight, src.Height);

            // Decimal division keeps the fraction the int sizes would lose. A zero source width or
            // height throws DivideByZeroException.
            decimal rnd = Math.Min(maxWidth / (decimal)src.Width, maxHeight / (decimal)src.Height);
            return new Size((int)Math.Round(src.Width * rnd), (int)Math.Round(src.Height * rnd));
        }

        /// <summary>
        /// Decodes the string and writes the bytes to a file path from Utility, then returns that
        /// path. Invalid base64 throws FormatException before any file is written. The image upload
        /// slide deletes the file after use.
        /// </summary>
        protected string ConvertBase64StringToImage(string base64String)
        {
            byte[] imageBytes = Convert.FromBase64String(base64String);
            var fileName = Utility.GetInsertSlideImagePath();
            File.WriteAllBytes(fileName, imageBytes);
            return fileName;
        }

        // Get removable header height
        protected float GetHeaderHeight(Presentation presentation)
        {
            var slideHeight = presentation.PageSetup.SlideHeight;
            // 15% of the slide height, for example 81 on a 540-high slide.
            return 0.15f * slideHeight;
        }

        // Get Table's bottom margin value
        protected float GetBottomMarginOfMainSection(Presentation presentation)
        {
            var slideHeight = presentation.PageSetup.SlideHeight;
            return 0.08f * slideHeight;
        }

        // Get Table's height
        protected float GetMainSectionHeight(Presentation presentation)
        {
            var headerHeight = GetHeaderHeight(presentation);
            var marginOfMainSection = GetBottomMarginOfMainSection(presentation);
            var slideHeight = presentation.PageSetup.SlideHeight;
            // On a 540-high slide: 540 - (81 + 43.2) = 415.8.
            return slideHeight - (headerHeight + marginOfMainSection);
        }

        // Get the combined left and right margin
        protected float GetLRMarginOfMainSection(Presentation presentation)
        {
            var slideWidth = presentation.PageSetup.SlideWidth;
            // 5% of the width on each side, so 96 in total on a 960-wide slide, leaving 864.
            return 0.05f * slideWidth * 2;
        }

        // Get Table's width
        protected float GetMainSectionWidth(Presentation presentation)
        {
            var slideWidth = presentation.PageSetup.SlideWidth;
            var margin = GetLRMarginOfMainSection(presentation);
            return slideWidth - margin;
        }
    }
}
