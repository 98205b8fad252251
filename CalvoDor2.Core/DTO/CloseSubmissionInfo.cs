/*
 * Names an activity whose submissions are closed and flags whether it has any responses.
 */
using Newtonsoft.Json;
namespace CalvoDor2.Core.DTO
{

    public class CloseSubmissionInfo
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("hasResponses")]
        public bool HasResponses { get; set; }
    }

}
