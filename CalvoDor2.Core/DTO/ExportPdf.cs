/*
 * Holds three flags for a PDF export, read from camelCase JSON keys; any flag left unset is false.
 */
using CalvoDor2.Core.Model;
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class ExportPdf
    {
        [JsonProperty("selectedOnly")]
        public bool SelectedOnly { get; set; }

        [JsonProperty("includeAnnotations")]
        public bool IncludeAnnotations { get; set; }

        [JsonProperty("includeWhiteboard")]
        public bool IncludeWhiteboard { get; set; }
    }
}
