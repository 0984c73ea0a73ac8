// Stand-in for the gong-wpf-dragdrop package (not served here): only the members PrivoDor calls.
using System;
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// The drop handler of a drop target: DragOver sets Effects (and the adorner), Drop does the
    /// drop.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        /// <summary>The key that makes a drag a copy.</summary>
        DragDropKeyStates DragDropCopyKeyState { get; }
        IEnumerable SourceCollection { get; }
        object SourceItem { get; }
    }

    public interface IDropInfo
    {
        /// <summary>The dragged item when the drag started at a DragDrop source, else the IDataObject.</summary>
        object Data { get; }
        /// <summary>Null unless the drag started at a DragDrop source.</summary>
        IDragInfo DragInfo { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
        int InsertIndex { get; }
        /// <summary>InsertIndex in TargetCollection itself, where the view sorts or filters it.</summary>
        int UnfilteredInsertIndex { get; }
        IEnumerable TargetCollection { get; }
        UIElement VisualTarget { get; }
        UIElement VisualTargetItem { get; }
        RelativeInsertPosition InsertPosition { get; }
        DragDropKeyStates KeyStates { get; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4
    }
}
