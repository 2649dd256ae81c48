using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Optimizer.Wpf
{
    public static class WpfHelpers
    {
        /// <summary>
        /// Walks the visual tree below parent and yields every element of type T (without looking inside those).
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T found)
                {
                    yield return found;
                }
                else if (child != null)
                {
                    foreach (var descendant in FindVisualChildren<T>(child))
                    {
                        yield return descendant;
                    }
                }
            }
        }
    }
}
