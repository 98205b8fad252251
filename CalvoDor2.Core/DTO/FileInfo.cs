/*
 * Wraps one file URL, and shares its name with System.IO.FileInfo.
 */
using Newtonsoft.Json;
using CalvoDor2.Core.Model;

namespace CalvoDor2.Core.DTO
{
    public class FileInfo
    {
        [JsonProperty("fileUrl")]
        public string FileUrl { get; set; }
    }
}
