/*
 * Pairs a toast action with the auth challenge it applies to.
 */
using System;
using PrivoDorHelper;

namespace PrivoDorHelper
{
    class NotificationActionArgs
    {
        public ToastAction Action {get; set; }
        public SerializableAuthChallenge SerializableAuthChallenge {get; set; }
    }
}
