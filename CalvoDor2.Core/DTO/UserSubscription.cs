/*
 * Reports a user's plan type, read and written by name through StringEnumConverter, and whether
 * the plan is a trial.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
namespace CalvoDor2.Core.DTO
{
    public class UserSubscription
    {
        [JsonProperty("planType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlanType PlanType { get; set; }

        [JsonProperty("isTrial")]
        public bool IsTrial { get; set; }
    }
}
