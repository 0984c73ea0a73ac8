/*
 * Keeps a queue of pending authentication challenge notifications in a database and serialises
 * every read and write through one named system mutex. A challenge passed to AddNotification
 * creates a record keyed by its RefId, or refreshes the existing record with that RefId. Stored
 * records are read back in three ways: GetNotifications lists them all, GetNotification fetches
 * and consumes one per tenant and user, and GetNotificationModelByRefId returns the raw record.
 * Expired records are deleted while they are read, and RemoveNotification deletes a record by
 * RefId. Every public path catches database exceptions and logs them instead of rethrowing.
 */
using EVREREN.SecurID;

using PrivoDor.Core.Utilities;
using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PrivoDor.Core.Services
{
    public class NotificationQueue
    {
        private readonly IPrivoDorLogger _logger;
        private readonly ISecurIDAccessClientDb _securIdDB;
        /// <summary>
        /// Because the mutex is named, it locks across all processes on the machine that open the
        /// same name, not just instances of this class. A Mutex belongs to the thread that acquires
        /// it, so each WaitOne here is paired with a ReleaseMutex on the same thread in a finally
        /// block.
        /// </summary>
        private readonly Mutex _notificationQueueMutex;

        public NotificationQueue(IPrivoDorLogger loggingService, ISecurIDAccessClientDb storageService)
        {
            _logger = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
            _securIdDB = storageService ?? throw new ArgumentNullException(nameof(storageService));
            _notificationQueueMutex = new Mutex(initiallyOwned: false, "OneClientNotificationQueueMutex");
        }

#nullable enable
        /// <summary>
        /// Argument checks run before the mutex is taken, so invalid input throws to the caller.
        /// Failures after the lock is taken are only logged, so the caller cannot tell whether the
        /// record was written.
        /// </summary>
        public void AddNotification(string userEmail, string? tenant, AuthChallenge authChallange)
        {
            using (var context = new PrivoDorLogContext(_logger, GetType()))
            {
                if (string.IsNullOrEmpty(userEmail))
                {
                    throw new ArgumentNullException(nameof(userEmail));
                }
                if (authChallange is null)
                {
                    throw new ArgumentNullException(nameof(authChallange));
                }

                // The lookup and the write run as one step under the lock, so two callers cannot
                // both create a record for the same RefId.
                _notificationQueueMutex.WaitOne();
                try
                {
                    context.LogInfo("Get Existing Notification From Database.");
                    var notification = _securIdDB.GetNotificationByRefId(authChallange.RefId);
                    if (notification is null)
                    {
                        context.LogInfo($"There is NO notification in DB with RefID: {authChallange.RefId}");
                        // A missing list of display codes is stored as an empty string, and a list
                        // such as ["12","34"] is stored as "12,34". GetNotifications splits this
                        // value on commas to rebuild the array.
                        string confirmCodes = string.Empty;
                        if (!(authChallange.confirmationDisplayCodes is null))
                        {
                            confirmCodes = string.Join(",", authChallange.confirmationDisplayCodes);
                        }
                        // The stored timestamp is the challenge time plus 60 seconds, so with the
                        // five-minute rule in HasNotificationExpired a challenge stamped at T is
                        // treated as expired after T plus 6 minutes.
                        notification = new PrivoDor.Storage.DataAccess.Models.NotificationModel
                        {
                            RefID = authChallange.RefId,
                            Timestamp = authChallange.Timestamp + TimeSpan.FromSeconds(60),
                            UserEmail = userEmail,
                            ChallangeType = authChallange.AuthChallengeType == AuthChallengeType.UPRequired ? 1 : 2,
                            Tenant = tenant,
                            ConfirmMethod = StringConversions.EnumToString(authChallange.confirmationMethod),
                            ConfirmCodes = confirmCodes
                        };
                    }
                    else
                    {
                        // On update only RefID, Timestamp and ChallangeType change, and the
                        // timestamp restarts at the current UTC time. Email, tenant and
                        // confirmation fields keep their stored values.
                        context.LogInfo($"Notification already present in DB, updating with RefID: {authChallange.RefId}");
                        notification.RefID = authChallange.RefId;
                        notification.Timestamp = DateTime.UtcNow;
                        // Same mapping as for a new entry: UPRequired becomes 1 and every other
                        // type becomes 2.
                        notification.ChallangeType = authChallange.AuthChallengeType == AuthChallengeType.UPRequired ? 1 : 2;
                    }

                    _securIdDB.AddOrUpdateNotifications(notification);
                    context.LogInfo("Successfully updated the DB.");
                }
                catch (Exception ex)
                {
                    context.LogError($"Exception thrown: {ex}");
                }
                finally
                {
                    _notificationQueueMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Returns every stored record as a Notification. When bRemoveExpired is true, expired
        /// records are deleted from the database instead of being returned. If an exception occurs
        /// during the loop, the records added before it are still returned.
        /// </summary>
        public IList<Notification> GetNotifications(bool bRemoveExpired = true)
        {
            using (var context = new PrivoDorLogContext(_logger, GetType()))
            {
                List<Notification> notifications = new();

                try
                {
                    _notificationQueueMutex.WaitOne();
                    var currentNotifications = _securIdDB.GetNotifications(false);
                    foreach (var notification in currentNotifications)
                    {
                        context.LogInfo($"Got Notification From DB with RefID: {notification.RefID}");
                        // An empty or null stored string gives an empty array, never null.
                        string[] confirmCodes = new string[0];
                        if (!string.IsNullOrEmpty(notification.ConfirmCodes))
                        {
                            confirmCodes = (notification.ConfirmCodes.Split(',')).ToArray();
                        }
                        var continueAuthenticationWindowSetting = new Notification
                        {
                            ChallangeType = notification.ChallangeType,
                            RefID = notification.RefID,
                            Tenant = notification.Tenant,
                            TimeStamp = notification.Timestamp,
                            UserEmail = notification.UserEmail,
                            AppName = notification.AppName,
                            ConfirmCode = notification.ConfirmCode,
                            ConfirmMethod = StringConversions.StringtoEnum(notification.ConfirmMethod),
                            ConfirmCodes = confirmCodes,
                            Factor = notification.Factor,
                            Token = notification.Token,
                            UserId = notification.UserId,
                            SdkId = notification.SdkId
                        };
                        // The non-short-circuit & means IsExpired is evaluated even when
                        // bRemoveExpired is false. In that case expired records are returned along
                        // with the valid ones.
                        if (continueAuthenticationWindowSetting.IsExpired() & bRemoveExpired)
                        {
                            context.LogInfo($"Notification Is Expired and need to remove it. RefID: {continueAuthenticationWindowSetting.RefID}");
                            _securIdDB.RemoveNotifications(notification);
                            context.LogInfo("Successfully removed notification from DB");
                        }
                        else
                        {
                            context.LogInfo("Valid Notification, hence adding to list of Notifications to display.");
                            notifications.Add(continueAuthenticationWindowSetting);
                        }
                    }
                }
                catch (Exception ex)
                {
                    context.LogError($"GetNotifications - Caught exception. {ex.Message}");
                }
                finally
                {
                    _notificationQueueMutex.ReleaseMutex();
                }

                // The count is logged after the lock is released, and it also covers the case
                // where the result is partial or empty after an exception.
                context.LogInfo($"Number of Notifications to process: {notifications.Count}");
                return notifications;
            }
        }
        /// <summary>
        /// Consumes the notification: the matching record is deleted as it is returned.
        /// </summary>
        public Notification GetNotification(string userUuid, string tenant, int notificationType)
        {
            return GetNotification(userUuid, tenant, notificationType, true);
        }

        /// <summary>
        /// Looks up the single record for the tenant and user, then checks its challenge type. A
        /// record of another type gives null and is left in place. An expired record is deleted and
        /// gives null. An exception gives null after a debug log.
        /// </summary>
        private Notification GetNotification(string userUuid, string tenant, int notificationType, bool removeNotification)
        {
            if (userUuid is null)
            {
                throw new ArgumentNullException(nameof(userUuid));
            }
            try
            {
                _notificationQueueMutex.WaitOne();
                var notification = _securIdDB.GetNotification(tenant, userUuid);
                if (notification is null || notification.ChallangeType != notificationType)
                {
                    return null;
                }

                if (HasNotificationExpired(notification))
                {
                    _securIdDB.RemoveNotifications(notification);
                    return null;
                }

                // Only email, tenant, challenge type, RefID and timestamp are copied. The
                // confirmation, token and other fields that GetNotifications fills are left at
                // their defaults here.
                var ret = new Notification();
                ret.UserEmail = notification.UserEmail;
                ret.Tenant = notification.Tenant;
                ret.ChallangeType = notification.ChallangeType;
                ret.RefID = notification.RefID;
                ret.TimeStamp = notification.Timestamp;
                // The copy is made before the delete, so the returned object stays valid after the
                // record is gone.
                if (removeNotification)
                {
                    _securIdDB.RemoveNotifications(notification);
                }

                return ret;
            }
            catch (Exception ex)
            {
                _logger.LogDebug($"Exception thrown: {ex}");
            }
            finally
            {
                _notificationQueueMutex.ReleaseMutex();
            }

            return null;
        }
#nullable disable
        private static bool HasNotificationExpired(Storage.DataAccess.Models.NotificationModel notification)
        {
            // The comparison is strict: a record whose timestamp is exactly five minutes old still
            // counts as live. It uses UtcNow, matching the UtcNow value written when an existing
            // record is updated.
            return DateTime.UtcNow > notification.Timestamp + TimeSpan.FromMinutes(5);
        }

        /// <summary>
        /// A RefId with no matching record is logged and otherwise ignored. Removing the same RefId
        /// twice has no further effect.
        /// </summary>
        internal void RemoveNotification(string refId)
        {
            using (var context = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    _notificationQueueMutex.WaitOne();
                    var notification = _securIdDB.GetNotificationByRefId(refId);
                    context.LogInfo($"Checking DB if notification is present with RefID: {refId}");
                    if (notification != null)
                    {
                        context.LogInfo($"Removing Notification from DB with RefID: {refId}");
                        _securIdDB.RemoveNotifications(notification);
                        context.LogInfo($"Successfully removed Notification from DB with RefID: {refId}");
                    }
                    else
                    {
                        context.LogInfo($"Notification with RefID: {refId} is NOT present in the DB.");
                    }
                }
                catch (Exception ex)
                {
                    context.LogDebug($"RemoveNotification - Exception thrown: {ex}");
                }
                finally
                {
                    _notificationQueueMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Unlike the other readers, this returns the database model itself without converting it
        /// and without checking whether it has expired.
        /// </summary>
        internal PrivoDor.Storage.DataAccess.Models.NotificationModel GetNotificationModelByRefId(string refId)
        {
            using (var context = new PrivoDorLogContext(_logger, GetType()))
            {
                try
                {
                    _notificationQueueMutex.WaitOne();
                    var notification = _securIdDB.GetNotificationByRefId(refId);
                    context.LogInfo($"Checking DB if notification is present with RefID: {refId}");
                    if (notification != null)
                    {
                        context.LogInfo($"Returning NotificationModel RefID: {refId}");
                    }
                    // The finally block still releases the mutex after this return. The method
                    // gives null when the record is missing or when the lookup throws.
                    return notification;
                }
                catch (Exception ex)
                {
                    context.LogDebug($"RemoveNotification - Exception thrown: {ex}");
                }
                finally
                {
                    _notificationQueueMutex.ReleaseMutex();
                }
                return null;
            }
        }
    }
}
