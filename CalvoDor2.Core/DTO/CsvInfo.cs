/*
 * Pairs a file name with CSV text, as JSON keys fileName and csvContent.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class CsvInfo
    {
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        [JsonProperty("csvContent")]
        public string CsvContent { get; set; }
    }
}
