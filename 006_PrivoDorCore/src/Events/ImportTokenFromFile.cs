using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// A token file or link was opened with the app or dropped on it.
    /// </summary>
    public class ImportTokenFromFile : MvxMessage
    {
        public ImportTokenFromFile(object sender, string filePath) : base(sender)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
