// Stand-in for the gong-wpf-dragdrop package (not served here): only the members PrivoDor calls.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Attached properties: IsDragSource starts a drag of the item under the mouse of an
    /// ItemsControl; IsDropTarget asks DropHandler (DragOver, then Drop) with a filled IDropInfo.
    /// </summary>
    public static class DragDrop
    {
        private const string DataFormatName = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        // One drag at a time: the pressed item, then the running drag.
        private static Point _dragStartPosition;
        private static DragInfo _dragInfo;
        private static DropTargetAdorner _adorner;

        public static void SetIsDragSource(DependencyObject target, bool value) => target.SetValue(IsDragSourceProperty, value);
        public static void SetIsDropTarget(DependencyObject target, bool value) => target.SetValue(IsDropTargetProperty, value);
        public static IDropTarget GetDropHandler(DependencyObject target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(DependencyObject target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        #region drag source

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            if (sender is not ItemsControl itemsControl || e.OriginalSource is not DependencyObject source)
                return;
            if (ItemsControl.ContainerFromElement(itemsControl, source) is not UIElement container)
                return;

            _dragStartPosition = e.GetPosition(itemsControl);
            object item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            _dragInfo = new DragInfo(itemsControl, itemsControl.ItemsSource ?? itemsControl.Items, item);
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            DragInfo dragInfo = _dragInfo;
            if (dragInfo == null || dragInfo.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector moved = e.GetPosition(dragInfo.VisualSource) - _dragStartPosition;
            if (Math.Abs(moved.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(moved.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;

            try
            {
                var data = new DataObject(DataFormatName, dragInfo.SourceItem);
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, data, DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                _dragInfo = null;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
        }

        #endregion

        #region drop target

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDragLeave -= DropTarget_PreviewDragLeave;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDragLeave += DropTarget_PreviewDragLeave;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
        {
            bool fromDragSource = e.Data.GetDataPresent(DataFormatName);
            object data = fromDragSource ? e.Data.GetData(DataFormatName) : e.Data;
            return new DropInfo((UIElement)sender, e, data, fromDragSource ? _dragInfo : null);
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((DependencyObject)sender);
            if (handler == null)
                return;

            DropInfo dropInfo = CreateDropInfo(sender, e);
            handler.DragOver(dropInfo);
            ShowAdorner(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            IDropTarget handler = GetDropHandler((DependencyObject)sender);
            if (handler == null)
                return;

            // DragOver decides the effects the drop works with.
            DropInfo dropInfo = CreateDropInfo(sender, e);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void ShowAdorner(DropInfo dropInfo)
        {
            Type adornerType = dropInfo.DropTargetAdorner;
            if (adornerType == null)
            {
                RemoveAdorner();
                return;
            }
            if (_adorner == null || _adorner.GetType() != adornerType || _adorner.AdornedElement != dropInfo.VisualTarget)
            {
                RemoveAdorner();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                if (layer == null)
                    return;
                _adorner = (DropTargetAdorner)Activator.CreateInstance(adornerType, dropInfo.VisualTarget);
                layer.Add(_adorner);
            }
            _adorner.DropInfo = dropInfo;
            _adorner.InvalidateVisual();
        }

        private static void RemoveAdorner()
        {
            if (_adorner == null)
                return;
            AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
            _adorner = null;
        }

        #endregion
    }

    internal class DragInfo : IDragInfo
    {
        public DragInfo(UIElement visualSource, IEnumerable sourceCollection, object sourceItem)
        {
            VisualSource = visualSource;
            SourceCollection = sourceCollection;
            SourceItem = sourceItem;
        }

        public DragDropKeyStates DragDropCopyKeyState => DragDropKeyStates.ControlKey;
        public IEnumerable SourceCollection { get; }
        public object SourceItem { get; }
        public UIElement VisualSource { get; }
    }

    /// <summary>
    /// Where a drag is over a drop target: for an ItemsControl, the item under the mouse and the
    /// index before or after it, by the half of the item the mouse is in.
    /// </summary>
    internal class DropInfo : IDropInfo
    {
        public DropInfo(UIElement visualTarget, DragEventArgs e, object data, IDragInfo dragInfo)
        {
            VisualTarget = visualTarget;
            Data = data;
            DragInfo = dragInfo;
            KeyStates = e.KeyStates;
            Effects = DragDropEffects.None;

            if (visualTarget is not ItemsControl itemsControl)
                return;

            TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
            InsertIndex = itemsControl.Items.Count;
            var hit = itemsControl.InputHitTest(e.GetPosition(itemsControl)) as DependencyObject;
            if (hit != null && ItemsControl.ContainerFromElement(itemsControl, hit) is FrameworkElement container)
            {
                VisualTargetItem = container;
                int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);

                bool horizontal = VisualTreeHelper.GetParent(container) is StackPanel { Orientation: Orientation.Horizontal }
                    || VisualTreeHelper.GetParent(container) is VirtualizingStackPanel { Orientation: Orientation.Horizontal }
                    || VisualTreeHelper.GetParent(container) is WrapPanel;
                Point position = e.GetPosition(container);
                double fraction = horizontal
                    ? position.X / Math.Max(container.ActualWidth, 1)
                    : position.Y / Math.Max(container.ActualHeight, 1);

                if (fraction < 0.5)
                {
                    InsertIndex = index;
                    InsertPosition = RelativeInsertPosition.BeforeTargetItem;
                }
                else
                {
                    InsertIndex = index + 1;
                    InsertPosition = RelativeInsertPosition.AfterTargetItem;
                }
                if (fraction > 0.25 && fraction < 0.75)
                    InsertPosition |= RelativeInsertPosition.TargetItemCenter;
            }

            UnfilteredInsertIndex = InsertIndex;
            if (itemsControl.ItemsSource is IList list && itemsControl.Items.Count > 0)
            {
                // Sorting or filtering in the view: the index of the same place in the list.
                int unfiltered = InsertIndex < itemsControl.Items.Count
                    ? list.IndexOf(itemsControl.Items[InsertIndex])
                    : list.IndexOf(itemsControl.Items[itemsControl.Items.Count - 1]) + 1;
                if (unfiltered >= 0)
                    UnfilteredInsertIndex = unfiltered;
            }
        }

        public object Data { get; }
        public IDragInfo DragInfo { get; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
        public int InsertIndex { get; }
        public int UnfilteredInsertIndex { get; }
        public IEnumerable TargetCollection { get; }
        public UIElement VisualTarget { get; }
        public UIElement VisualTargetItem { get; }
        public RelativeInsertPosition InsertPosition { get; }
        public DragDropKeyStates KeyStates { get; }
    }
}
