/*
 * Checks the presentation and slide extension methods that find activities and read slide marks,
 * on presentations built by PptFixture. AddActivity puts an Activity on a button from
 * PptFixture.AddButton through InsertActivity. Each test then asks for a slide index, the quiz
 * summary, the visible slide count or the whiteboard and AI-quiz tags. Slides are indexed from 1,
 * as in PowerPoint's Slides collection.
 */
using System.Collections.Generic;
using Calvodor2.PowerPoint.Extensions;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// Finding activity slides and quizzes, and the whiteboard and AI-quiz marks kept in slide tags.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class SlideHelperTests
    {
        /// <summary>
        /// Only the type, the id and the quiz-mode flag are set on the new Activity, so each test
        /// depends on those three values alone.
        /// </summary>
        private static void AddActivity(Microsoft.Office.Interop.PowerPoint.Slide slide, ActivityType type, string id, bool quizMode = false)
        {
            PptFixture.AddButton(slide).InsertActivity(new Activity
            {
                ActivityBase = new ActivityBase { ActivityType = type, ActivityId = id },
                IsQuizMode = quizMode,
            });
        }

        [Fact]
        public void AnActivityIsFoundOnItsSlide()
        {
            var presentation = PptFixture.NewPresentation(3);
            AddActivity(presentation.Slides[1], ActivityType.WordCloud, "a");
            AddActivity(presentation.Slides[3], ActivityType.ShortAnswer, "b");

            // Activity b sits on slide 3, so the result is the 1-based slide position. An id that
            // is on no slide gives -1, not an exception.
            Assert.Equal(3, presentation.GetActivitySlideIndex("b"));
            Assert.Equal(-1, presentation.GetActivitySlideIndex("missing"));
        }

        [Fact]
        public void TheQuizSummaryListsQuizzesInQuizModeInSlideOrder()
        {
            var presentation = PptFixture.NewPresentation(4);
            AddActivity(presentation.Slides[1], ActivityType.Quiz, "q1", quizMode: true);
            AddActivity(presentation.Slides[2], ActivityType.Quiz, "q2", quizMode: false);
            AddActivity(presentation.Slides[3], ActivityType.MultipleChoice, "mc", quizMode: true);
            AddActivity(presentation.Slides[4], ActivityType.Quiz, "q4", quizMode: true);

            // Only q1 and q4 pass. q2 is a quiz that is not in quiz mode, and mc is in quiz mode
            // but is not a quiz, so both conditions are needed. The order follows the slides.
            Assert.Equal(new[] { "q1", "q4" }, presentation.GetQuizSummary());
        }

        [Fact]
        public void AButtonWithoutAnActivityIsLeftOutOfTheQuizSummary()
        {
            var presentation = PptFixture.NewPresentation(2);
            PptFixture.AddButton(presentation.Slides[1]);
            AddActivity(presentation.Slides[2], ActivityType.Quiz, "q2", quizMode: true);

            // The bare button on slide 1 carries no activity, so the summary has to skip it while
            // still finding q2.
            Assert.Equal(new[] { "q2" }, presentation.GetQuizSummary());
        }

        [Fact]
        public void HiddenSlidesAreNotCounted()
        {
            var presentation = PptFixture.NewPresentation(3);
            // Hiding the middle one of three slides should bring the count from 3 down to 2.
            presentation.Slides[2].SlideShowTransition.Hidden = Microsoft.Office.Core.MsoTriState.msoTrue;

            Assert.Equal(2, presentation.GetSlidesCount());
        }

        [Fact]
        public void WhiteboardAndAiQuizMarksAreReadBack()
        {
            var presentation = PptFixture.NewPresentation(2);
            var whiteboard = presentation.Slides[1];
            var quiz = presentation.Slides[2];

            whiteboard.AddWhitebaordTagMetadata();
            // The two marks go on different slides, so the checks below can show that one kind of
            // mark is never read as the other.
            quiz.AddAiQuizSlideMetadata(new InsertAiQuizSlideInfo { Question = "2+2?", QuestionType = QuestionType.MultipleChoice, Options = new List<string> { "3", "4" }, Answer = "1" });

            Assert.True(whiteboard.IsWhiteboardSlide());
            Assert.False(whiteboard.IsAiQuizSlide());
            Assert.False(quiz.IsWhiteboardSlide());
            Assert.True(quiz.IsAiQuizSlide());
            var info = quiz.GetAiQuizSlideMetadata();
            Assert.Equal("2+2?", info.Question);
            Assert.Equal(new[] { "3", "4" }, info.Options);
            // A slide without the AI-quiz mark gives null metadata, not an empty object.
            Assert.Null(whiteboard.GetAiQuizSlideMetadata());
        }
    }
}
