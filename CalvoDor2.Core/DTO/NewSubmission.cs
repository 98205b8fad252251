/*
 * Describes one participant's submitted response, and has no JSON attributes, so serialization
 * uses the property names exactly as written.
 */
using System;

namespace CalvoDor2.Core.DTO
{
    public class NewSubmission
    {
        public string ParticipantId { get; set; }
        public string ParticipantName { get; set; }
        public string ActivityId { get; set; }
        public string ActivityType { get; set; }
        public string ResponseId { get; set; }
        public string ResponseData { get; set; }
        public bool ResponseIsStarred { get; set; }
        public DateTime ResponseSubmittedOn { get; set; }
    }

}
