using Newtonsoft.Json;
using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// Reports where an uploaded slide image landed, keyed by slide id and animation step.
    /// </summary>
    public class UploadedSlideInfo
    {
        [JsonProperty("slideId")]
        public int SlideId { get; set; }

        /// <summary>
        /// Distinguishes images of the same slide taken at different build steps.
        /// </summary>
        [JsonProperty("currentStep")]
        public int CurrentStep { get; set; }

        /// <summary>
        /// The url for the uploaded slide image that can be viewed online.
        /// </summary>
        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
    }
}
