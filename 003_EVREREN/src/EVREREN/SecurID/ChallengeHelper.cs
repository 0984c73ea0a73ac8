using Newtonsoft.Json;
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.CloudServices.Models;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Exceptions;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.IxbeTra;
using EVREREN.SecurID.IxbeTra.exception;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;

namespace EVREREN.SecurID
{
    public static class ChallengeHelper
    {
        ///<summary>
        /// Parses a Push Notification received from CTD and creates a service-agnostic PushNotification object
        /// </summary>
        /// <param name="notification">The push notification from CTD to be parsed</param>
        /// <returns>A service-agnostic PushNotification object containing:
        /// <para>Session identifier for stateful web service notifications</para>
        /// <para>Encoded blob to distinguish service user for stateless service notifications</para>
        /// <para>The push notification request type(e.g. “approve”),</para>
        /// </returns>
        /// <exceptions>
        /// <para>ArgumentException if input parameter null or empty</para>
        /// </exceptions>
        public static PushNotification ParsePushNotification(string notification)
        {
            if (string.IsNullOrEmpty(notification))
            {
                throw new ArgumentException("Argument cannot be null or empty", nameof(notification));
            }

            // Malformed JSON throws from the deserializer, not ArgumentException.
            WnsNotification wns = JsonConvert.DeserializeObject<WnsNotification>(notification);

            MfaSecurID.DisableHardwareService();
            MfaSecurID mfa = MfaSecurID.GetInstance();
            PushNotification result = null;

            foreach (MfaAuthenticator mfaAuthenticator in mfa.GetAuthenticators<MfaAuthenticator>())
            {
                if (mfaAuthenticator.UserAccount.UserUuid == wns.UserUuid)
                {
                    // The factor is matched ignoring case, so "approve" in any case counts as
                    // approval and every other factor does not.
                    result = new PushNotification(mfaAuthenticator.UserAccount, wns.RefId, wns.Factor.ToUpper().Equals("APPROVE"));
                    break;
                }
            }

            return result;
        }
    }
}
