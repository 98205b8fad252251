using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// A whiteboard background choice.
    /// </summary>
    public class WhiteboardBackgrounds
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The JSON field is "color" while the property is named url.
        /// </summary>
        [JsonProperty("color")]
        public string url { get; set; }
    }
}
