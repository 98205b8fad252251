/*
 * Holds the toolbar's pen, highlighter, shape and text settings as one flat object mapped to
 * camelCase JSON keys. Colors are kept as strings and sizes as doubles.
 */
using Newtonsoft.Json;

namespace CalvoDor2.Core.DTO
{
    public class ToolbarState
    {

        [JsonProperty("penColor")]
        public string PenColor { get; set; }

        [JsonProperty("penThickness")]
        public double PenThickness { get; set; }

        [JsonProperty("highlighterColor")]
        public string HighlighterColor { get; set; }

        [JsonProperty("highlighterHeight")]
        public double HighlighterHeight { get; set; }

        /// <summary>
        /// A plain int with no converter, so the shape goes into JSON as a number.
        /// </summary>
        [JsonProperty("shape")]
        public int Shape { get; set; }

        [JsonProperty("shapeColor")]
        public string ShapeColor { get; set; }

        [JsonProperty("shapeIsFilled")]
        public bool ShapeIsFilled { get; set; }

        [JsonProperty("textForeground")]
        public string TextForeground { get; set; }

        [JsonProperty("textBackground")]
        public string TextBackground { get; set; }

        [JsonProperty("fontSize")]
        public double FontSize { get; set; }

    }
}
