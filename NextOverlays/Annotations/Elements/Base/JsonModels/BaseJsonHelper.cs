/*
 * Turns live annotation elements and stroke collections into JSON models for saving. For an
 * element, the first type check that matches picks the model class, and that model's SetProperties
 * copies the element's values into it. Stroke collections always become an InkJson under the id
 * the caller supplies.
 */
using NextOverlays.Annotations.Elements.Shapes.JsonModels;
using NextOverlays.Annotations.Elements.Texts.JsonModels;
using Overlays.Annotations.Elements.Shapes;
using Overlays.Annotations.Elements.Texts;
using System.Windows;
using System.Windows.Ink;

namespace NextOverlays.Annotations.Elements.Base.JsonModels
{
    public static class BaseJsonHelper
    {
        /// <summary>
        /// Elements of any other type give null, so callers must check the result before using it.
        /// </summary>
        public static BaseJson ToJsonModel(this UIElement element)
        {
            if (element is EllipseResizeHost ellipse)
            {
                var e = new EllipseJson();
                e.SetProperties(ellipse);
                return e;
            }

            if (element is LineArrowResizeHost lineArrow)
            {
                var a = new LineArrowJson();
                a.SetProperties(lineArrow);
                return a;
            }

            if (element is LineResizeHost line)
            {
                var l = new LineJson();
                l.SetProperties(line);
                return l;
            }

            if (element is RectangleResizeHost rectangle)
            {
                var r = new RectangleJson();
                r.SetProperties(rectangle);
                return r;
            }

            if (element is TriangleResizeHost triangle)
            {
                var t = new TriangleJson();
                t.SetProperties(triangle);
                return t;
            }

            if (element is TextResizeHost text)
            {
                var ph = new TextJson();
                ph.SetProperties(text);
                return ph;
            }

            return null;
        }

        /// <summary>
        /// Unlike elements, strokes carry no id of their own, so the caller passes the one stored
        /// in the model.
        /// </summary>
        public static BaseJson ToJsonModel(this StrokeCollection strokes, string id)
        {
            var model = new InkJson();
            model.SetProperties(strokes, id);
            return model;
        }
    }
}
