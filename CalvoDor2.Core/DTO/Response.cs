using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    /// <summary>
    /// This class is used to store short answer/open ended response data.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// JSON name differs from the property name, so renaming the property keeps the wire
        /// format.
        /// </summary>
        [JsonProperty("participantName")]
        public string ParticipantName { get; set; }

        [JsonProperty("responseData")]
        public string ResponseData { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }

        /// <summary>
        /// Serialized as "shortAnswerCardBg"; the JSON name must stay as is for the other side.
        /// </summary>
        [JsonProperty("shortAnswerCardBg")]
        public string CardBackground { get; set; }
    }
}
