/*
 * Slide state sent as JSON, built by SlideDetail.ToSlideHubInfo, which carries the image both as a
 * URL and as base64 text.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class SlideHubInfo
    {
        /// <summary>
        /// JsonIgnore keeps the audience viewer flag out of the JSON, even though ToSlideHubInfo
        /// copies it in.
        /// </summary>
        [JsonIgnore]
        public bool IsAudienceSlideViewerEnabled { get; set; }
        [JsonProperty("totalSlideCount")]
        public int TotalSlideCount { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("slideId")]
        public int SlideId { get; set; }

        [JsonProperty("currentSlideIndex")]
        public int CurrentSlideIndex { get; set; }

        [JsonProperty("currentStep")]
        public int CurrentStep { get; set; }

        /// <summary>
        /// The url for the slide image that can be viewed online.
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }

        [JsonProperty("base64EncodedImage")]
        public string Base64EncodedImage { get; set; }
    }
}
