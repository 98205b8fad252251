/*
 * Carries a timer extension and end time for an activity, with no JSON attributes.
 */
namespace CalvoDor2.Core.DTO
{
    public class SubmissionCountDown
    {
        public string Email { get; set; }
        public string ActivityId { get; set; }
        public int TimeToExtend { get; set; }
        public long ActivityEndTime { get; set; }
    }

}
