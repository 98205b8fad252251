using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// This class is used to store the current slide data.
    /// </summary>
    public class SlideInfo
    {
        /// <summary>
        /// Current slide id with its text and speaker notes.
        /// </summary>
        [JsonProperty("currentSlideId")]
        public int CurrentSlideId { get; set; }

        [JsonProperty("currentSlideText")]
        public string CurrentSlideText { get; set; }

        [JsonProperty("currentSlideNote")]
        public string CurrentSlideNote { get; set; }
    }
}
