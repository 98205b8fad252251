using System;
using System.Drawing;

namespace NextOverlays.PptTags
{
    /// <summary>
    /// What a shape made draggable in the slide show keeps in its tags: its own id and the place it
    /// was last saved at, to which a reset moves it back.
    /// </summary>
    public class MovableAssetsMeta
    {
        public Guid Id { get; set; }

        public PointF Location { get; set; }
    }
}
