// Stand-in for the gong-wpf-dragdrop package (not served here): only the members PrivoDor calls.
using System.Collections;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        /// <summary>
        /// The collection as an IList (a collection view gives its source), or null.
        /// </summary>
        public static IList TryGetList(this IEnumerable enumerable)
        {
            if (enumerable is ICollectionView collectionView)
                return collectionView.SourceCollection as IList;
            return enumerable as IList;
        }
    }

    public static class ItemsControlExtensions
    {
        public static void SetSelectedItem(this ItemsControl itemsControl, object item)
        {
            if (itemsControl is Selector selector)
                selector.SelectedItem = item;
        }
    }
}
