/*
 * Carries a class session's state through Newtonsoft.Json under camelCase keys, as plain settable
 * properties.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class ClassSession
    {
        [JsonProperty("classCode")]
        public string ClassCode { get; set; }

        [JsonProperty("isLocked")]
        public bool IsLocked { get; set; }

        [JsonProperty("participantCount")]
        public int ParticipantCount { get; set; }

        /// <summary>
        /// Kept separately from ParticipantCount, and nothing here requires it to be the smaller of
        /// the two.
        /// </summary>
        [JsonProperty("onlineParticipantCount")]
        public int OnlineParticipantCount { get; set; }

        [JsonProperty("isSavedClass")]
        public bool IsSavedClass { get; set; }

        [JsonProperty("newQnaCount")]
        public int NewQnaCount { get; set; }
    }
}
