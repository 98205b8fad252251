/*
 * Stores a pen's type, color as text and integer thickness under camelCase JSON keys.
 */
using Newtonsoft.Json;
namespace CalvoDor2.Core.DTO
{

    public class SavedPen
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        [JsonProperty("thickness")]
        public int Thickness { get; set; }
    }
}
