/*
 * Holds one row of correct-answer statistics, with count and rate typed as strings rather than
 * numbers.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{

    public class FibCorrectAnswerStat
    {
        [JsonProperty("correctAnswers")]
        public string CorrectAnswers { get; set; }

        [JsonProperty("correctCount")]
        public string CorrectCount { get; set; }

        [JsonProperty("correctRate")]
        public string CorrectRate { get; set; }
    }

}
