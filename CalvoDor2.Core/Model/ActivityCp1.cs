using Newtonsoft.Json;
using System;

namespace CalvoDor2.Core.Model
{
    /// <summary>
    /// The button model an older version stored in the "FendelixButtonModel" tag.
    /// </summary>
    public class ActivityCp1
    {
        [JsonProperty("activityType")]
        public string ActivityType { get; set; }

        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        /// <summary>
        /// A new activity of the same type with default settings, keeping the old id; null when
        /// the old type has no counterpart.
        /// </summary>
        public Activity MapCp1ActivityToCp2Activity()
        {
            if (!Enum.TryParse(ActivityType, true, out Model.ActivityType type))
            {
                return null;
            }

            Activity activity = Activity.GetActivity(type);
            if (activity != null)
            {
                activity.ActivityId = ActivityId;
                activity.IsMappedFromCp1 = true;
            }
            return activity;
        }
    }
}
