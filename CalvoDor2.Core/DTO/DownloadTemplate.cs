/*
 * Wraps a single URL, serialized under the JSON key pptUrl.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{

    public class DownloadTemplate
    {
        [JsonProperty("pptUrl")]
        public string PptUrl { get; set; }
    }

}
