/*
 * Builds a quiz answer slide in PowerPoint: a full-white slide tagged with the quiz metadata, the
 * AI quiz image at native size at the top-left margin, the question text, a lettered option list
 * for multiple-choice questions, a reveal image, and a green answer text that appears on the first
 * click. Every position and size is a fraction of the slide width or height, and font sizes scale
 * with the ratio of slide width to DEFAULTSLIDEWIDTH. Shapes are stacked top to bottom, each
 * placed from the Top and Height of the shape above, so the steps must run in this order.
 * ConvertImageToShape places the reveal image, and ConvertNumberToChar turns a numeric
 * multiple-choice answer into its letter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CalvoDor2.Controls.Helpers;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Calvodor2.Logging;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertAiQuizResponseSlide : InsertResponseSlideBase
    {
        /// <summary>
        /// Adds the slide at slideIndex and lays out its shapes. Only the multiple-choice branch
        /// changes startAnsPosTop and anLBoundHeight, which decide where the reveal image and
        /// answer text go; for other question types both keep their defaults, so the image sits a
        /// fixed gap below the question.
        /// </summary>
        public override void InsertResponseSlide(Presentation presentation, int slideIndex, InsertAiQuizSlideInfo slideInfo, PowerPoint.Models.PptViews views, string imgPath)
        {
            Views = views;
            CustomLayout customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);

            Slide slideRef = presentation.Slides.AddSlide(slideIndex, customLayout);

            slideRef.AddAiQuizSlideMetadata(slideInfo);
            
            //Page Baseline Setup
            float currentPageWidth = presentation.PageSetup.SlideWidth;
            float currentPageHeight = presentation.PageSetup.SlideHeight;
            // Margins are fixed fractions of the slide: on a 960 × 540 slide, leftMargin is about
            // 65.5 and topMargin about 41.7.
            float leftMargin = 0.0682f * currentPageWidth;
            float topMargin = 0.0773f * currentPageHeight;
            int baseHeight = 0;
            int baseWidth = 0;


            //Adding Ai quiz image
            string bgImgPath = ResourceHelper.GetImagePath("CalvoDor_AI_Quiz.svg");
            // The picture is added with zero width and height; ScaleHeight and ScaleWidth with
            // factor 1 relative to the original size then give it its native dimensions, and the
            // question is placed from the resulting Top and Height.
            var quizImgShape = slideRef.Shapes.AddPicture(bgImgPath, MsoTriState.msoFalse, MsoTriState.msoTrue, leftMargin, topMargin, baseWidth, baseHeight);
            quizImgShape.LockAspectRatio = MsoTriState.msoCTrue;
            quizImgShape.ScaleHeight(1, MsoTriState.msoTrue,
                                       MsoScaleFrom.msoScaleFromTopLeft);
            quizImgShape.ScaleWidth(1, MsoTriState.msoTrue,
                                       MsoScaleFrom.msoScaleFromTopLeft);




            //Adding Question TextBxMultipleChoiceQuestionTypeInfo
            InsertAiQuizSlideInfo qa = slideInfo;
            float questionHeight = 0.16266f * currentPageHeight;
            var question = slideRef.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, leftMargin, quizImgShape.Top + quizImgShape.Height, currentPageWidth - (leftMargin * 2), questionHeight);

            question.Fill.Visible = MsoTriState.msoFalse;

            question.TextFrame.TextRange.Text = qa.Question;
            // Font size scales with slide width and is rounded up: a slide as wide as
            // DEFAULTSLIDEWIDTH gets 36 pt, and one 1.5 times as wide gets 54 pt.
            question.TextFrame.TextRange.Font.Size = (float)Math.Ceiling(36 * currentPageWidth / DEFAULTSLIDEWIDTH);

            question.TextFrame.WordWrap = MsoTriState.msoTrue;
            // Shape-to-fit auto size can resize the box, so width and height are assigned again
            // right after it.
            question.TextFrame.AutoSize = PpAutoSize.ppAutoSizeShapeToFitText;
            question.Width = currentPageWidth - (leftMargin * 2);
            question.Height = questionHeight;
            question.TextFrame.TextRange.Font.Color.RGB = System.Drawing.Color.Black.ToArgb();
            question.TextFrame.TextRange.Font.Name = "Calibri (Body)";


            // Multiple-choice questions shrink their text to fit the fixed box; other types keep
            // the font size and rely on the height check below.
            if (qa.QuestionType == QuestionType.MultipleChoice)
            {
                question.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeTextToFitShape;
            }
            else { question.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeNone; }
            question.TextFrame2.VerticalAnchor = MsoVerticalAnchor.msoAnchorMiddle;
            question.Height = questionHeight;

            float qbt = question.TextFrame.TextRange.BoundTop;
            float qmt = question.TextFrame.MarginTop;
            float qt = question.Top;
            float qbh = question.TextFrame.TextRange.BoundHeight;
            float qh = question.Height;
            // The text is anchored in the middle, so text taller than the box spills both above
            // and below it. If the text bounds are taller than the box, the box grows to them plus
            // 4% of slide height; otherwise, if the text starts above the box top plus its top
            // margin, the box grows by 4% of slide height.
            if (qbh > qh)
                question.Height = qbh + (0.04f * currentPageHeight);
            else if ((qt + qmt) > qbt)
                question.Height = question.Height + (0.04f * currentPageHeight);




            //Adding Line1
            var l1 = slideRef.Shapes.AddLine(leftMargin, question.Top + question.Height, currentPageWidth - (leftMargin), question.Top + question.Height);
            l1.Line.ForeColor.RGB = ColorTranslator.ToOle(System.Drawing.Color.FromArgb(0, 207, 213, 255));

            // The line stays hidden; it only marks the question's bottom edge, from which
            // startAnsPosTop is measured.
            l1.Visible = MsoTriState.msoFalse;

            float spaceAfterLine = 0.04f * currentPageHeight;
            // Answers start 4% of slide height below the line, for example 21.6 below it on a
            // 540-high slide.
            float startAnsPosTop = l1.Top + l1.Height + spaceAfterLine;
            float anLBoundHeight = 0.0f;
            float qtvImgHeight = 0.07f * currentPageHeight;
            float qtvImgWidth = 0.22f * currentPageWidth;

            
            
            if (qa.QuestionType == QuestionType.MultipleChoice)
            {
                //Adding Answer Options
                float height = (0.44f * currentPageHeight) - qtvImgHeight;
                // The options box is 44% of slide height minus the reveal image height, which is
                // 37% of slide height, or about 199.8 on a 540-high slide.
                var aOpt = slideRef.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, leftMargin, startAnsPosTop, currentPageWidth - (leftMargin * 2), height);
                TextRange textRng = aOpt.TextFrame.TextRange;
                // Upper-case letter bullets label the options A., B., C. in order, matching the
                // letter that ConvertNumberToChar derives from the answer.
                textRng.ParagraphFormat.Bullet.Type = PpBulletType.ppBulletNumbered;
                textRng.ParagraphFormat.Bullet.Style = PpNumberedBulletStyle.ppBulletAlphaUCPeriod;
                textRng.ParagraphFormat.LineRuleBefore = MsoTriState.msoFalse;
                textRng.ParagraphFormat.LineRuleAfter = MsoTriState.msoFalse;
                textRng.ParagraphFormat.SpaceBefore = 7f;
                textRng.ParagraphFormat.SpaceAfter = 7f;
                textRng.Font.Size = (float)Math.Ceiling(24 * currentPageWidth / DEFAULTSLIDEWIDTH);
                textRng.Font.Name = "Calibri (Body)";
                textRng.Font.Color.RGB = System.Drawing.Color.Black.ToArgb();
                aOpt.TextFrame2.TextRange.ParagraphFormat.LeftIndent = 28f;
                var index = 0;
                foreach (var item in qa.Options)
                {
                    // InsertAfter appends each item to the end of the text. Newlines go only
                    // between items, which leaves no empty trailing bullet labelled with an extra
                    // letter.
                    aOpt.TextFrame.TextRange.InsertAfter(item).Font.Color.RGB = System.Drawing.Color.Black.ToArgb();
                    index++;
                    if (index != qa.Options.Count)
                        aOpt.TextFrame.TextRange.InsertAfter("\n");
                }

                float ebt = height;
                float bh = aOpt.Height;
                // Starting from the box height, the font drops one point at a time until the text
                // bounds are shorter than the target height; the box is then reset to that target
                // height.
                while (bh >= ebt)
                {
                    aOpt.TextFrame.TextRange.Font.Size--;
                    bh = aOpt.TextFrame.TextRange.BoundHeight;
                }
                aOpt.Height = height;
                startAnsPosTop = aOpt.Top;
                // anLBoundHeight is the average of the box height and the text bound height: with
                // a 200-high box and 120-high text it is 160, measured from the box top.
                anLBoundHeight = (aOpt.TextFrame.TextRange.BoundHeight) + ((aOpt.Height - aOpt.TextFrame.TextRange.BoundHeight) / 2);


            }




            float offset = 0.0213f * currentPageHeight;

            string hideShowImg = ResourceHelper.GetImagePath("hide_answer.svg");
            string revealImg = ResourceHelper.GetImagePath("reveal_answer.svg");
            // The reveal image is inset 0.75% of slide width past the margin and sits offset
            // (2.13% of slide height) below the options, or below startAnsPosTop when there are no
            // options.
            float xpos = leftMargin + ((0.75f / 100) * currentPageWidth);
            var qTypeOverlayShape = ConvertImageToShape(slideRef, revealImg, xpos, startAnsPosTop + anLBoundHeight + offset, qtvImgWidth, qtvImgHeight);
            float attextHeight = 0.068f * currentPageHeight;
            var txt = slideRef.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, leftMargin, qTypeOverlayShape.Top + qTypeOverlayShape.Height + offset, currentPageWidth - (leftMargin * 2), attextHeight);

            if (qa.QuestionType == QuestionType.MultipleChoice)
            {
                // The stored answer is a numeric position, shown as its option letter.
                txt.TextFrame.TextRange.Text = TranslationHelper.Translate("lang_new.lbl_mc_answer") + ": " + ConvertNumberToChar(qa.Answer, qa.Options.Count);
            }
            else
            {
                txt.TextFrame.WordWrap = MsoTriState.msoTrue;
                
                // Short answers put the answer on a new line under the label; the remaining type
                // keeps it on the same line.
                if (qa.QuestionType == QuestionType.ShortAnswer)
                    txt.TextFrame.TextRange.Text = TranslationHelper.Translate("lang_new.lbl_sa_answer") + ":\n" + qa.Answer;
                else
                    txt.TextFrame.TextRange.Text = TranslationHelper.Translate("lang_new.lbl_fb_answer") + ": " + qa.Answer;            
            }


            // The alpha of 0 has no effect here, because ToOle keeps only the red, green and blue
            // parts.
            txt.TextFrame.TextRange.Font.Color.RGB = ColorTranslator.ToOle(Color.FromArgb(0, 21, 155, 72));

            txt.TextFrame.TextRange.Font.Size = (float)Math.Ceiling(24 * currentPageWidth / DEFAULTSLIDEWIDTH);
            txt.TextFrame.TextRange.Font.Name = "Calibri (Body)";
            if (qa.QuestionType == QuestionType.MultipleChoice)
            {
                txt.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeTextToFitShape;
            }
            else { txt.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeNone; }


            // An Appear effect triggered on page click keeps the answer hidden in the slide show
            // until the presenter clicks.
            slideRef.TimeLine.MainSequence.AddEffect(txt, MsoAnimEffect.msoAnimEffectAppear, MsoAnimateByLevel.msoAnimateLevelNone, MsoAnimTriggerType.msoAnimTriggerOnPageClick);

        }

        /// <summary>
        /// Adds a picture at its native size with the aspect ratio locked, then resizes it to the
        /// requested box.
        /// </summary>
        private Shape ConvertImageToShape(Slide slide, string path, float leftMargin, float topMargin, float width, float height)
        {
            var qTypeOverlayShape = slide.Shapes.AddPicture(path, MsoTriState.msoFalse, MsoTriState.msoTrue, leftMargin, topMargin, width, height);
            qTypeOverlayShape.LockAspectRatio = MsoTriState.msoCTrue;
            qTypeOverlayShape.ScaleHeight(1, MsoTriState.msoTrue,
                                       MsoScaleFrom.msoScaleFromTopLeft);
            qTypeOverlayShape.ScaleWidth(1, MsoTriState.msoTrue,
                                       MsoScaleFrom.msoScaleFromTopLeft);

            // With the aspect ratio locked, each assignment also rescales the other side, so the
            // final Height wins and the width follows the image's proportions.
            qTypeOverlayShape.Width = width;
            qTypeOverlayShape.Height = height;
            return qTypeOverlayShape;
        }

        public override void InsertResponseSlide(Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, PowerPoint.Models.PptViews views, string imgPath)
        {
        }

        /// <summary>
        /// Builds the letters A, B, C… (one per option, from code 65) and indexes them by the
        /// parsed answer, so the answer is a zero-based position: "2" with four options gives "C".
        /// An answer of "0" fails the index &gt; 0 check and falls through to "A", which is the
        /// same letter. A non-numeric or null answer, or an index past the option count, throws
        /// inside the try; the exception is logged and "A" is returned.
        /// </summary>
        private string ConvertNumberToChar(string answer, int count)
        {
            try
            {
                var list = new List<string>();
                var c = 65;
                for (int i = 0; i < count; i++)
                {
                    list.Add(char.ConvertFromUtf32(c));
                    c += 1;
                }
                var index = int.Parse(answer);
                if (list.Count > 0 && index > 0)
                {
                    return list[index];
                }
            }
            catch(Exception ex)
            {
                LogService.LogDebug(ex.ToString());
            }

            return "A";
        }
    }
}
