namespace PrivoDor.Core.Singleton_Instances
{
    /// <summary>
    /// Shared flag that tells other code a drag operation is under way.
    /// </summary>
    public class SingletonDragDropManageInfo
    {
        public static SingletonDragDropManageInfo Instance { get; private set; }

        public bool IsDragOperationInProgress { get; set; }

        // Explicit static constructor to tell C# compiler
        // not to mark type as beforefieldinit
        static SingletonDragDropManageInfo()
        {
            Instance = new SingletonDragDropManageInfo();
        }

        // Private constructor to prevent instance creation
        private SingletonDragDropManageInfo()
        {
        }
    }
}
