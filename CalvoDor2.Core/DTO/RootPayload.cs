/*
 * Wraps a message as a status type plus a data string.
 */
using CalvoDor2.Core.Helpers;
using CalvoDor2.Core.Model;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class RootPayload
    {
        [JsonProperty("type")]
        [JsonConverter(typeof(StringToEnumConverter))]
        public PayloadStatus Type { get; set; }

        /// <summary>
        /// A nested object must be serialized before it is put here, so it travels as an escaped
        /// JSON string.
        /// </summary>
        [JsonProperty("data")]
        public string Data { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
