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
        /// The background's color, as the JSON field "color" carries it.
        /// </summary>
        [JsonProperty("color")]
        public string Color { get; set; }
    }
}
