/*
 * Records a participant joining a class, with ClassCode an int here but a string in ClassSession.
 */
using System;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{

    public class Participant
    {
        public string ParticipantName { get; set; }
        public string ParticipantId { get; set; }
        public int ClassCode { get; set; }
        public DateTime JoinOn { get; set; }
    }

}
