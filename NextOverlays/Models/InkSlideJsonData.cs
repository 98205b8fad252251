/*
 * JSON form of one slide's annotations, written under the lowercase names given by the attributes.
 */
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NextOverlays.Models
{
    public class InkSlideJsonData
    {
        [JsonProperty("slideId")]
        public int Id { get; set; }

        [JsonProperty("slideNumber")]
        public int Number { get; set; }

        /// <summary>
        /// Items are typed as BaseJson, so subclass fields such as those of TextJson are written
        /// only if the serializer sees the runtime type.
        /// </summary>
        [JsonProperty("elements")]
        public List<BaseJson> Elements { get; set; }

        [JsonProperty("ink")]
        public InkJson Ink { get; set; }
    }
}
