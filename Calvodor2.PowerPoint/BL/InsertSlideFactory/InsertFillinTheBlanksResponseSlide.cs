/*
 * Turns fill-in-the-blanks results into one or more table slides. The entry method adds the first
 * slide and picks one of two paths: per-answer statistics when present, otherwise one row per
 * participant. Each path first splits its rows into page-sized chunks, using a row limit from the
 * slide size and an estimate of wrapped text lines from GetLines. It then calls the matching table
 * builder once per chunk, adding a new slide after the previous one for every chunk past the
 * first. The title gets an "(n/total)" suffix when more than one slide results.
 */
using Calvodor2.PowerPoint.Extensions;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Helpers;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Task = System.Threading.Tasks.Task;

namespace Calvodor2.PowerPoint.BL.InsertSlideFactory
{
    public class InsertFillinTheBlanksResponseSlide : InsertResponseSlideBase
    {
        /// <summary>
        /// Adds the first slide at slideIndex with the white-background layout. When
        /// FibCorrectAnswerStats is non-null, the statistics table is used and Responses is
        /// ignored; any extra slides are inserted after this one.
        /// </summary>
        public override void InsertResponseSlide(Presentation presentation, int slideIndex, InsertActivityAsSlideInfo slideInfo, Models.PptViews views, string imgPath)
        {
            Views = views;
            var customLayout = GetCustomLayout(presentation, FendelixCustomLayouts.FullWhiteBackground);
            var slide = presentation.Slides.AddSlide(slideIndex, customLayout);
            if (slideInfo.FibCorrectAnswerStats != null)
            {
                InsertTable(presentation, customLayout, slide, slideInfo.FibCorrectAnswerStats, slideInfo.Title, slideInfo.HeaderColumns);
            }
            else
            {
                InsertTable(presentation, customLayout, slide, slideInfo.Responses, slideInfo.Title, slideInfo.HeaderColumns);
            }
        }

        /// <summary>
        /// Groups the statistics into chunks that fit one slide, then renders one table per chunk.
        /// An empty list yields no chunks, so the slide already added gets no title or table.
        /// </summary>
        private void InsertTable(Presentation presentation, CustomLayout customLayout, Slide slide, List<FibCorrectAnswerStat> responses, string title, List<string> headerColumns)
        {
            var splitResponses = new List<List<FibCorrectAnswerStat>>();
            var tmp = new List<FibCorrectAnswerStat>();

            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;
            var headerHeight = GetHeaderHeight(presentation);

            var tableHeight = slideHeight - headerHeight;
            // Row height scales with slide width; on a 960-wide slide it is 51.12 * 960 / 720 =
            // 68.16.
            var cellHeight = 51.12 * slideWidth / 720d;
            int headerHeightCount = 10;
            // On a 960x540 slide the table area is 540 - 81 = 459, and 459 / 68.16 = 6.73, which
            // floors to 6 rows.
            var rowPerPage = (int)Math.Floor(tableHeight / cellHeight);
            var lineCount = 0;
            foreach (var item in responses)
            {
                tmp.Add(item);
                lineCount += GetLines(item.CorrectAnswers, slide);
                // A chunk closes at rowPerPage - 1 items, which leaves one row for the header, or
                // when its estimated wrapped lines reach 10. With 6 rows per page a chunk holds at
                // most 5 items.
                if ((lineCount >= headerHeightCount) || (tmp.Count == rowPerPage - 1))
                {
                    splitResponses.Add(tmp);
                    tmp = new List<FibCorrectAnswerStat>();
                    lineCount = 0;
                }
            }
            // Keeps the final partial chunk, which would otherwise be dropped.
            if (tmp.Count > 0)
            {
                splitResponses.Add(tmp);
            }
            // From here lineCount counts chunks; it is no longer a line total.
            lineCount = 0;
            int currentCount = 1;
            foreach (var resp in splitResponses)
            {
                // The first chunk reuses the slide passed in. Each later chunk gets a new slide
                // right after the current one, and slide is reassigned so the pages stay in order.
                if (lineCount > 0)
                {
                    slide = presentation.Slides.AddSlide(slide.SlideIndex + 1, customLayout);
                }

                var captionn = title;
                if (splitResponses.Count > 1)
                {
                    // For example, the second of three chunks is titled "Title (2/3)".
                    captionn = $"{title} ({(lineCount + 1)}/{splitResponses.Count})";
                }
                InsertTable(presentation, slide, customLayout, resp, captionn, headerColumns, currentCount);
                // Row numbers carry on across slides: a first chunk of 5 is numbered 1 to 5, and
                // the next starts at 6.
                currentCount = resp.Count + currentCount;
                lineCount++;
            }
        }

        /// <summary>
        /// Builds one four-column table for a chunk: a header row and then one row per statistic,
        /// each numbered from index upward. It places the table under the title at 90% of the slide
        /// width, centred.
        /// </summary>
        private Slide InsertTable(Presentation presentation, Slide slide, CustomLayout customLayout, List<FibCorrectAnswerStat> responses, string title, List<string> headerColumns, int index = 1)
        {
            var currentSlide = slide;
            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;

            var slideRatio = slide.Master.Width / slide.Master.Height;
            var headerHeight = GetHeaderHeight(presentation);

            float LR = 0.1f * slideWidth;

            var tableBodyFont = (float)Math.Ceiling((14f * slideWidth / 720f));

            var cellHeight = 51.12f * slideWidth / 720f;

            AddTitle(presentation, slide, slideRatio, title, "fill_in_the_blanks.png");

            var tableWidth = slideWidth - LR;
            // The -1 position and size values are replaced right after, when the column widths,
            // Left and Top are set.
            var table = slide.Shapes.AddTable(responses.Count + 1, 4, -1, -1, -1, -1);
            var tableTable = table.Table;
            tableTable.ApplyStyle("{2D5ABB26-0587-4C30-8999-92F81FD0307C}", false);

            for (int i = 1; i <= tableTable.Columns.Count; i++)
            {
                // Splits the width evenly; on a 960-wide slide each of the 4 columns is 864 / 4 =
                // 216.
                tableTable.Columns[i].Width = tableWidth / tableTable.Columns.Count;
            }

            table.Left = (slideWidth - table.Width) / 2;
            table.Top = headerHeight;
            int pageIndex = 0;
            for (int i = 1; i <= responses.Count + 1; i++)
            {
                tableTable.Rows[i].Height = cellHeight;

                // Because pageIndex is 0, pointer is i - 2: row 2 maps to item 0, and the header
                // row's pointer of -1 is never read.
                int pointer = pageIndex + i - 2;
                if (pointer > responses.Count - 1)
                {
                    break;
                }
                if (i == 1)
                {
                    // headerColumns must contain at least four entries.
                    tableTable.Cell(i, 1).Shape.TextFrame.TextRange.Text = headerColumns[0];
                    tableTable.Cell(i, 2).Shape.TextFrame.TextRange.Text = headerColumns[1];
                    tableTable.Cell(i, 3).Shape.TextFrame.TextRange.Text = headerColumns[2];
                    tableTable.Cell(i, 4).Shape.TextFrame.TextRange.Text = headerColumns[3];
                }
                else
                {
                    tableTable.Cell(i, 1).Shape.TextFrame.TextRange.Text = index.ToString();
                    tableTable.Cell(i, 2).Shape.TextFrame.TextRange.Text = responses[pointer].CorrectAnswers;
                    tableTable.Cell(i, 3).Shape.TextFrame.TextRange.Text = responses[pointer].CorrectCount;
                    tableTable.Cell(i, 4).Shape.TextFrame.TextRange.Text = responses[pointer].CorrectRate;
                    index++;
                }
                // Runs for each row after its text is set, using the master aspect ratio and the
                // scaled body font (19 on a 960-wide slide, from ceil(18.67)).
                tableTable.Format(i, slideRatio, tableBodyFont);
            }
            return currentSlide;
        }

        /// <summary>
        /// Chunks participant responses in the same way as the statistics overload, but estimates
        /// lines from each ResponseData string.
        /// </summary>
        private void InsertTable(Presentation presentation, CustomLayout customLayout, Slide slide, List<Response> responses, string title, List<string> headerColumns)
        {
            var splitResponses = new List<List<Response>>();
            var tmp = new List<Response>();

            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;
            var headerHeight = GetHeaderHeight(presentation);

            var tableHeight = slideHeight - headerHeight;
            var cellHeight = 51.12 * slideWidth / 720d;
            int headerHeightCount = 10;
            var rowPerPage = (int)Math.Floor(tableHeight / cellHeight);
            var lineCount = 0;
            foreach (var item in responses)
            {
                tmp.Add(item);
                lineCount += GetLines(item.ResponseData, slide);
                if ((lineCount >= headerHeightCount) || (tmp.Count == rowPerPage - 1))
                {
                    splitResponses.Add(tmp);
                    tmp = new List<Response>();
                    lineCount = 0;
                }
            }
            if (tmp.Count > 0)
            {
                splitResponses.Add(tmp);
            }
            lineCount = 0;
            // No running offset is passed here, so each chunk's table starts at counter 0.
            foreach (var resp in splitResponses)
            {
                if (lineCount > 0)
                {
                    slide = presentation.Slides.AddSlide(slide.SlideIndex + 1, customLayout);
                }

                var captionn = title;
                if (splitResponses.Count > 1)
                {
                    captionn = $"{title} ({(lineCount + 1)}/{splitResponses.Count})";
                }
                InsertTable(presentation, slide, customLayout, resp, captionn, headerColumns);
                lineCount++;
            }
        }

        /// <summary>
        /// Builds one table for a chunk of participants. Column 1 holds the name, and each later
        /// column holds one blank's answer, taken from the JSON string array in ResponseData.
        /// </summary>
        private Slide InsertTable(Presentation presentation, Slide slide, CustomLayout customLayout, List<Response> responses, string title, List<string> headerColumns, int counter = 0)
        {
            var currentSlide = slide;
            var slideWidth = presentation.PageSetup.SlideWidth;
            var slideHeight = presentation.PageSetup.SlideHeight;

            var slideRatio = slide.Master.Width / slide.Master.Height;
            var headerHeight = GetHeaderHeight(presentation);

            float LR = 0.1f * slideWidth;

            var tableBodyFont = (float)Math.Ceiling((14f * slideWidth / 720f));

            var cellHeight = 51.12f * slideWidth / 720f;

            AddTitle(presentation, slide, slideRatio, title, "fill_in_the_blanks.png");

            var tableWidth = slideWidth - LR;
            // The column count comes from the first response only: three answers give 3 + 1 = 4
            // columns. Every other response in the chunk needs at least that many elements, or
            // words[c - 2] goes out of range.
            int columnCount = JsonConvert.DeserializeObject<string[]>(responses[0].ResponseData).Length;
            columnCount++;
            var table = slide.Shapes.AddTable(responses.Count + 1, columnCount, -1, -1, -1, -1);
            var tableTable = table.Table;
            tableTable.ApplyStyle("{2D5ABB26-0587-4C30-8999-92F81FD0307C}", false);

            for (int i = 1; i <= tableTable.Columns.Count; i++)
            {
                tableTable.Columns[i].Width = tableWidth / tableTable.Columns.Count;
            }

            table.Left = (slideWidth - table.Width) / 2;
            table.Top = headerHeight;

            for (int i = 1; i <= responses.Count + 1; i++)
            {
                tableTable.Rows[i].Height = cellHeight;

                int pointer = counter + i - 2;
                if (pointer > responses.Count - 1)
                {
                    break;
                }
                // The header row has pointer -1, so words stays empty there and is never indexed.
                var words = new string[] { };
                if (pointer >= 0)
                {
                    words = JsonConvert.DeserializeObject<string[]>(responses[pointer].ResponseData);
                }

                for (int c = 1; c <= tableTable.Columns.Count; c++)
                {
                    if (i == 1)
                    {
                        if (c == 1)
                        {
                            tableTable.Cell(i, c).Shape.TextFrame.TextRange.Text = headerColumns[0];
                        }
                        else
                        {
                            // Header columns after the first are numbered by blank, so column 3
                            // gets blankNumber 2.
                            tableTable.Cell(i, c).Shape.TextFrame.TextRange.Text = headerColumns[1].Replace("{{blankNumber}}", $"{c - 1}");
                        }
                    }
                    else
                    {
                        if (c == 1)
                        {
                            var userName = responses[pointer].ParticipantName;
                            // A missing or empty name is shown as a fixed mask.
                            if (string.IsNullOrEmpty(userName))
                            {
                                userName = "*******";
                            }
                            tableTable.Cell(i, c).Shape.TextFrame.TextRange.Text = userName;
                        }
                        else
                        {
                            tableTable.Cell(i, c).Shape.TextFrame.TextRange.Text = words[c - 2];
                        }
                    }
                }

                tableTable.Format(i, slideRatio, tableBodyFont);
            }
            return currentSlide;
        }

        /// <summary>
        /// Estimates how many rendered lines a string takes. It counts its non-blank lines, then
        /// adds length / maxCharInline (integer division) for each one. For example, a 20-character
        /// line plus a 150-character line on a 16:9 master gives 2 + 0 + 1 = 3. An empty string
        /// gives 0.
        /// </summary>
        private int GetLines(string aValue, Slide slide)
        {
            var aArry = aValue.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var total = aArry.Length;
            var slideRatio = slide.Master.Width / slide.Master.Height;
            int maxCharInline = 70;
            // if HD display => 110
            if (slideRatio >= 1.5)
            {
                maxCharInline = 110;
            }
            foreach (var item in aArry)
            {
                total = total + (item.Length / maxCharInline);
            }
            return total;
        }
    }
}
