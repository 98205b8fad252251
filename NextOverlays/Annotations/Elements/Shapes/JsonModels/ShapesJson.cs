/*
 * Defines the JSON models that annotations are saved as, and fills them from the live WPF
 * elements. BaseJson holds the id and stroke values. BoundingBoxJson adds position, size and fill,
 * TwoPointsJson adds two end points, and InkJson keeps a whole stroke collection as Base64 text.
 * Each SetProperties calls its base class first, so id and stroke values are set before the shape
 * fields. Colours are packed into ints with red in the low byte.
 */
using Newtonsoft.Json;
using Overlays.Annotations.Elements.Base;
using Overlays.Annotations.Elements.Shapes;
using System.Windows.Controls;
using System.Windows.Ink;

namespace NextOverlays.Annotations.Elements.Shapes.JsonModels
{
    public class EllipseJson : BoundingBoxJson
    {
        public EllipseJson() { }
    }

    public class InkJson : BoundingBoxJson
    {
        /// <summary>
        /// Base64 of the collection saved by StrokeCollection.Save. PptInkEx decodes it with a
        /// StrokeCollection stream constructor to rebuild the strokes.
        /// </summary>
        [JsonProperty("isf")]
        public string ISF { get; set; }

        public void SetProperties(StrokeCollection strokes, string id)
        {
            this.Id = id;

            // The box comes from the strokes' own bounds, since a stroke collection has no
            // position on a canvas.
            var bounds = strokes.GetBounds();
            this.Left = (float)bounds.Left;
            this.Top = (float)bounds.Top;
            this.Width = (float)bounds.Width;
            this.Height = (float)bounds.Height;

            using (var ms = new System.IO.MemoryStream())
            {
                // The second argument asks Save to compress the output.
                strokes.Save(ms, true);
                this.ISF = System.Convert.ToBase64String(ms.ToArray());
            }
        }
    }

    public class LineArrowJson : TwoPointsJson
    {
        public LineArrowJson() { }
    }

    public class LineJson : TwoPointsJson
    {
        public LineJson() { }
    }

    public class RectangleJson : BoundingBoxJson
    {
        public RectangleJson() { }
    }

    public class TriangleJson : BoundingBoxJson
    {
        public TriangleJson() { }
    }

    /// <summary>
    /// Its four points have no JsonProperty names, so Newtonsoft writes them under the property
    /// names X1, Y1, X2 and Y2.
    /// </summary>
    public class TwoPointsJson : BaseJson
    {
        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }

        public void SetProperties(TwoPointsHostBase hostBase)
        {
            base.SetProperties(hostBase);

            this.X1 = (float)hostBase.FirstPoint.X;
            this.Y1 = (float)hostBase.FirstPoint.Y;
            this.X2 = (float)hostBase.SecondPoint.X;
            this.Y2 = (float)hostBase.SecondPoint.Y;
        }
    }

    public abstract class BoundingBoxJson : BaseJson
    {
        [JsonProperty("left")]
        public float Left
        {
            get;
            set;
        }

        [JsonProperty("top")]
        public float Top
        {
            get;
            set;
        }

        [JsonProperty("width")]
        public float Width
        {
            get;
            set;
        }

        [JsonProperty("height")]
        public float Height
        {
            get;
            set;
        }

        [JsonProperty("fillColor")]
        public int FillColor
        {
            get;
            set;
        }

        [JsonProperty("isFilled")]
        public bool IsFilled
        {
            get;
            set;
        }

        public void SetProperties(BoundingBoxHostBase hostBase)
        {
            base.SetProperties(hostBase);

            // Position is read from the InkCanvas Left and Top attached properties. An element
            // that was never placed gives NaN here.
            this.Left = (float)InkCanvas.GetLeft(hostBase);
            this.Top = (float)InkCanvas.GetTop(hostBase);
            this.Width = (float)hostBase.Width;
            this.Height = (float)hostBase.Height;

            // FillColor stays 0 when unfilled or without a Fill. A non-solid Fill throws
            // NullReferenceException on this cast.
            if (hostBase.IsFilled && hostBase.Fill != null)
            {
                var bgColor = (hostBase.Fill as System.Windows.Media.SolidColorBrush).Color;
                // Blue is passed where FromArgb expects red, and the mask drops the alpha byte.
                // For example, red (255, 0, 0) is stored as 0x0000FF, which is 255.
                this.FillColor = System.Drawing.Color.FromArgb(bgColor.B, bgColor.G, bgColor.R).ToArgb() & 0xFFFFFF;
                this.IsFilled = true;
            }
        }
    }

    public abstract class BaseJson
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("strokeColor")]
        public int StrokeColor { get; set; }

        [JsonProperty("strokeThickness")]
        public float StrokeThickness { get; set; }

        public void SetProperties(ResizeHostBase hostBase)
        {
            this.Id = hostBase.Id;
            // With no stroke colour, StrokeColor keeps its default of 0.
            if (hostBase.StrokeColor.HasValue)
            {
                // This uses the same byte order as FillColor: blue ends up in the high byte and
                // red in the low byte.
                this.StrokeColor = System.Drawing.Color.FromArgb(hostBase.StrokeColor.Value.B,
                    hostBase.StrokeColor.Value.G, hostBase.StrokeColor.Value.R).ToArgb() & 0xFFFFFF;
            }
            this.StrokeThickness = (float)hostBase.StrokeThickness;
        }
    }
}
