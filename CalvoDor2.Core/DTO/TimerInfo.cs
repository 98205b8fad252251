/*
 * Carries timer state, and the property TimeInSeconds is read from and written as the JSON key
 * currentTime.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class TimerInfo
    {
        [JsonProperty("isTimer")]
        public bool IsTimer { get; set; }

        [JsonProperty("currentTime")]
        public int TimeInSeconds { get; set; }

        [JsonProperty("isPaused")]
        public bool IsPaused { get; set; }
    }
}
