/*
 * The slides that slide-show navigation leaves out: slides the add-in itself inserts during a show
 * (whiteboards, response slides) are registered here before the show moves to them, so counts and
 * notifications about the presentation's own slides skip them.
 */
using System.Collections.Generic;

namespace CalvoDor2.Controls.Navigation.Helpers
{
    public static class NavigationNotification
    {
        private static readonly HashSet<int> _ignoredSlides = new HashSet<int>();

        public static void AddIgnoredSlide(int slideId)
        {
            lock (_ignoredSlides)
            {
                _ignoredSlides.Add(slideId);
            }
        }

        public static bool ContainsIgnoredSlide(int slideId)
        {
            lock (_ignoredSlides)
            {
                return _ignoredSlides.Contains(slideId);
            }
        }
    }
}
