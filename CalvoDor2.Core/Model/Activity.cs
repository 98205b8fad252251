using CalvoDor2.Core.DTO.Activities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// An activity button's model: the activity's own settings (ActivityBase) plus the state the
    /// add-in keeps with the button. It is stored in the shape's tags as JSON.
    /// </summary>
    public class Activity
    {
        public ActivityBase ActivityBase { get; set; }

        /// <summary>
        /// Keeps the server id while ActivityBase.ActivityId is cleared, so it is saved with the
        /// button and restored on return.
        /// </summary>
        public string ActivityId { get; set; }

        public bool IsLocked { get; set; }

        public bool IsQuizMode { get; set; }

        /// <summary>
        /// Set when the model was converted from an older version's button tag.
        /// </summary>
        public bool IsMappedFromCp1 { get; set; }

        [JsonIgnore]
        public ActivityType ActivityType => ActivityBase?.ActivityType ?? ActivityType.NONE;

        public event EventHandler<ActivityUpdateEvent> ActivityUpdated;

        /// <summary>
        /// Raises ActivityUpdated; returns false when nobody listens.
        /// </summary>
        public bool NotifyActivityChanged(ActivityUpdateAction action = ActivityUpdateAction.UI, bool isSubmissionClosed = false, ChangedProperty changedProperty = ChangedProperty.Default)
        {
            var handler = ActivityUpdated;
            if (handler == null)
            {
                return false;
            }

            handler(this, new ActivityUpdateEvent() { Action = action, IsSubmissionClosed = isSubmissionClosed, PropertyName = changedProperty });
            return true;
        }

        public bool NotifyActivityChanged(ActivityUpdateAction action, ChangedProperty changedProperty)
        {
            return NotifyActivityChanged(action, false, changedProperty);
        }

        /// <summary>
        /// A new activity of the given type with its default settings; null for a type that is
        /// not an activity button.
        /// </summary>
        public static Activity GetActivity(ActivityType type)
        {
            ActivityBase activityBase;
            switch (type)
            {
                case ActivityType.MultipleChoice:
                case ActivityType.GenerateQuestionAIMCQ:
                    activityBase = new MultipleChoiceActivity()
                    {
                        ActivityType = ActivityType.MultipleChoice,
                        McChoices = new List<string> { "A", "B", "C", "D" },
                        McCorrectAnswers = new List<string>(),
                    };
                    break;
                case ActivityType.ShortAnswer:
                    activityBase = new ShortAnswerActivity() { ActivityType = ActivityType.ShortAnswer };
                    break;
                case ActivityType.FillinBlanks:
                case ActivityType.GenerateQuestionAIFIB:
                    activityBase = new FillinBlanksActivity() { ActivityType = ActivityType.FillinBlanks, CorrectAnswers = new List<string>() };
                    break;
                case ActivityType.WordCloud:
                case ActivityType.GenerateQuestionAIWC:
                    activityBase = new WordCloudActivity() { ActivityType = ActivityType.WordCloud };
                    break;
                case ActivityType.SlideDrawing:
                    activityBase = new SlideDrawingActivity() { ActivityType = ActivityType.SlideDrawing };
                    break;
                case ActivityType.ImageUpload:
                    activityBase = new ImageUploadActivity() { ActivityType = ActivityType.ImageUpload };
                    break;
                case ActivityType.AudioRecord:
                    activityBase = new AudioRecordActivity() { ActivityType = ActivityType.AudioRecord };
                    break;
                case ActivityType.VideoUpload:
                    activityBase = new VideoRecordActivity() { ActivityType = ActivityType.VideoUpload };
                    break;
                default:
                    return null;
            }

            return new Activity() { ActivityBase = activityBase };
        }
    }
}
