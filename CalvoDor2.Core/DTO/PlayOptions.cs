using CalvoDor2.Core.Model;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// Options for starting a slide show from the add-in.
    /// </summary>
    public class PlayOptions
    {
        /// <summary>
        /// Indicates whether we want to start the slide show(quiz) with the first slide.
        /// If set to false, we're starting the slide show from the current slidehub slide.
        /// </summary>
        [JsonProperty("startWithSlide")]
        public bool StartWithSlide { get; set; }

        /// <summary>
        /// Indicates whether we allow minimizing the window when entering the slideshow.
        /// </summary>
        [JsonProperty("autoMinimize")]
        public bool AutoMinimize { get; set; }

        /// <summary>
        /// Deserializes to 0 when the field is missing from the JSON.
        /// </summary>
        [JsonProperty("countdown")]
        public int CountDown { get; set; }
    }

}
