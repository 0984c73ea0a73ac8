/*
 * Finds the nearest visual-tree ancestor of type T for an element.
 */
using System.Windows;
using System.Windows.Media;

namespace PrivoDor.CustomControls
{
    public static class FrameworkHelper
    {
        public static T GetAncestorOfType<T>(FrameworkElement child)
          where T : FrameworkElement
        {
            var parent = VisualTreeHelper.GetParent(child);

            // Climbs one parent per call and yields null when no ancestor matches.
            if (parent is not null and not T)
            {
                return GetAncestorOfType<T>((FrameworkElement)parent);
            }

            return (T)parent;
        }

    }
}
