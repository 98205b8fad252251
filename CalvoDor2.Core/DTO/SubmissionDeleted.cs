/*
 * Identifies a deleted response by participant, response id and email.
 */
namespace CalvoDor2.Core.DTO
{

    public class SubmissionDeleted
    {
        public string Email { get; set; }
        public string ParticipantId { get; set; }
        public string ResponseId { get; set; }
    }

}
