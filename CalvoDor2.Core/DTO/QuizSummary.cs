/*
 * Summarizes a quiz activity's correct answers and scoring, keyed by its activity id.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class QuizSummary
    {
        [JsonProperty("activityId")]
        public string ActivityId { get; set; }

        [JsonProperty("activityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ActivityType ActivityType { get; set; }

        /// <summary>
        /// CorrectAnswers maps to the JSON key mcCorrectAnswers.
        /// </summary>
        [JsonProperty("mcCorrectAnswers")]
        public List<string> CorrectAnswers { get; set; }

        /// <summary>
        /// Nullable, so an absent points or speed bonus value stays null instead of reading as
        /// zero.
        /// </summary>
        [JsonProperty("correctPoints")]
        public int? CorrectPoints { get; set; }

        [JsonProperty("correctSpeedBonus")]
        public int? CorrectSpeedBonus { get; set; }
    }
}
