/*
 * Holds the state one slide show shares across the activity controls and the add-in: whether a
 * class session has started, which activity is running, the activity a restart brought back, and
 * the presentation that runs the session. It serializes payload data, picks activity button
 * images through ResourceImagesFactory, and passes restarts and submission closes on to the
 * slide manager through its CloseSubmission and RestartActivity events.
 */
using CalvoDor2.Controls.Factory;
using CalvoDor2.Controls.Messages;
using CalvoDor2.Core.DTO.Activities;
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using System;

namespace CalvoDor2.Controls.Helpers
{
    public class ActivityManager
    {
        private static readonly Lazy<ActivityManager> _instance = new Lazy<ActivityManager>(() => new ActivityManager());

        public static ActivityManager Instance => _instance.Value;

        /// <summary>
        /// Raised by NotifyActivityResponseReceived for a control whose own activity did not close.
        /// </summary>
        public event EventHandler<CloseSubmissionMessage> CloseSubmission;

        /// <summary>
        /// Raised by NotifyRestartActivity for a control whose own activity was not restarted.
        /// </summary>
        public event EventHandler<RestartActivityMessage> RestartActivity;

        public bool IsSessionStarted { get; set; }

        public bool IsActivityInProgress { get; set; }

        public bool IsThereAnyActivity { get; set; }

        /// <summary>
        /// The server id of the running activity, null when none runs.
        /// </summary>
        public string ActivityId { get; set; }

        public ActivityBase RestartedActivity { get; set; }

        /// <summary>
        /// Full name of the presentation whose slide show runs the session.
        /// </summary>
        public string PptFileHavingCpRunning { get; set; }

        public string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// No activity runs after this.
        /// </summary>
        public void Reset()
        {
            IsActivityInProgress = false;
            ActivityId = null;
        }

        /// <summary>
        /// The pack URI of the button image shown over the slide during a show, for the running
        /// state kept here; null for a type without images.
        /// </summary>
        public string GetImage(ActivityType type, string activityId, bool isLocked, bool isQuizMode)
        {
            return new ResourceImagesFactory().GetResourceActivity(type)?
                .GetImage(activityId, isLocked, isQuizMode, IsActivityInProgress, false);
        }

        /// <summary>
        /// The path of the button image placed on the slide while editing; null for a type
        /// without images.
        /// </summary>
        public string GetImageFullPath(ActivityType type, string activityId, bool isLocked, bool isQuizMode)
        {
            return new ResourceImagesFactory().GetResourceActivity(type)?
                .GetFullImagePath(activityId, isLocked, isQuizMode, false, true);
        }

        public void NotifyRestartActivity(RestartActivityMessage message)
        {
            RestartActivity?.Invoke(this, message);
        }

        public void NotifyActivityResponseReceived(CloseSubmissionMessage message)
        {
            CloseSubmission?.Invoke(this, message);
        }
    }
}
