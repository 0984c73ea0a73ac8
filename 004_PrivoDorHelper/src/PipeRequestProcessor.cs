/*
 * Answers pipe requests by command name. ProcessRequest validates the message and routes Ping,
 * GetAuthChallenge and RenewPushNotificationChannel to handlers, and each handler returns a new
 * PipeMessage carrying the request's command. GetAuthChallenge reads a push notification from the
 * payload, fetches the matching challenge from the authenticator, records it in the client
 * database and returns it as JSON. Every async call is blocked on with Wait, so each handler runs
 * synchronously.
 */
using System;
using System.Linq;
using System.Text;

using Newtonsoft.Json;
using PrivoDor.Core.Services;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;
using PrivoDor.Core;
using PrivoDor.Logging;
using EVREREN.SecurID;


namespace PrivoDorHelper
{
    static class PipeRequestProcessor
    {
        /// <summary>
        /// Maps a confirmation method to its name by hand, so Choice gives "Choice"; any other enum
        /// type, or a value outside the four cases, gives "None".
        /// </summary>
        public static string EnumToString(Enum _enum)
        {
            if (_enum is AuthChallengeConfirmationMethod)
            {
                switch((AuthChallengeConfirmationMethod)_enum)
                {
                    case AuthChallengeConfirmationMethod.None: return "None";
                    case AuthChallengeConfirmationMethod.Visual: return "Visual";
                    case AuthChallengeConfirmationMethod.Input: return "Input";
                    case AuthChallengeConfirmationMethod.Choice: return "Choice";
                }
            }

            // Default value
            return "None";
        }

        /// <summary>
        /// A null message or a null command throws an argument exception. Matching is exact and
        /// case-sensitive, so "ping" reaches the default branch and throws.
        /// </summary>
        public static PipeMessage ProcessRequest(PipeMessage requestMessage)
        {
            if (requestMessage == null)
            {
                throw new ArgumentNullException(nameof(requestMessage));
            }

            if (requestMessage.Command == null)
            {
                throw new ArgumentException($"{nameof(requestMessage.Command)} property cannot be null", nameof(requestMessage));
            }

            switch (requestMessage.Command)
            {
                case "Ping":
                    return Ping(requestMessage);

                case "GetAuthChallenge":
                    return GetAuthChallenge(requestMessage);

                case "RenewPushNotificationChannel":
                    return RenewPushNotificationChannel(requestMessage);

                default:
                    throw new Exception("Request command not supported");
            }
        }

        /// <summary>
        /// Health check that echoes the request's command with the UTF-8 bytes of "Hello!" and
        /// ignores the request payload.
        /// </summary>
        internal static PipeMessage Ping(PipeMessage requestMessage)
        {
            string responseString = "Hello!";
            return new PipeMessage { Command = requestMessage.Command, Payload = Encoding.UTF8.GetBytes(responseString) };
        }

        internal static PipeMessage GetAuthChallenge(PipeMessage requestMessage)
        {
            // The payload must be non-null UTF-8 text holding the push notification; a null
            // payload makes Encoding.GetString throw ArgumentNullException.
            var requestString = Encoding.UTF8.GetString(requestMessage.Payload);
            var pushNotification = ChallengeHelper.ParsePushNotification(requestString);

            // The hardware service is turned off before GetInstance is called, and the
            // authenticator is picked by the notification's user account.
            MfaSecurID.DisableHardwareService();
            var authenticator = MfaSecurID.GetInstance().GetAuthenticator(pushNotification.UserAccount);
            var task = authenticator.GetAuthMethod<ChallengeAuthMethod>().GetAuthChallenge(pushNotification.RefId);
            // Blocks until the challenge arrives; a failed task surfaces here as an
            // AggregateException, which ProcessRequest passes on to its caller.
            task.Wait();
            var authChallenge = task.Result;

            // A null list of display codes becomes an empty array, so the response carries an
            // empty list rather than null.
            string[] confirmCodes = new string[0];
            if (authChallenge.confirmationDisplayCodes != null)
            {
                confirmCodes = authChallenge.confirmationDisplayCodes;
            }

            var serializableAuthChallenge = new SerializableAuthChallenge
            {
                RefId = authChallenge.RefId,
                ApplicationName = authChallenge.ApplicationName,
                ConfirmCode = authChallenge.ConfirmCode,
                ConfirmMethod = authChallenge.confirmationMethod,
                ConfirmCodes = confirmCodes.ToList(),
                AuthChallengeType = authChallenge.AuthChallengeType,
                Actionable = authChallenge.Actionable,
                StoredNotification = authChallenge.StoredNotification
            };

            
      // Recording to the database is best effort: any exception in this block is written to the
      // console and the challenge response is still returned.
      try{
        /*Client db operation starts from here */
        SecurIDAccessClientDb securIDAccessClientDb = new SecurIDAccessClientDb();
        NotificationModel notificationDetails = new NotificationModel();

        var attribute = authChallenge.AuthChallengeType;

        // Types other than UPRequired and UVRequired leave ChallangeType at its default value.
        if(attribute == AuthChallengeType.UPRequired){
          notificationDetails.ChallangeType = 1;
        }
        else if(attribute == AuthChallengeType.UVRequired){
          notificationDetails.ChallangeType = 2;
        }
        
        notificationDetails.RefID = authChallenge.RefId;
        notificationDetails.Tenant = authChallenge.StoredNotification.TenantId;
        notificationDetails.UserId = authChallenge.StoredNotification.UserId;
        notificationDetails.Timestamp = DateTime.UtcNow;
        notificationDetails.AppName = authChallenge.ApplicationName;
        notificationDetails.ConfirmCode = authChallenge.ConfirmCode;
        // Stored as a name string through EnumToString, while the JSON response keeps the enum
        // value itself.
        notificationDetails.ConfirmMethod = EnumToString(authChallenge.confirmationMethod);

               // Display codes are flattened into one comma-separated column, so ["12","34"]
               // becomes "12,34"; null becomes an empty string.
               if(authChallenge.confirmationDisplayCodes != null)
               {
                  notificationDetails.ConfirmCodes = string.Join(",", authChallenge.confirmationDisplayCodes);
               }
               else
               {
                  notificationDetails.ConfirmCodes = string.Empty; 
               }
                 
       notificationDetails.Factor = authChallenge.StoredNotification.Factor;
       notificationDetails.Token = authChallenge.StoredNotification.Token;
       notificationDetails.SdkId = authChallenge.StoredNotification.SdkId;
       notificationDetails.UserEmail  = pushNotification.UserAccount.Email;

       securIDAccessClientDb.AddOrUpdateNotifications(notificationDetails);

   
        }
        catch(Exception exception){
          Console.WriteLine("Caught exception while adding data to db. " + exception.Message);
        }
        

            // The response is built from the serializable copy, so the database outcome does not
            // change what the caller receives.
            var jsonResponse = JsonConvert.SerializeObject(serializableAuthChallenge);

            return new PipeMessage
            {
                Command = requestMessage.Command,
                Payload = Encoding.UTF8.GetBytes(jsonResponse)
            };
        }

        /// <summary>
        /// Builds a notification service from the SDK process logger's log-file path and blocks
        /// until renewal finishes. It answers with the same command and a null payload as the
        /// acknowledgement.
        /// </summary>
        internal static PipeMessage RenewPushNotificationChannel(PipeMessage requestMessage)
        {
            new NotificationService(new MfaSecurIDService(new PrivoDorLoggerFactory().GetLoggerForSdkProcess().GetLogFilePath()), true)
                .RenewPushNotificationChannelAsync()
                .Wait();

            return new PipeMessage
            {
                Command = requestMessage.Command,
                Payload = null
            };
        }
    }
}
