using System.Threading;

namespace PrivoDor.Core.Events
{
    /// <summary>
    /// Hand-off between the push notification loop and the step-up dialog: a waiter blocks on
    /// WaitOne until the dialog's work is done and Set is called. Both reset themselves after
    /// releasing one waiter.
    /// </summary>
    public static class StepUpEvent
    {
        public static EventWaitHandle StepUpCompletedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        public static EventWaitHandle StepUpCompletedEventForDialog = new EventWaitHandle(false, EventResetMode.AutoReset);
    }
}
