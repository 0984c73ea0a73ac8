using MvvmCross.Plugin.Messenger;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// The user chose where to save the zipped logs.
    /// </summary>
    public class ZipFileMessage : MvxMessage
    {
        public ZipFileMessage(object sender) : base(sender)
        {
        }

        public string ZipFilePath { get; set; }
    }
}
