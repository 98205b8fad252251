/*
 * Carries only a count of new Q&A items, under newQnaCount.
 */
using Newtonsoft.Json;
namespace CalvoDor2.Core.DTO
{

    public class QnA
    {
        [JsonProperty("newQnaCount")]
        public int NewQnaCount { get; set; }
    }

}
