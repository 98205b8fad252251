/*
 * Holds an activity's slide image and the URL it was saved to, under camelCase JSON names.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{

    public class ActivityImage
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("slideImage")]
        public string SlideImage { get; set; }

        [JsonProperty("activitySlideSavedUrl")]
        public string ActivitySlideSavedUrl { get; set; }

        /// <summary>
        /// JsonIgnore keeps Path out of both written and parsed JSON.
        /// </summary>
        [JsonIgnore]
        public string Path { get; set; }
    }

}
