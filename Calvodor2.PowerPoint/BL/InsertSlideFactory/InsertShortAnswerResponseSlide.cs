/*
 * Builds slides for short-answer or Q&A responses, either as one quote card or as one or more
 * paged two-column tables. InsertResponseSlide adds a slide with the FullWhiteBackground layout
 * and then branches. The table path groups responses into pages using an estimated line count and
 * the number of rows that fit, and adds a further slide for each page after the first. The card
 * path stacks three rounded rectangles and a quote glyph, pastes the first response as HTML
 * through the clipboard, and then adjusts the font size until the text fits. Header height, aspect
 * ratio and main-section sizes come from inherited helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CalvoDor2.Core;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Calvodor2.PowerPoint.Helpers;
using Calvodor2.PowerPoint.Models;
using Microsoft.Office.Interop.PowerPoint;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Microsoft.Office.Core;
using MSPowerPoint = Microsoft.Office.Interop.PowerPoint;
using Calvodor2.PowerPoint.Extensions;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertShortAnswerResponseSlide : InsertResponseSlideBase
    {
        #region Public Methods

        /// <summary>
        /// Adds the new slide at slideIndex and fills it. On the card path slideInfo.Responses must
        /// hold at least one entry, because only Responses[0] is read and an empty list throws.
        /// </summary>
        public override void InsertResponseSlide(MSPowerPoint.Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, PptViews views, string imgPath)
        {
            Views = views;
            var customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);
            var slide = presentation.Slides.AddSlide(slideIndex, customLayout);

            float slideWidth = presentation.PageSetup.SlideWidth;
            float headerSpace = GetHeaderHeight(presentation);
            float ratio = CalculateSlideAspectRatio(presentation);
            var responses = slideInfo.Responses;

            // The header icon defaults to the short-answer image. QNA activities use the Q&A image
            // instead, on both paths.
            string image = $"short_answer.png";
            if (slideInfo.ActivityType == ActivityType.QNA)
            {
                image = $"qna.png";
            }

            // The table path reuses the slide just added as its first page and returns, so none of
            // the card layout below runs.
            if (slideInfo.IsInsertAsTable)
            {
                InsertTable(presentation, customLayout, slide, responses, slideInfo.HeaderColumns, slideInfo.Title, image);

                return;
            }

            var userResponse = slideInfo.Responses[0];

            // title
            AddTitle(presentation, slide, ratio, slideInfo.Title, image);

            float maxWidth = GetMainSectionWidth(presentation);
            float mainHeight = GetMainSectionHeight(presentation);

            // Target width-to-height ratio of the card area.
            const float chatRatio = 1.36f;// larger number = more narrow box
            var box1 = new RectangleF(0, 0, maxWidth, mainHeight);

            // boxHeight is the width the area would have at full main height, and boxWidth is the
            // height it would have at full main width; the branch keeps whichever fits. Example:
            // maxWidth 600 and mainHeight 400 give 544, which is under 600, so the box is 544 by
            // 400. With mainHeight 500 the value is 680, which is over 600, so the box is 600 by
            // about 441.
            var boxHeight = mainHeight * chatRatio;
            var boxWidth = maxWidth / chatRatio;
            if (boxHeight > maxWidth)
            {
                box1.Width = maxWidth;
                box1.Height = boxWidth;
            }
            else
            {
                box1.Width = boxHeight;
                box1.Height = mainHeight;
            }

            // The box sits just below the header and is centred across the slide.
            box1.Y = headerSpace;
            box1.X = (slideWidth - box1.Width) / 2;

            // create three cards
            var card2Pos = new RectangleF();
            var card3Pos = new RectangleF();
            var card1Pos = new RectangleF();

            // The front card fills the box height and 98% of its width, inset 1% on each side.
            card1Pos.Width = (float)(box1.Width * .98);
            card1Pos.Height = box1.Height;
            card1Pos.X = (float)(box1.Left + box1.Width * .01);
            card1Pos.Y = box1.Top;

            // Vertical inset for the two back cards, 4.23% of the box height.
            var card1Offset = .0423f * box1.Height;

            // This back card is anchored at the box's left edge and moved down by the inset. card3
            // mirrors it at the right edge and ends the inset above the bottom, so the two peek
            // out from opposite corners behind the front card.
            card2Pos.Width = 0.8364f * box1.Width;
            card2Pos.Height = 0.8538f * box1.Height;
            card2Pos.X = box1.Left;
            card2Pos.Y = box1.Top + card1Offset;

            card3Pos.Width = 0.8364f * box1.Width;
            card3Pos.Height = 0.8538f * box1.Height;
            card3Pos.X = box1.Right - card3Pos.Width;
            card3Pos.Y = box1.Bottom - card1Offset - card3Pos.Height;

            // CardBackground is parsed as an HTML colour string, and the back cards use a darker
            // shade of it.
            var card1Backcolor = ColorTranslator.FromHtml(userResponse.CardBackground);


            var darkBackcolor = Darken(card1Backcolor, 1.2f);


            // The back cards are added before the front card, so rect1 is created last and sits
            // above them in z-order.
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 0, 0, card2Pos.Width, card2Pos.Height).Init("rect2", card2Pos.Left, card2Pos.Top, 356.16235f, 0.0507f, darkBackcolor);
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 0, 0, card3Pos.Width, card3Pos.Height).Init("rect3", card3Pos.Left, card3Pos.Top, 356.16235f, 0.04501f, darkBackcolor);
            slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRoundedRectangle, 0, 0, card1Pos.Width, card1Pos.Height).Init("rect1", card1Pos.Left, card1Pos.Top, null, 0.0338f, card1Backcolor);

            // Fixed-size box for the opening quote glyph, centred on the front card.
            var text1 = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, 61.6f, 113.9f);
            text1.Name = "text1";
            text1.Left = card1Pos.Left + (card1Pos.Width - text1.Width) / 2;
            // Spacing and font size are given for a 720-point-wide slide and scaled by
            // slideWidth/720. On a 960-point slide the 21.6 gap becomes 28.8 and the 120 font size
            // becomes 160.
            text1.Top = card1Pos.Top + (21.6f * (slideWidth / 720));

            text1.TextFrame.TextRange.Text = "“";
            text1.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            text1.TextFrame.TextRange.Font.Name = "Segoe MDL2 Assets";
            text1.TextFrame.TextRange.Font.Size = (slideWidth / 720) * 120;
            text1.TextFrame.TextRange.Font.Color.RGB = ColorTranslator.ToOle(Color.Black);

            // No fill or outline, so only the glyph shows.
            text1.Fill.Visible = MsoTriState.msoFalse;
            text1.Line.Visible = MsoTriState.msoFalse;

            // The response area is 87% of the card width. Its height is what remains after taking
            // away the glyph box and 13% of the card height: a 400-point card gives 400 - 113.9 -
            // 52 = 234.1.
            var innerCardWidth = card1Pos.Width - (0.13 * card1Pos.Width);
            var innerCardHeight = card1Pos.Height - text1.Height - (0.13 * card1Pos.Height);

            var text2 = slide.Shapes.AddShape(MsoAutoShapeType.msoShapeRectangle, 0, 0, (float)innerCardWidth, (float)innerCardHeight);

            text2.Name = "text2";
            text2.Left = card1Pos.Left + (card1Pos.Width - text2.Width) / 2;
            // Starts 90% of the glyph box height below the card top, so it slightly overlaps the
            // glyph box.
            text2.Top = (card1Pos.Top + (text1.Height - .1f * text1.Height));
            
            // The response is pasted as HTML so that its markup formatting carries over. Font and
            // alignment are set afterwards so they apply over the pasted text.
            ClipboardHelper.CopyToClipboard(userResponse.ResponseData);
            text2.TextFrame.TextRange.PasteSpecial(PpPasteDataType.ppPasteHTML);

            text2.TextFrame.TextRange.Font.Name = "Mali";
            text2.TextFrame.TextRange.ParagraphFormat.Alignment = PpParagraphAlignment.ppAlignCenter;
            text2.TextFrame2.AutoSize = MsoAutoSize.msoAutoSizeTextToFitShape;
            text2.Fill.Visible = MsoTriState.msoFalse;
            text2.Line.Visible = MsoTriState.msoFalse;

            var height1 = (float)innerCardHeight;
            var height2 = text2.TextFrame.TextRange.BoundHeight;
            
            // Grows the font one point at a time until the text is taller than the area, then
            // shrinks it until it is shorter, leaving the largest whole-point size that fits.
            // Example: with a 234-point area, size 41 measures 240, so the first loop stops there
            // and the second drops back to 40, which measures 220.
            while (height2 <= height1)
            {
                text2.TextFrame.TextRange.Font.Size += 1;

                height2 = text2.TextFrame.TextRange.BoundHeight;
            }

            while (height2 >= height1)
            {
                text2.TextFrame.TextRange.Font.Size -= 1;
                height2 = text2.TextFrame.TextRange.BoundHeight;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Splits responses into pages and builds one table slide per page. The slide passed in
        /// becomes page one, and each later page is added right after the previous one. With no
        /// responses no page is built, so the passed slide gets neither a title nor a table.
        /// </summary>
        private void InsertTable(MSPowerPoint.Presentation presentation, MSPowerPoint.CustomLayout customLayout, MSPowerPoint.Slide slide, List<Response> responses, List<string> headerColumns, string title, string image)
        {
            var chunks = new List<List<Response>>();
            var currentResponses = new List<Response>();
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;

            float headerHeight = GetHeaderHeight(presentation);
            var remainingHeight = slideHeight - headerHeight;
            // Row height is 51.12 points on a 720-point-wide slide and scales with slide width.
            // The table overload uses the same value for its rows.
            float rowHeight = 51.12f * slideWidth / 720;
            var maxLinesCount = 10;

            // Number of whole rows that fit below the header. Example: a 720 by 540 slide with a
            // 90-point header leaves 450 points, so 8 rows fit.
            var maxResponsesCountForEachSlide = (int)Math.Floor(remainingHeight / rowHeight);

            var currentCount = 0;
            foreach (var response in responses)
            {
                currentResponses.Add(response);

                currentCount += GetLines(response.ResponseData, slide);

                // A page closes once its estimated lines reach 10, or once it holds one fewer
                // response than the rows that fit, which keeps a row for the table header. In the
                // 8-row example a page closes at 7 responses.
                if (currentCount >= maxLinesCount || currentResponses.Count == maxResponsesCountForEachSlide - 1)
                {
                    chunks.Add(currentResponses);
                    currentResponses = new List<Response>();
                    currentCount = 0;
                }
            }

            // Leftover responses form a final, shorter page.
            if (currentResponses.Count > 0)
            {
                chunks.Add(currentResponses);
            }

            // currentCount is reused as the zero-based page number.
            currentCount = 0;
            foreach (var chunk in chunks)
            {
                if (currentCount > 0)
                {
                    slide = presentation.Slides.AddSlide(slide.SlideIndex + 1, customLayout);
                }

                string txt = title;
                // Page numbers are appended only when there is more than one page, for example
                // Title (2/3).
                if (chunks.Count > 1)
                {
                    txt = $"{title} ({currentCount + 1}/{chunks.Count})";
                }

                InsertTable(presentation, slide, customLayout, chunk, headerColumns, txt, image, 0);


                currentCount++;
            }
        }

        /// <summary>
        /// Draws the title and a two-column name/response table for one page on the given slide,
        /// and returns that same slide. counter offsets which response each row reads.
        /// </summary>
        private Slide InsertTable(MSPowerPoint.Presentation presentation, MSPowerPoint.Slide slide, MSPowerPoint.CustomLayout customLayout, List<Response> responses, List<string> headerColumns, string title, string image, int counter = 0)
        {
            var currentSlide = slide;
            float slideWidth = presentation.PageSetup.SlideWidth;
            float slideHeight = presentation.PageSetup.SlideHeight;
            float ratio = CalculateSlideAspectRatio(presentation);

            float headerHeight = GetHeaderHeight(presentation);

            // The table spans 90% of the slide width.
            var offset = .1f * slideWidth;
            // Cell font is 14 points at 720 wide, scaled with slide width and rounded up. A
            // 960-wide slide gives 18.67, so 19.
            var cellFontSize = (float)Math.Ceiling(14 * slideWidth / 720);
            float rowHeight = 51.12f * slideWidth / 720;


            // title
            AddTitle(presentation, slide, ratio, title, image);

            var width = slideWidth - offset;
            //insert table chart
            var result = slide.Shapes.AddTable(responses.Count + 1, 2);
            var table = result.Table;
            table.ApplyStyle("{2D5ABB26-0587-4C30-8999-92F81FD0307C}", false);
            // Participant names get a quarter of the table width and responses get the other three
            // quarters.
            table.Columns[1].Width = width / 4;
            table.Columns[2].Width = table.Columns[1].Width * 3;

            // Centred horizontally and placed directly below the header.
            result.Left = (slideWidth - result.Width) / 2;
            result.Top = headerHeight;

            // fill columns
            for (var item = 1; item <= responses.Count + 1; item++)
            {
                table.Rows[item].Height = rowHeight;
                // Row 1 is the header, so row n reads response counter + n - 2. With counter 0,
                // row 2 reads response 0 and the last row reads the last response. The loop stops
                // once the index passes the end of the list.
                var responseIndex = counter + item - 2;
                if (responseIndex > responses.Count - 1)
                {
                    break;
                }

                for (var column = 1; column <= table.Columns.Count; column++)
                {
                    if (item == 1)
                    {
                        if (column == 1)
                        {
                            // headerColumns must hold at least two labels: the first for the name
                            // column and the second for the response column.
                            table.Cell(item, column).Shape.TextFrame.TextRange.Text = headerColumns[0];

                        }
                        else
                        {
                            table.Cell(item, column).Shape.TextFrame.TextRange.Text = headerColumns[1];
                        }

                    }
                    else
                    {
                        if (column == 1)
                        {
                            table.Cell(item, column).Shape.TextFrame.TextRange.Text = responses[responseIndex].ParticipantName;
                        }
                        else
                        {
                            // Responses are set as plain text here, unlike the HTML paste on the
                            // card path.
                            table.Cell(item, column).Shape.TextFrame.TextRange.Text = responses[responseIndex].ResponseData;
                        }
                    }
                }

                // format it
                table.Format(item, ratio, cellFontSize);
            }

            return currentSlide;
        }

        /// <summary>
        /// Estimates rendered lines: one per non-empty line of text, plus one for each full run of
        /// charCount characters in that line. charCount is 110 when the master is at least 1.5
        /// times as wide as it is high, else 70. Example: a single 250-character line on a 16:9
        /// master counts 1 + 2 = 3, and blank text counts 0.
        /// </summary>
        private int GetLines(string aValue, MSPowerPoint.Slide slide)
        {
            char[] delimiters = new char[] { '\r', '\n' };
            string[] parts = aValue.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

            int records = parts.Length;
            int charCount = slide.Master.Width / slide.Master.Height >= 1.5 ? 110 : 70;

            foreach (string s in parts)
            {
                records += s.Length / charCount;
            }
            return records;
        }

        /// <summary>
        /// Divides each colour channel by level and keeps alpha, so a level above 1 darkens the
        /// colour; 1.2 turns 240 into 200. Results are truncated to whole values.
        /// </summary>
        private Color Darken(Color c, float level)
        {
            return Color.FromArgb(c.A, (int)(c.R / level), (int)(c.G / level), (int)(c.B / level));
        }
        #endregion
    }
}
