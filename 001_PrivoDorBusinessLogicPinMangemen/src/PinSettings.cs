/*
 * Decides PIN lockout by comparing a retry count with a settable limit.
 */
namespace PrivoDor.BusinessLogic.PinMangement
{
    public class PinSettings
    {
        public int pinRetriesCount = 4;
        public bool IsPinLocked(int retryCount)
        {
            // Locks at the limit itself: with the default 4, count 4 locks.
            return retryCount >= pinRetriesCount;
        }
    }
}
