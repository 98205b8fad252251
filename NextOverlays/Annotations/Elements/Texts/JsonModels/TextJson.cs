/*
 * Builds a serializable snapshot of a text box host: the base fills its bounding-box fields, then
 * this class adds rendered size, text, font, padding and, when filled, the fill color.
 */
using Overlays.Annotations.Elements.Texts;
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using Newtonsoft.Json;
using System.Windows.Media;

namespace NextOverlays.Annotations.Elements.Texts.JsonModels
{
    public class TextJson : BoundingBoxJson
    {
        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("fontSize")]
        public float FontSize { get; set; }

        [JsonProperty("fontName")]
        public string FontName { get; set; }

        [JsonProperty("textPadding")]
        public float TextPadding { get; set; }

        public void SetProperties(TextResizeHost hostBase)
        {
            // Runs first because the rendered ActualWidth and ActualHeight below overwrite any
            // size the base set.
            base.SetProperties(hostBase);

            Width = (float)hostBase.ActualWidth;
            Height = (float)hostBase.ActualHeight;
            Text = hostBase.Text;
            FontSize = (float)hostBase.FontSize;
            FontName = hostBase.FontFamily.ToString();
            TextPadding = (float)hostBase.TextPadding;
            // When not filled or without a Fill, FillColor and IsFilled keep whatever the base or
            // defaults gave them.
            if (hostBase.IsFilled && hostBase.Fill != null)
            {
                // The fill must be a SolidColorBrush; any other brush makes the cast null and the
                // next line throws.
                var fillColor = (hostBase.Fill as SolidColorBrush).Color;
                // Channels go in as B, G, R and the alpha byte is masked off, so pure red
                // (255,0,0) is stored as 0x0000FF, the BGR integer Office uses for RGB.
                FillColor = System.Drawing.Color.FromArgb(fillColor.B, fillColor.G, fillColor.R).ToArgb() & 0xFFFFFF;
                IsFilled = true;
            }
        }

        public TextJson() : base()
        {
        }
    }
}
