/*
 * Pairs an activity's id with the new id it gets when restarted.
 */
using Newtonsoft.Json;
using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.DTO
{
    public class RestartActivityInfo
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("newActivityId")]
        public string NewActivityId { get; set; }
    }
}
