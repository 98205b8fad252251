/*
 * Holds a template URL and its image URLs.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace CalvoDor2.Core.DTO
{
    public class UploadTemplate
    {
        /// <summary>
        /// Starts ImageUrls empty, so a new instance can be added to without a null check.
        /// </summary>
        public UploadTemplate()
        {
            ImageUrls = new List<string>();
        }

        [JsonProperty("pptUrl")]
        public string PptUrl { get; set; }

        [JsonProperty("imageUrls")]
        public List<string> ImageUrls { get; set; }
    }
}
