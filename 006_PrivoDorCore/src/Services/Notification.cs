/*
 * Holds one push authentication challenge as shown to the user and tells whether it has expired.
 * IsExpired adds five minutes to TimeStamp and compares the result with DateTime.UtcNow, so
 * TimeStamp must be in UTC; a local time would shift the window by the UTC offset.
 */
using EVREREN.SecurID;
using System;

namespace PrivoDor.Core.Services
{
    public class Notification
    {
        private const int TokenDelayMinutesFromCreationTime = 5;
        public string UserEmail { get; set; }
        public string Tenant { get; set; }
        public string RefID { get; set; }
        public int ChallangeType { get; set; }
        public DateTime TimeStamp { get; set; }
        public int SecondsRemaining { get; set; }
        public string UserId { get; set; }
        public string SdkId { get; set; }
        public string Token { get; set; }
        public string Factor { get; set; }
        public string AppName { get; set; }
        public string ConfirmCode { get; set; }

        public AuthChallengeConfirmationMethod ConfirmMethod { get; set; }
        public string[] ConfirmCodes { get; set; }

        public Notification()
        {
            // -1 marks a challenge type that has not been set.
            ChallangeType = -1;
        }
        public bool IsExpired()
        {
            // Expired only once the current time is strictly past TimeStamp plus 300 seconds.
            return DateTime.UtcNow > TimeStamp + TimeSpan.FromSeconds(TokenDelayMinutesFromCreationTime * 60);
        }
        private bool IsDuplicate(Notification other)
        {
            if (UserEmail == other.UserEmail && Tenant == other.Tenant
                && RefID == other.RefID && ChallangeType == other.ChallangeType)
            {
                return true;
            }

            return false;
        }
    }
}
