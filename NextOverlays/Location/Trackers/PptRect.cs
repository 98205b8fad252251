using System.Windows;

namespace NextOverlays.Location.Trackers
{
    /// <summary>
    /// Where the slide show is on screen, in device pixels: the whole window, and the slide inside
    /// it (the slide keeps its aspect ratio and is centred, with bars on the sides left over).
    /// </summary>
    public class PptRect
    {
        public Rect Window { get; set; }

        public Rect Slide { get; set; }

        public override bool Equals(object obj)
        {
            return obj is PptRect other && other.Window == Window && other.Slide == Slide;
        }

        public override int GetHashCode()
        {
            return Window.GetHashCode() ^ Slide.GetHashCode();
        }
    }
}
