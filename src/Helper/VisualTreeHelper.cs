/*
 * Walks up the WPF visual tree one GetParent call at a time, starting at the element's parent,
 * until an element of type T with that Name is found or the root is passed; the starting element
 * itself is never checked.
 */
using System.Windows;

namespace iAnyGo.Helper
{
    public static class VisualTreeHelper
    {
        /// <summary>
        /// The nearest ancestor of type T with that name, or null.
        /// </summary>
        public static T GetParentObject<T>(DependencyObject obj, string name) where T : FrameworkElement
        {
            DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            while (parent != null)
            {
                T element = parent as T;
                if (element != null && element.Name == name)
                    return element;
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
