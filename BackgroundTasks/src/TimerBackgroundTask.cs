using Windows.ApplicationModel.Background;

namespace BackgroundTasks
{
    /// <summary>
    /// Run by the 24-hour time trigger App registers: has the helper renew the push notification
    /// channel.
    /// </summary>
    public sealed class TimerBackgroundTask : IBackgroundTask
    {
        #region IBackgroundTask

        public void Run(IBackgroundTaskInstance taskInstance)
        {
            PrivoDorHelperRequest.Send(taskInstance, "RenewPushNotificationChannel", null);
        }

        #endregion IBackgroundTask
    }
}
