using System;

namespace PrivoDor.Storage.DataAccess.Models
{
    /// <summary>
    /// A push approval request kept until it is answered or expires; RefID identifies it.
    /// ChallangeType is 1 for access only and 2 for the other types; ConfirmCodes is a
    /// comma-separated list.
    /// </summary>
    public class NotificationModel
    {
        public int Id { get; set; }
        public string RefID { get; set; }
        public DateTime Timestamp { get; set; }
        public string UserEmail { get; set; }
        public int ChallangeType { get; set; }
        public string Tenant { get; set; }
        public string ConfirmMethod { get; set; }
        public string ConfirmCodes { get; set; }
        public string AppName { get; set; }
        public string ConfirmCode { get; set; }
        public string Factor { get; set; }
        public string SdkId { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
    }
}
