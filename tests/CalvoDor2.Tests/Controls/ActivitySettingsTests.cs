/*
 * Checks that each activity settings view model writes what the user picks straight into the
 * activity behind it (Activity.ActivityBase), as the asserts read that object and not the view
 * model. Refresh loads stored settings into the view model without raising ActivityUpdated, while
 * a later change by the user raises it once. Countdowns are shown as a number plus a unit index
 * and stored in seconds. The constructor registers the config service that the view models use to
 * read the user's plan.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalvoDor2.Controls.ViewModel.Activities;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using CalvoDor2.Core.Services;
using CalvoDor2.Core.Services.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Xunit;

namespace CalvoDor2.Tests.Controls
{
    public class ActivitySettingsTests
    {
        public ActivitySettingsTests()
        {
            // The view models read the signed-in user's plan from the configured service.
            if (!SimpleIoc.Default.IsRegistered<IConfigService>())
            {
                // xUnit makes a new instance of this class for each test, while SimpleIoc.Default
                // is shared by the whole process, so only the first instance registers the
                // service. Its config file lies in a new, random temp folder.
                var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "config.json");
                SimpleIoc.Default.Register<IConfigService>(() => new ConfigService(path));
            }
        }

        [Fact]
        public void MultipleChoiceWritesChoicesCorrectAnswersAndQuizPoints()
        {
            var activity = Activity.GetActivity(ActivityType.MultipleChoice);
            var mc = (MultipleChoiceActivity)activity.ActivityBase;
            var vm = new MultipleChoiceUserControlViewModel(activity, true, null, IntPtr.Zero);

            // For multiple choice, Choice is the number of choices: 3 gives McChoices A, B and C.
            vm.Choice = 3;
            vm.IsQuizMode = true;

            Assert.Equal(new List<string> { "A", "B", "C" }, mc.McChoices);
            Assert.True(mc.IsQuizMode);
            Assert.True(mc.HasCorrectAnswers);
            // Turning quiz mode on is expected to make the first choice correct, worth 1 point.
            Assert.Equal(new List<string> { "A" }, mc.McCorrectAnswers);
            Assert.Equal(1, mc.CorrectPoints);

            // SelectedPoint sets the points for a correct answer directly.
            vm.SelectedPoint = 3;
            Assert.Equal(3, mc.CorrectPoints);

            // Turning correct answers off ends the quiz and clears its answers and points.
            vm.HasCorrectAnswers = false;
            Assert.False(mc.IsQuizMode);
            Assert.Empty(mc.McCorrectAnswers);
            Assert.Equal(0, mc.CorrectPoints);
        }

        [Fact]
        public void MultipleChoiceWithSeveralCorrectAnswersStoresEverySelectedChoice()
        {
            var activity = Activity.GetActivity(ActivityType.MultipleChoice);
            var mc = (MultipleChoiceActivity)activity.ActivityBase;
            var vm = new MultipleChoiceUserControlViewModel(activity, true, null, IntPtr.Zero);
            // Four choices, A to D, so Choices[2] is C.
            vm.Choice = 4;
            vm.AllowSelectingMultiple = true;
            vm.HasCorrectAnswers = true;

            vm.Choices[2].IsSelected = true;
            // With several answers allowed, marking C as correct adds it to A, which became
            // correct when HasCorrectAnswers was turned on, instead of replacing A.
            vm.CorrectChoice = vm.Choices[2];

            Assert.True(mc.McAllowSelectingMultiple);
            Assert.Equal(new List<string> { "A", "C" }, mc.McCorrectAnswers);
        }

        [Fact]
        public void FillInTheBlanksWritesBlanksAndTheirAnswers()
        {
            var activity = Activity.GetActivity(ActivityType.FillinBlanks);
            var fib = (FillinBlanksActivity)activity.ActivityBase;
            var vm = new FillinBlanksUserControlViewModel(activity, IntPtr.Zero);

            // For fill in the blanks, Choice is the number of blanks, and each blank gets one row
            // in CorrectAnswers.
            vm.Choice = 2;
            vm.HasCorrectAnswers = true;
            vm.CorrectAnswers[0].Text = "Paris";
            // Each row's text is split at ';' and stored as a JSON array string, so "cat;kitten"
            // is stored as ["cat","kitten"].
            vm.CorrectAnswers[1].Text = "cat;kitten";

            Assert.Equal(2, fib.NumberOfBlanks);
            Assert.Equal(new List<string> { "[\"Paris\"]", "[\"cat\",\"kitten\"]" }, fib.CorrectAnswers);

            // Fewer blanks drop the answers of the blanks removed.
            vm.Choice = 1;
            Assert.Single(vm.CorrectAnswers);
            Assert.Equal(new List<string> { "[\"Paris\"]" }, fib.CorrectAnswers);
        }

        [Fact]
        public void RefreshShowsStoredSettingsWithoutReportingAnEdit()
        {
            var activity = Activity.GetActivity(ActivityType.FillinBlanks);
            var fib = (FillinBlanksActivity)activity.ActivityBase;
            // Settings as a saved activity would hold them: one blank whose answers are cat and
            // kitten, and a 180-second countdown.
            fib.NumberOfBlanks = 1;
            fib.CorrectAnswers.Add("[\"cat\",\"kitten\"]");
            fib.CanCountDown = true;
            fib.CountDown = 180;
            var edits = 0;
            // Counts ActivityUpdated: Refresh must raise it zero times, and the user's change
            // below must raise it once.
            activity.ActivityUpdated += (s, e) => edits++;
            var vm = new FillinBlanksUserControlViewModel(activity, IntPtr.Zero);

            vm.Refresh();

            Assert.Equal(0, edits);
            Assert.True(vm.HasCorrectAnswers);
            // Stored answers are shown joined by "; ", with a space after the semicolon.
            Assert.Equal("cat; kitten", vm.CorrectAnswers[0].Text);
            // 180 seconds is a whole number of minutes, so it shows as 3 minutes.
            Assert.Equal(1, vm.TimeSelectedIndex);
            Assert.Equal(3, vm.CountDownTime);

            // A setting changed after Refresh counts as an edit.
            vm.HideParticipantNames = true;
            Assert.Equal(1, edits);

            // The answers as shown are stored as they were, spaces around ";" not included.
            vm.CorrectAnswers[0].Text = vm.CorrectAnswers[0].Text;
            Assert.Equal(new List<string> { "[\"cat\",\"kitten\"]" }, fib.CorrectAnswers);
        }

        [Fact]
        public void RefreshShowsAStoredBlankWithoutAnswersAsAnEmptyRow()
        {
            var activity = Activity.GetActivity(ActivityType.FillinBlanks);
            var fib = (FillinBlanksActivity)activity.ActivityBase;
            fib.NumberOfBlanks = 2;
            fib.CorrectAnswers.Add("[\"Paris\"]");
            // The second blank's entry is the JSON text null, meaning no answers; Refresh must
            // still give it a row, with empty text.
            fib.CorrectAnswers.Add("null");
            var vm = new FillinBlanksUserControlViewModel(activity, IntPtr.Zero);

            vm.Refresh();

            Assert.Equal(2, vm.CorrectAnswers.Count);
            Assert.Equal("Paris", vm.CorrectAnswers[0].Text);
            Assert.Equal("", vm.CorrectAnswers[1].Text);
        }

        [Fact]
        public void CountdownIsStoredInSeconds()
        {
            var activity = Activity.GetActivity(ActivityType.ImageUpload);
            var vm = new ImageUploadUserControlViewModel(activity);

            // Turning the countdown on with no time picks 15 seconds.
            vm.CanCountDown = true;
            Assert.Equal(15, activity.ActivityBase.CountDown);

            // Index 1 reads the same number as minutes, so the 15 becomes 15 × 60 = 900 seconds.
            vm.TimeSelectedIndex = 1;
            Assert.Equal(900, activity.ActivityBase.CountDown);

            // Turning the countdown off clears both the flag and the stored time.
            vm.CanCountDown = false;
            Assert.False(activity.ActivityBase.CanCountDown);
            Assert.Equal(0, activity.ActivityBase.CountDown);
        }

        [Fact]
        public void TurningTheCountdownOnKeepsATimeAlreadySet()
        {
            var activity = Activity.GetActivity(ActivityType.ImageUpload);
            var vm = new ImageUploadUserControlViewModel(activity);
            vm.TimeSelectedIndex = 1;
            // Two minutes are set while the countdown is off; turning it on keeps them as 2 × 60 =
            // 120 seconds instead of picking 15.
            vm.CountDownTime = 2;

            vm.CanCountDown = true;

            Assert.True(activity.ActivityBase.CanCountDown);
            Assert.Equal(120, activity.ActivityBase.CountDown);
            Assert.Equal(2, vm.CountDownTime);
            Assert.Equal(1, vm.TimeSelectedIndex);
        }

        [Fact]
        public void SubmissionSettingsAreWrittenToTheirActivities()
        {
            var imageUpload = Activity.GetActivity(ActivityType.ImageUpload);
            // The view models are not kept, because their setters write to the activity at once,
            // which is what the asserts below read.
            new ImageUploadUserControlViewModel(imageUpload) { AllowMultipleSubmissions = true, HasCaption = true };
            var wordCloud = Activity.GetActivity(ActivityType.WordCloud);
            new WordCloudUserControlViewModel(wordCloud) { NumOfSubmissionsAllowed = 3 };
            var shortAnswer = Activity.GetActivity(ActivityType.ShortAnswer);
            var sa = new ShortAnswerUserControlViewModel(shortAnswer) { AllowMultipleSubmissions = true, HasCorrectAnswer = true };

            // With a correct answer required, saving is refused until grading instructions are
            // given.
            Assert.False(sa.SaveCommand.CanExecute(null));
            sa.GradingInstructions = "Any answer naming a mammal";
            // The asserts below expect the instructions to be stored on the activity once Save
            // runs.
            sa.SaveCommand.Execute(null);

            Assert.True(((ImageUploadActivity)imageUpload.ActivityBase).IsMultipleSubmissionsAllowed);
            Assert.True(((ImageUploadActivity)imageUpload.ActivityBase).IsCaptionRequired);
            Assert.Equal(3, ((WordCloudActivity)wordCloud.ActivityBase).NumOfSubmissionsAllowed);
            Assert.True(((ShortAnswerActivity)shortAnswer.ActivityBase).IsMultipleSubmissionsAllowed);
            Assert.Equal("Any answer naming a mammal", ((ShortAnswerActivity)shortAnswer.ActivityBase).GradingInstructions);
        }
    }
}
