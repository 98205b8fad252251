/*
 * Lists which participants voted for a given response.
 */
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class Vote
    {
        public string ResponseId { get; set; }
        public List<string> VoterParticipantIds { get; set; }
    }
}
