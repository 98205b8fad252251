/*
 * Holds a user's first and last name and avatar URL under camelCase JSON keys.
 */
using Newtonsoft.Json;
namespace CalvoDor2.Core.DTO
{

    public class UserProfile
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("avatarUrl")]
        public string AvatarUrl { get; set; }
    }
}
