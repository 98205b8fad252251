/*
 * Carries one generated quiz question with its options and answer, for insertion as a slide.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class InsertAiQuizSlideInfo
    {
        [JsonProperty("question")]
        public string Question { get; set; }

        /// <summary>
        /// Not nullable, so a missing questionType leaves the enum's default value, while
        /// StringEnumConverter maps present values by name.
        /// </summary>
        [JsonProperty("questionType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public QuestionType QuestionType { get; set; }

        [JsonProperty("options")]
        public List<string> Options { get; set; }

        [JsonProperty("answer")]
        public string Answer { get; set; }
    }
}
