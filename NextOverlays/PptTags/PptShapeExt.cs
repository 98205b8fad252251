using System;
using Newtonsoft.Json;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;

namespace NextOverlays.PptTags
{
    /// <summary>
    /// The tags a shape carries: annotations drawn in a slide show (session and element id) and the
    /// draggable-object metadata (MovableAssetsMeta as JSON).
    /// </summary>
    public static class PptShapeExt
    {
        public const string AnnotationsSessionTagName = "CalvoDorAnnotationsSession";
        public const string AnnotationsIdTagName = "CalvoDorAnnotationsId";
        public const string MovableAssetsTagName = "CalvoDorMovableAsset";

        public static void AddAnnotationsTag(this Shape shape, string sessionId, string id)
        {
            shape.Tags.Add(AnnotationsSessionTagName, sessionId ?? string.Empty);
            shape.Tags.Add(AnnotationsIdTagName, id ?? string.Empty);
        }

        public static bool HasAnnotationsTag(this Shape shape)
        {
            return !string.IsNullOrEmpty(shape.Tags[AnnotationsSessionTagName]);
        }

        public static bool HasMovableTag(this Shape shape)
        {
            return !string.IsNullOrEmpty(shape.Tags[MovableAssetsTagName]);
        }

        /// <summary>
        /// Makes the shape movable with a new id at its current place; a shape that already is
        /// keeps its metadata.
        /// </summary>
        public static void AddMovableAssetsMeta(this Shape shape)
        {
            if (shape.GetMovableAssetsMeta() != null) return;

            shape.SetMovableAssetsMeta(new MovableAssetsMeta
            {
                Id = Guid.NewGuid(),
                Location = new System.Drawing.PointF(shape.Left, shape.Top)
            });
        }

        public static void RemoveMovableAssetsMeta(this Shape shape)
        {
            shape.Tags.Delete(MovableAssetsTagName);
        }

        public static void SetMovableAssetsMeta(this Shape shape, MovableAssetsMeta meta)
        {
            shape.Tags.Add(MovableAssetsTagName, JsonConvert.SerializeObject(meta));
        }

        /// <summary>
        /// The shape's metadata, or null when it has none or it can't be read.
        /// </summary>
        public static MovableAssetsMeta GetMovableAssetsMeta(this Shape shape)
        {
            var json = shape.Tags[MovableAssetsTagName];
            if (string.IsNullOrEmpty(json)) return null;

            try
            {
                return JsonConvert.DeserializeObject<MovableAssetsMeta>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// True when the shape is movable and has been moved away from its saved place.
        /// </summary>
        public static bool CanMovableReset(this Shape shape)
        {
            var meta = shape.GetMovableAssetsMeta();
            if (meta == null) return false;

            return Math.Abs(shape.Left - meta.Location.X) > 0.01f || Math.Abs(shape.Top - meta.Location.Y) > 0.01f;
        }
    }
}
