/*
 * Each test inserts a response slide at index 2 of a new two-slide presentation through
 * InsertSlideService.InsertSlide. It then inspects what the builder left: the title in the Header
 * top shape, pictures, tables and their cells. The Insert helper also checks that the window's
 * view ended on the new slide. The AI quiz test passes a running show's view instead.
 */
using System.Collections.Generic;
using System.Linq;
using Calvodor2.PowerPoint.Extensions;
using Calvodor2.PowerPoint.Services;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.Model;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// Response slides as the web view asks for them (InsertAsSlide): InsertSlideService picks the
    /// builder for the result type, the builder lays out the slide, and the view moves to it.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class InsertSlideTests
    {
        /// <summary>
        /// First throws when no shape has this name, so a slide without the header fails right
        /// there.
        /// </summary>
        private static string Title(Slide slide) => slide.Shapes.First(s => s.Name == "Header top shape").TextFrame.TextRange.Text;

        private static Slide Insert(InsertActivityAsSlideInfo info, string imgPath = "")
        {
            var presentation = PptFixture.NewPresentation(2);
            var view = presentation.Application.ActiveWindow.View;
            // The new slide goes in at index 2, pushing the old slide 2 to index 3, and the view
            // is expected to move onto it.
            new InsertSlideService().InsertSlide(info, presentation, 2, view, imgPath);
            Assert.Equal(2, view.Slide.SlideIndex);
            return presentation.Slides[2];
        }

        [Fact]
        public void MultipleChoiceResultsGoInAsTheirChartPictureUnderTheTitle()
        {
            // PngFile writes a fresh temporary PNG that serves as the chart picture.
            var slide = Insert(new InsertActivityAsSlideInfo { ActivityType = ActivityType.MULTIPLECHOICE, Title = "Favourite colour" }, PptFixture.PngFile());

            Assert.Equal(3, slide.Application.ActivePresentation.Slides.Count);
            Assert.Equal("Favourite colour", Title(slide));
            // The small, wide chart is enlarged to the main section's width (90% of the slide), centred.
            var chart = slide.Shapes.Where(s => s.Type == MsoShapeType.msoPicture).Last();
            // 864 is 90% of the 960-point slide width, and 48 is (960 − 864) / 2, the margin that
            // centres it.
            Assert.Equal(864, chart.Width, 0);
            Assert.Equal(48, chart.Left, 0);
        }

        [Fact]
        public void ShortAnswersAsATableListEveryParticipant()
        {
            // With IsInsertAsTable, short answers become a table: a header row from HeaderColumns,
            // then one row per response with name and answer.
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.WRITTENSHORTANSWER,
                Title = "Why?",
                IsInsertAsTable = true,
                HeaderColumns = new List<string> { "Name", "Answer" },
                Responses = new List<Response>
                {
                    new Response { ParticipantName = "Ann", ResponseData = "Because" },
                    new Response { ParticipantName = "Bob", ResponseData = "Why not" },
                },
            });

            var table = slide.Shapes.First(s => s.HasTable == MsoTriState.msoTrue).Table;
            // Rows 1 to 3 are read two cells at a time, in row order, header first.
            Assert.Equal(new[] { "Name", "Answer", "Ann", "Because", "Bob", "Why not" },
                Enumerable.Range(1, 3).SelectMany(r => new[] { table.Cell(r, 1), table.Cell(r, 2) }).Select(c => c.Shape.TextFrame.TextRange.Text));
        }

        [Fact]
        public void AShortAnswerAsACardShowsTheAnswer()
        {
            // Without IsInsertAsTable, a single response becomes a card whose answer sits in the
            // shape named text2.
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.WRITTENSHORTANSWER,
                Title = "Why?",
                Responses = new List<Response> { new Response { ParticipantName = "Ann", ResponseData = "Because", CardBackground = "#FFE082" } },
            });

            Assert.Equal("Because", slide.Shapes.First(s => s.Name == "text2").TextFrame.TextRange.Text);
            // Shapes lists shapes in z-order, so the rect shapes are expected stacked as rect2,
            // rect3, rect1.
            Assert.Equal(new[] { "rect2", "rect3", "rect1" }, slide.Shapes.Where(s => s.Name.StartsWith("rect")).Select(s => s.Name));
        }

        [Fact]
        public void FillInTheBlanksStatsGetOneRowPerBlank()
        {
            // Statistics become a table with a header row and one row per FibCorrectAnswerStat, so
            // two stats give three rows.
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.FILLINBLANKS,
                Title = "Capitals",
                HeaderColumns = new List<string> { "#", "Blank", "Correct", "Answers" },
                FibCorrectAnswerStats = new List<FibCorrectAnswerStat>
                {
                    new FibCorrectAnswerStat { CorrectAnswers = "Paris" },
                    new FibCorrectAnswerStat { CorrectAnswers = "Rome" },
                },
            });

            var table = slide.Shapes.First(s => s.HasTable == MsoTriState.msoTrue).Table;
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("Capitals", Title(slide));
        }

        [Fact]
        public void FillInTheBlanksAnswersGetAColumnPerBlank()
        {
            // The {{blankNumber}} header is repeated once per blank with its number filled in,
            // giving Blank 1 and Blank 2. Each ResponseData is a JSON array with one answer per
            // blank.
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.FILLINBLANKS,
                Title = "Capitals",
                HeaderColumns = new List<string> { "Name", "Blank {{blankNumber}}" },
                Responses = new List<Response>
                {
                    new Response { ParticipantName = "Ann", ResponseData = "[\"Paris\",\"Rome\"]" },
                    new Response { ParticipantName = "", ResponseData = "[\"Lyon\",\"Milan\"]" },
                },
            });

            var table = slide.Shapes.First(s => s.HasTable == MsoTriState.msoTrue).Table;
            // A participant with an empty name is shown as seven asterisks.
            Assert.Equal(new[] { "Name", "Blank 1", "Blank 2", "Ann", "Paris", "Rome", "*******", "Lyon", "Milan" },
                Enumerable.Range(1, 3).SelectMany(r => Enumerable.Range(1, 3).Select(c => table.Cell(r, c).Shape.TextFrame.TextRange.Text)));
        }

        [Fact]
        public void AnImageUploadGoesInWithItsCaption()
        {
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.IMAGEUPLOADANSWER,
                Title = "My pet",
                Responses = new List<Response> { new Response { ParticipantName = "Ann", ResponseData = PptFixture.Png4x2, Caption = "Rex" } },
            });

            // Two pictures: the uploaded image and one more the builder adds. The caption is
            // expected in some shape's text.
            Assert.Equal(2, slide.Shapes.Count(s => s.Type == MsoShapeType.msoPicture));
            Assert.Contains(slide.Shapes, s => s.TextFrame.TextRange.Text.Contains("Rex"));
        }

        [Fact]
        public void ADrawingGoesInAsItsPicture()
        {
            var slide = Insert(new InsertActivityAsSlideInfo
            {
                ActivityType = ActivityType.DRAWING,
                Title = "Draw a cat",
                Responses = new List<Response> { new Response { ParticipantName = "Ann", ResponseData = PptFixture.Png4x2 } },
            });

            // As with an image upload, there are two pictures: the drawing and one more.
            Assert.Equal(2, slide.Shapes.Count(s => s.Type == MsoShapeType.msoPicture));
            // The drawing is embedded: the temporary file it came from is gone.
            Assert.All(slide.Shapes.Where(s => s.Type == MsoShapeType.msoPicture), s => Assert.Null(s.LinkFormat));
            Assert.Equal("Draw a cat", Title(slide));
        }
    
        [Fact]
        public void ASnapshotOfNoKnownTypeGoesInAsAPictureUnderTheBrowserIcon()
        {
            // An Unknown type keeps the title as given and places the picture from imgPath beside
            // one other picture.
            var slide = Insert(new InsertActivityAsSlideInfo { ActivityType = ActivityType.Unknown, Title = "example.com" }, PptFixture.PngFile());

            Assert.Equal("example.com", Title(slide));
            Assert.Equal(2, slide.Shapes.Count(s => s.Type == MsoShapeType.msoPicture));
        }

        [Fact]
        public void AnAiQuizQuestionGoesInDuringTheShowWithItsAnswerShownOnClick()
        {
            // A running show's view is passed in, so the insert happens during the show and the
            // show is expected to move to the new slide.
            var presentation = PptFixture.NewPresentation(2);
            var show = presentation.SlideShowSettings.Run();
            // Answer is a zero-based index into Options: 1 is Jupiter, the second option, shown as
            // letter B.
            var info = new InsertAiQuizSlideInfo { Question = "Largest planet?", QuestionType = QuestionType.MultipleChoice, Options = new List<string> { "Mars", "Jupiter" }, Answer = "1" };

            new InsertSlideService().InsertSlide(info, presentation, 2, show.View);

            var slide = presentation.Slides[2];
            Assert.Equal(2, show.View.Slide.SlideIndex);
            Assert.Equal("Largest planet?", slide.GetAiQuizSlideMetadata().Question);
            Assert.Contains(slide.Shapes, s => s.TextFrame.TextRange.Text == "Largest planet?");
            // The options share one text shape, joined by \n in the order given.
            Assert.Contains(slide.Shapes, s => s.TextFrame.TextRange.Text == "Mars\nJupiter");
            // The first effect of the slide's main sequence animates the answer shape, whose text
            // ends in the answer's letter.
            var answer = slide.TimeLine.MainSequence[1].Shape;
            Assert.EndsWith(": B", answer.TextFrame.TextRange.Text);
            // The quiz icon keeps its own size above the question.
            var icon = slide.Shapes.First(s => s.Type == MsoShapeType.msoPicture);
            Assert.True(icon.Width > 0 && icon.Height > 0);
        }
    }
}
