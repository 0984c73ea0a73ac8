/*
 * Pairs a toast action with the serializable auth challenge it belongs to, as one argument object.
 */
using EVREREN.SecurID;

namespace PrivoDor.Core.Services
{
    public class NotificationActionArgs
    {
        public ToastAction Action { get; set; }
        public SerializableAuthChallenge SerializableAuthChallenge { get; set; }

        public NotificationActionArgs()
        {

        }
    }
}
