/*
 * Names an activity to reset and whether its window should stay open afterwards.
 */
using Newtonsoft.Json;
using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.DTO
{
    public class ResetActivityInfo
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("keepWindowOpen")]
        public bool KeepWindowOpen { get; set; }
    }
}
