/*
 * Pairs a device identifier with an email address under camelCase JSON keys.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class DeviceInfo
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
