/*
 * Lists an activity's correct answers, with CorrectAnswers mapped to the JSON key
 * activityCorrectAnswers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class LeaderBoardInfo
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("activityCorrectAnswers")]
        public List<string> CorrectAnswers { get; set; }
    }
}
