/*
 * Round-trips activities through a button shape's tags. InsertActivity writes an activity and
 * GetActivity reads it back. A record kept under the FendelixButtonModel key is mapped on reading
 * and rewritten under activityModel. JSON naming a type outside the activity model makes
 * GetActivity return null. Each test builds its own one-slide presentation through PptFixture.
 */
using Calvodor2.PowerPoint.Extensions;
using CalvoDor2.Core.DTO;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using Xunit;

namespace CalvoDor2.Tests.PowerPoint
{
    /// <summary>
    /// The activity button keeps its activity as JSON in the shape's tags.
    /// </summary>
    [Collection(PptFixture.Collection)]
    public class ActivityTagTests
    {
        [Fact]
        public void AnActivityWrittenToTheButtonIsReadBack()
        {
            var button = PptFixture.AddButton(PptFixture.NewPresentation(1).Slides[1]);
            // The test never sets McChoices, so the A to D checked at the end are the choices this
            // activity carries by default.
            var activity = Activity.GetActivity(ActivityType.MultipleChoice);
            activity.ActivityBase.ActivityId = "act-1";
            activity.IsQuizMode = true;

            button.InsertActivity(activity);
            var read = button.GetActivity();

            Assert.Equal(ActivityType.MultipleChoice, read.ActivityType);
            Assert.Equal("act-1", read.ActivityBase.ActivityId);
            Assert.True(read.IsQuizMode);
            Assert.Equal(new[] { "A", "B", "C", "D" }, ((MultipleChoiceActivity)read.ActivityBase).McChoices);
        }

        [Fact]
        public void AButtonFromTheOlderVersionIsMappedAndRewrittenUnderTheCurrentTag()
        {
            var button = PptFixture.AddButton(PptFixture.NewPresentation(1).Slides[1]);
            button.Tags.Add("FendelixButtonModel", "{\"activityType\":\"WordCloud\",\"activityId\":\"old-7\"}");

            // The read itself moves the record: after GetActivity, the activityModel tag holds the
            // mapped activity, whose JSON names WordCloudActivity.
            var read = button.GetActivity();

            Assert.Equal(ActivityType.WordCloud, read.ActivityType);
            Assert.Equal("old-7", read.ActivityId);
            Assert.True(read.IsMappedFromCp1);
            Assert.Contains("WordCloudActivity", button.Tags["activityModel"]);
        }

        [Fact]
        public void ATagNamingATypeOutsideTheActivityModelIsRefused()
        {
            var button = PptFixture.AddButton(PptFixture.NewPresentation(1).Slides[1]);
            button.Tags.Add("activityModel", "{\"$type\":\"System.IO.FileInfo, mscorlib\",\"fileName\":\"x\"}");

            // A refused tag gives null rather than an exception.
            Assert.Null(button.GetActivity());
        }
    }
}
