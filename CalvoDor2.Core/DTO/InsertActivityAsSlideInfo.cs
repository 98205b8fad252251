/*
 * Gathers what is needed to put an activity's results on a slide, as one JSON object whose lists
 * nest Response and FibCorrectAnswerStat items.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class InsertActivityAsSlideInfo
    {
        /// <summary>
        /// StringEnumConverter reads and writes the enum by name, and because the property is
        /// nullable a missing or null activityType stays null.
        /// </summary>
        [JsonProperty("activityType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ActivityType? ActivityType { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("isInsertAsTable")]
        public bool IsInsertAsTable { get; set; }

        [JsonProperty("snapshotCropper")]
        public List<double> SnapshotCropper { get; set; }

        [JsonProperty("responses")]
        public List<Response> Responses { get; set; }

        [JsonProperty("headerColumns")]
        public List<string> HeaderColumns { get; set; }

        [JsonProperty("fibCorrectAnswerStats")]
        public List<FibCorrectAnswerStat> FibCorrectAnswerStats { get; set; }
    }
}
