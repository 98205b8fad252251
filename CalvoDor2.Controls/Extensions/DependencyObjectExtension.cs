/*
 * Walks the WPF visual tree in both directions: up from an element to the nearest ancestor of a
 * type, or down to the first descendant of a type.
 */
using System.Windows;
using System.Windows.Media;

namespace CalvoDor2.Controls.Extensions
{
    public static class DependencyObjectExtension
    {
        /// <summary>
        /// Find the dependency object by type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="current"></param>
        /// <returns></returns>
        public static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            // The starting element is tested first, so it is returned itself when it already is a
            // T; the loop stops with null once GetParent passes the root.
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Find object child of parent
        /// </summary>
        /// <typeparam name="T">Type of Dependency Object</typeparam>
        /// <param name="depObj">Parent Dependency Object</param>
        /// <returns>Dependency Object</returns>
        public static T GetChildOfType<T>(this DependencyObject depObj)
              where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Search is depth-first, with each child tested before its own subtree and the
                // first hit ending the search, so an earlier sibling's deep descendant beats a
                // later direct child.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
