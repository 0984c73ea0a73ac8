/*
 * Receives push notifications for sign-in challenges, keeps each challenge with a countdown, and
 * either prompts in the app or acts on toast buttons. On construction it opens a local client
 * database, builds a channel manager and a notification queue on top of it, and starts a
 * background task that tries to open the push channel. A raw push is parsed and its challenge
 * fetched. The challenge is then stored in an in-memory dictionary keyed by reference id and in
 * the queue, and the response screen is shown. Toast activations either answer the challenge
 * directly or publish a message that replays queued notifications with the clicked one first.
 * Channel URI changes are sent to every authenticator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Networking.PushNotifications;

using PrivoDor.Core.Events;
using PrivoDor.Core.Lang;
using PrivoDor.Core.Models;
using PrivoDor.Core.Singleton_Instances;
using PrivoDor.Core.Utilities;
using PrivoDor.Core.ViewModels;
using PrivoDor.Policies;
using PrivoDor.Storage.DataAccess.DataServices;
using PrivoDor.Storage.DataAccess.Models;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using PrivoDor.Logging;
using EVREREN.SecurID;
using EVREREN.SecurID.CloudServices.Models;
using MvvmCross.Plugin.Messenger;
using PrivoDor.Core.Navigation_Parameters;
using System.Diagnostics;

namespace PrivoDor.Core.Services
{
    public class NotificationService : INotificationService
    {
        #region Properties

        private IMfaSecurIDService MfaSecurIDService { get; }

        private IMvxNavigationService NavigationService { get; }

        /// <summary>
        /// Set by PushNotificationChannelManagementInitialize, which both constructors call before
        /// IsPushNotificationChannelOpen is first read; reading that property while this is null
        /// would throw.
        /// </summary>
        private PushNotificationChannelManagement _pushNotificationChannelManagement = null;

        public bool IsPushNotificationChannelOpen
        {
            get
            {
                return _pushNotificationChannelManagement.IsPushNotificationChannelOpen;
            }
        }

        public OtpAuthPinProtectionToken OtpAuthProtectionToken
        {
            get
            {
                // Expiry is checked lazily on read. Once UtcNow reaches ExpirationTime the field
                // is cleared, so this read and every later one return null until a new token is
                // set. The setter does no check, so a token that is already expired reads back as
                // null.
                if (_otpAuthProtectionToken is not null && DateTime.UtcNow >= _otpAuthProtectionToken.ExpirationTime)
                {
                    _otpAuthProtectionToken = null;
                }
                return _otpAuthProtectionToken;
            }

            set
            {
                _otpAuthProtectionToken = value;
            }
        }

        #endregion Properties

        /// <summary>
        /// Created and initialized in each constructor and then handed to both the channel manager
        /// and the notification queue, so all three work on the same database object.
        /// </summary>
        private readonly SecurIDAccessClientDb _securIDClientDb;
        private IPrivoDorLogger _logger = new PrivoDorLoggerFactory().GetLogger();
        private OtpAuthPinProtectionToken _otpAuthProtectionToken;
        private NotificationQueue _NotificationQueue;
        /// <summary>
        /// Keyed by challenge RefId. Each wrapper holds the challenge, a second count and a
        /// Timestamp. The Timestamp stays null until UpdateSecondsRemainingRefId stamps it, and
        /// that stamp decides how GetSecondsRemainingRefId computes its result.
        /// </summary>
        private ConcurrentDictionary<string, AuthChallangeAndTimerWrapper> _AuthChallengeObjects = new ConcurrentDictionary<string, AuthChallangeAndTimerWrapper>();

        #region IMvxLifetime

        /// <summary>
        /// The database must be initialized before PushNotificationChannelManagementInitialize,
        /// because the channel manager and the queue are built from it. This constructor also
        /// subscribes to NotificationInDBMessage, which is what drives OnNewNotificationInDB.
        /// </summary>
        public NotificationService(IMfaSecurIDService mfaSecurIDService, IMvxNavigationService navigationService, IPrivoDorLogger logger)
        {
            MfaSecurIDService = mfaSecurIDService;
            NavigationService = navigationService;
            // The service logs through the logger it is given; without one it keeps its own.
            _logger = logger ?? _logger;
            using PrivoDorLogContext log = new PrivoDorLogContext(_logger, "NotificationService", "NotificationService ctor");

            _securIDClientDb = new SecurIDAccessClientDb();
            _securIDClientDb.Initialize();

            //Initialize PushNotificationChannelManagement
            PushNotificationChannelManagementInitialize();
            // The token is kept in a field so the messenger subscription lives as long as the
            // service. MvvmCross subscriptions are weakly held by default, so dropping the token
            // can let the handler be discarded.
            IMvxMessenger _MsgPublisher = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _NotificationInDBToken = _MsgPublisher.Subscribe<NotificationInDBMessage>(OnNewNotificationInDB);
            // The channel opens on a background task, so this line reports whatever state exists
            // at this moment, often before the first attempt finishes.
            _logger.LogInfo($"Push notification channel is now open = {IsPushNotificationChannelOpen}");
        }

        /// <summary>
        /// Leaves NavigationService null, keeps the default logger and does not subscribe to
        /// NotificationInDBMessage. As a result, OnPushNotificationReceived does not cancel the
        /// default toast or navigate, and queued notifications are never replayed through messages
        /// on this instance.
        /// </summary>
        public NotificationService(IMfaSecurIDService mfaSecurIDService, bool IsFiredFromBackgroundTask)
        {
            MfaSecurIDService = mfaSecurIDService;
            using PrivoDorLogContext log = new PrivoDorLogContext(_logger, "NotificationService", "NotificationService ctor");

            _securIDClientDb = new SecurIDAccessClientDb();
            _securIDClientDb.Initialize();

            //Initialize PushNotificationChannelManagement
            PushNotificationChannelManagementInitialize();
            _logger.LogInfo($"Push notification channel is now open = {IsPushNotificationChannelOpen}");
        }

        public void AddAuthChallangeAndSecondsRemaining(String RefId, AuthChallenge ac, int secondsRemaining)
        {
            using PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "AddAuthChallangeAndSecondsRemaining");
            log.LogInfo($"Storing Auth Challenge Data Approve Notif with RefID: {RefId}, Seconds Remaining: {secondsRemaining}");
            // TryAdd keeps an existing entry: if RefId is already present, the new challenge and
            // seconds are dropped without notice. A null RefId makes ConcurrentDictionary throw
            // ArgumentNullException.
            _AuthChallengeObjects.TryAdd(RefId, new AuthChallangeAndTimerWrapper()
            {
                AuthChallenge = ac,
                SecondsRemaining = secondsRemaining
            });
        }

        /// <summary>
        /// With Remove true the entry is taken out and its challenge returned. With Remove false it
        /// is only read. An unknown RefId gives null in both cases.
        /// </summary>
        public AuthChallenge GetAuthChallangeForRefId(String RefId, bool Remove = false)
        {
            AuthChallenge outAuthChallenge = null;
            if (Remove)
            {
                var out_ac_wrapper = new AuthChallangeAndTimerWrapper();
                // On a miss, Remove sets the out value to null, replacing the placeholder created
                // above, which is why the null check follows.
                _AuthChallengeObjects.Remove(RefId, out out_ac_wrapper);
                if (out_ac_wrapper is not null)
                {
                    outAuthChallenge = out_ac_wrapper.AuthChallenge;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                AuthChallangeAndTimerWrapper out_ac_wrapper = null;
                if (_AuthChallengeObjects.TryGetValue(RefId, out out_ac_wrapper))
                {
                    outAuthChallenge = out_ac_wrapper.AuthChallenge;
                }
            }
            return outAuthChallenge;
        }

        #endregion IMvxLifetime

        /// <summary>
        /// Builds the manager and the queue and then returns without awaiting the opening task. The
        /// constructor therefore finishes before the channel is known to be open.
        /// </summary>
        void PushNotificationChannelManagementInitialize()
        {
            using var log = new PrivoDorLogContext(_logger, "NotificationService", "NotificationService ctor");
            _pushNotificationChannelManagement = new PushNotificationChannelManagement(_logger, _securIDClientDb);
            _NotificationQueue = new NotificationQueue(_logger, _securIDClientDb);
            _logger.LogInfo("Created PushNotificationChannelManagement object.");

            // Trace when the channel never opens: attempt 1 runs immediately. With i=0 the loop
            // checks, waits 10 s, checks again, then makes attempt 2. With i=1 it does the same
            // and makes attempt 3, then gives up. That is at most three attempts over about 20
            // seconds, stopping as soon as a check finds the channel open.
            Task.Run(async () => // Queue Retry Approach for Opening button Later 
             {
                 log.LogInfo("Calling OpenPushNotificationChannelIfNecessaryAsync.");
                 await OpenPushNotificationChannelIfNecessaryAsync(OnPushNotificationReceived);
                 for (int i = 0; i < 2; i++)
                 {
                     if (IsPushNotificationChannelOpen)  //try to open 2 more times
                     {
                         log.LogInfo($"Notification channel is opened after {i} tries.");
                         return;
                     }
                     await Task.Delay(TimeSpan.FromSeconds(10));
                     if (IsPushNotificationChannelOpen)
                     {
                         return;
                     }
                     log.LogInfo($"Trying to open notification channel if necessary try # {i}.");
                     await OpenPushNotificationChannelIfNecessaryAsync(OnPushNotificationReceived);
                 }
                 return;
             });
            _logger.LogInfo($"Push notification channel is now open = {IsPushNotificationChannelOpen}");
        }

        /// <summary>
        /// Unpacks the tuple as Item1 = RefId, Item2 = challenge, Item3 = seconds, with the same
        /// keep-first behaviour as the three-argument overload.
        /// </summary>
        public void AddAuthChallengeAndSecondsRemaining((string, AuthChallenge, int) refIdAuthChallengeAndSecondsRemaining)
        {
            AddAuthChallangeAndSecondsRemaining(refIdAuthChallengeAndSecondsRemaining.Item1, refIdAuthChallengeAndSecondsRemaining.Item2, refIdAuthChallengeAndSecondsRemaining.Item3);
        }

        /// <summary>
        /// Returns -1 for an unknown RefId. If the entry has never been stamped, it returns the
        /// stored count unchanged.
        /// </summary>
        public int GetSecondsRemainingRefId(String RefId)
        {
            using PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "GetSecondsRemainingRefId");
            if (_AuthChallengeObjects.ContainsKey(RefId))
            {
                if (_AuthChallengeObjects[RefId].Timestamp is null)
                {
                    return _AuthChallengeObjects[RefId].SecondsRemaining;
                }
                var countSeconds = _AuthChallengeObjects[RefId].SecondsRemaining;
                var diffTimeSeconds = DateTime.UtcNow - _AuthChallengeObjects[RefId].Timestamp.Value;
                log.LogInfo($"Seconds Remaining: {countSeconds}");
                // Elapsed time is truncated to whole seconds. Example: a count of 60 stamped at T
                // and read at T+25.7 s gives 60 - 25 = 35. The result keeps falling below zero
                // after expiry, so 60 read at T+75 s gives -15.
                var remainingSeconds = countSeconds - (int)diffTimeSeconds.TotalSeconds;
                log.LogInfo($"Returning Seconds Remaining: {remainingSeconds}");
                return remainingSeconds;
            }
            else
            {
                _logger.LogDebug("GetSecondsRemainingRefId Investigate why are we here...");
            }
            return -1;//failed;
        }

        /// <summary>
        /// Replaces the wrapper rather than editing it, keeping the same challenge but setting a
        /// new count and stamping the current time. GetSecondsRemainingRefId then counts down from
        /// this moment. An unknown refId stores nothing and is only logged.
        /// </summary>
        public void UpdateSecondsRemainingRefId(String refId, int countSeconds)
        {
            using PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType(), "UpdateSecondsRemainingRefId");
            if (_AuthChallengeObjects.ContainsKey(refId))
            {
                var acToFind = GetAuthChallangeForRefId(refId);
                _AuthChallengeObjects[refId] = new AuthChallangeAndTimerWrapper()
                {
                    AuthChallenge = acToFind,
                    SecondsRemaining = countSeconds,
                    Timestamp = DateTime.UtcNow
                };
                log.LogInfo($"_AuthChallengeObjects[refId].AuthChallenge: {_AuthChallengeObjects[refId].AuthChallenge}");
                log.LogInfo($"_AuthChallengeObjects[refId].SecondsRemaining: {_AuthChallengeObjects[refId].SecondsRemaining}");
                log.LogInfo($"_AuthChallengeObjects[refId].Timestamp: {_AuthChallengeObjects[refId].Timestamp}");
            }
            else
            {
                log.LogDebug("SetAuthChallangeForRefId Investigate why are we here...");
            }
        }

        #region Notifications

        /// <summary>
        /// Opens the push notification channel asynchronously.
        /// </summary>
        public void OpenPushNotificationChannelIfNecessary()
        {
            // Runs the same three-attempt, 10-second-spaced retry as initialization, without
            // awaiting it. Callers return at once and must poll IsPushNotificationChannelOpen to
            // learn the outcome.
            Task.Run(async () => // Queue Retry Approach for Opening button Later 
            {
                await OpenPushNotificationChannelIfNecessaryAsync(OnPushNotificationReceived);
                for (var i = 0; i < 2; i++)
                {
                    if (IsPushNotificationChannelOpen)  //try to open 2 more times
                    {
                        return;
                    }
                    await Task.Delay(TimeSpan.FromSeconds(10));
                    if (IsPushNotificationChannelOpen)
                    {
                        return;
                    }
                    await OpenPushNotificationChannelIfNecessaryAsync(OnPushNotificationReceived);
                }
                return;
            });
        }

        public async Task OpenPushNotificationChannelIfNecessaryAsync(Action<PushNotificationChannel, PushNotificationReceivedEventArgs> onPushNotificationReceivedCallback)
        {
            // Passes OnPushNotificationChannelUriChanged so that any new channel URI is sent to
            // the authenticators. The caller's callback handles the pushes that arrive.
            await _pushNotificationChannelManagement.OpenPushNotificationChannelIfNecessaryAsync(OnPushNotificationChannelUriChanged, onPushNotificationReceivedCallback);
        }

        /// <summary>
        /// Renew the push notification channel asynchronously.
        /// </summary>
        public async Task RenewPushNotificationChannelAsync()
        {
            MfaSecurIDService.Logger.LogVerbose("RenewPushNotificationChannelAsync");

            // Renewal uses the same URI handler, so a renewed URI also reaches every
            // authenticator.
            await _pushNotificationChannelManagement.RenewPushNotificationChannelAsync(OnPushNotificationChannelUriChanged);
        }

        /// <summary>
        /// For all of the existing authenticators, update its push token.
        /// </summary>
        /// <param name="uri">The channel uri for the authenticator.</param>
        private async Task OnPushNotificationChannelUriChanged(string uri)
        {
            MfaSecurIDService.Logger.LogVerbose("OnPushNotificationChannelUriChanged: " + uri);

            //update each authenticator with the channel uri
            var updatePushTokenRequest = new UpdatePushTokenRequest(uri);
            // One request object carries the URI for all authenticators. They are updated one
            // after another, and a non-Success status is only logged before moving on to the next
            // authenticator, with no retry.
            var mfaAuthenticators = MfaSecurIDService.GetAuthenticators<MfaAuthenticator>();
            foreach (var mfaAuthenticator in mfaAuthenticators)
            {
                MfaSecurIDService.Logger.LogVerbose("UpdateAuthenticator: " + mfaAuthenticator.FriendlyName);
                MfaStatus mfaStatus = await MfaSecurIDService.UpdateAuthenticator(mfaAuthenticator, updatePushTokenRequest);
                if (mfaStatus != MfaStatus.Success)
                {
                    MfaSecurIDService.Logger.LogVerbose($"Error updating authenticator: {mfaStatus}");
                }
            }
        }

        /// <summary>
        /// Processes the request when the channel received a push notification.
        /// </summary>
        /// <param name="sender">The push notification channel.</param>
        /// <param name="args">The push notification arguments.</param>
        private async void OnPushNotificationReceived(PushNotificationChannel sender, PushNotificationReceivedEventArgs args)
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), "OnPushNotificationReceived");
            
            if (SingletonDs100FirmwareUpdateInfo.Instance.IsFirmwareUpgradeInProgress)
            {
                log.LogError("Notification Recieved, but Firmware Upgrade is in Progress, hence ignoring it.");
                return;
            }

            [DllImport("user32.dll")]
            static extern bool IsIconic(IntPtr hWnd);

            //check if app is minimized or not
            var hWnd = Process.GetCurrentProcess().MainWindowHandle;
            // Returns before anything is stored or cancelled, so the system toast is shown. This
            // path adds no entry to the dictionary or the queue.
            if (IsIconic(hWnd))
            {
                log.LogInfo("The app is minimized. The toast notification will be shown.");
                return;
            }
            else
            {
                log.LogInfo("The app is open. Show the approve notification in the app.");
            }

            // Pushes that are not raw end here with no action, and their default toast is left as
            // it is.
            if (args.NotificationType == PushNotificationType.Raw) //Only continue processing if the notification type is raw
            {
                try
                {
                    // When in-app prompts can be shown, the default toast is cancelled before parsing. If parsing or fetching the
                    // challenge throws afterwards, no toast and no in-app prompt are shown.
                    args.Cancel = NavigationService is not null; //To cancel the default toast notification.

                    // The push gives the user account and RefId. The account selects the
                    // authenticator, and its challenge method fetches the full challenge for that
                    // RefId.
                    var pushNotification = ChallengeHelper.ParsePushNotification(args.RawNotification.Content);
                    var mfaAuthenticator = MfaSecurIDService.GetAuthenticator(pushNotification.UserAccount);
                    var challengeAuthMethod = mfaAuthenticator.GetAuthMethod<ChallengeAuthMethod>();

                    var authChallenge = await challengeAuthMethod.GetAuthChallenge(pushNotification.RefId);


                    if (authChallenge is not null)
                    {
                        //Store's Push Notificaton info in DB
                        AddAuthChallangeAndSecondsRemaining(authChallenge.RefId, authChallenge, 60); //store authchallenge to singleton.
                        _NotificationQueue.AddNotification(mfaAuthenticator.UserAccount.Email, mfaAuthenticator.UserAccount.TenantAlias, authChallenge);

                        // The challenge is already stored and queued at this point. Only the
                        // prompt is skipped, so a later replay through OnNewNotificationInDB can
                        // still show it.
                        if (SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress)
                        {
                            log.LogInfo("Currently can not process notifications, application is importing credentials");
                            return;
                        }

                        //Display only for VerificationCode based (17 digit) notifications OR biometric based notifications on the device.
                        if (authChallenge.AuthChallengeType == AuthChallengeType.UPRequired || authChallenge.AuthChallengeType == AuthChallengeType.UVRequired)
                        {
                            var respondToAuthChallengeViewModelParameter = new RespondToAuthChallengeViewModelParameter()
                            {
                                ChallengeAuthMethod = challengeAuthMethod,
                                AuthChallenge = authChallenge,
                                AuthenticatorUniqueId = mfaAuthenticator.UniqueId,
                            };

                            log.LogInfo($"Showing notification for {mfaAuthenticator.UserAccount.Email} and {mfaAuthenticator.UserAccount.TenantAlias}"); //Print the user info
                            if (NavigationService is not null)
                                await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(respondToAuthChallengeViewModelParameter);
                        }
                    }
                    else
                    {
                        log.LogError("Failed to retrieve AuthChallange for RefId");
                    }
                }
                catch (Exception ex)
                {
                    log.LogError("OnPushNotificationReceived encountered exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Process triggered notification
        /// </summary>
        private async Task ProcessOnNotification(MfaAuthenticator mfaAuthenticator, AuthChallenge authChallenge, string tenant)
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), "ProcessOnNotification");
            try
            {
                var challengeAuthMethod = mfaAuthenticator.GetAuthMethod<ChallengeAuthMethod>();

                if (authChallenge is not null)
                {
                    //Store's Push Notificaton info in DB

                    AddAuthChallangeAndSecondsRemaining(authChallenge.RefId, authChallenge, 60); //store authchallenge to singleton.
                    _NotificationQueue.AddNotification(mfaAuthenticator.UserAccount.Email, tenant, authChallenge);


                    log.LogInfo($"Current State of SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress:" +
                        $" {SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress}");

                    if (SingletonSoftwareCredentialsImportIsInProgress.Instance.IsSingletonSoftwareCredentialsImportIsInProgress)
                    {
                        log.LogInfo("Currently can not process notifications, application is importing credentials");
                        return;
                    }

                    //Display only for VerificationCode based (17 digit) notifications OR biometric based notifications on the device.
                    if (authChallenge.AuthChallengeType == AuthChallengeType.UPRequired || authChallenge.AuthChallengeType == AuthChallengeType.UVRequired)
                    {
                        var respondToAuthChallengeViewModelParameter = new RespondToAuthChallengeViewModelParameter()
                        {
                            ChallengeAuthMethod = challengeAuthMethod,
                            AuthChallenge = authChallenge,
                            AuthenticatorUniqueId = mfaAuthenticator.UniqueId,
                        };

                        log.LogInfo($"Showing notification for {mfaAuthenticator.UserAccount.Email} and {mfaAuthenticator.UserAccount.TenantAlias}"); //Print the user info
                        await NavigationService.Navigate<MfaAuthenticatorsViewModel, BaseMfaAuthViewModelParam>(respondToAuthChallengeViewModelParameter);
                    }
                }
                else
                {
                    log.LogError("Failed to retrieve AuthChallange for RefId " + authChallenge.RefId);
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged; the exception message is not.
                log.LogError("Exception occured during Processing Notification: " + ex.StackTrace);
            }
        }

        public string GetCurrentPushNotificatonUri()
        {
            // Reads the channel record saved in the client database, not the live state of the
            // channel.
            return _securIDClientDb.GetPushNotificationChannel().Uri;
        }
        #endregion Notifications

        private MvxSubscriptionToken _NotificationInDBToken = null;

        public void RemoveNotification(String RefId)
        {
            // Clears the notification from the persisted queue and then from the in-memory
            // dictionary. The removed challenge is discarded.
            _NotificationQueue.RemoveNotification(RefId);
            GetAuthChallangeForRefId(RefId, true);
        }

        public List<Notification> GetPendingNotifications(bool bRemoveExpired)
        {
            // The as cast yields null if the queue returns an IList that is not a
            // List<Notification>.
            return _NotificationQueue.GetNotifications(true) as List<Notification>;
        }

        private void OnNewNotificationInDB(NotificationInDBMessage obj)
        {
            // If a toast prompt was clicked and its model is known, the matching record is moved
            // to the front so it is processed and navigated first. If the flag is set but no model
            // was recorded, the flag is cleared. When a model is present, the flag stays set.
            IList<Notification> notifications = _NotificationQueue.GetNotifications(false);
            if (SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked)
            {
                var notifModel = SingletonToastNotificationManageInfo.Instance.NotificationModelClicked;
                if (notifModel is not null)
                {
                    // Example: the list [A, B, C] with C clicked becomes [C, A, B]. If no record
                    // has the clicked RefID, the order is unchanged.
                    Notification notifTopFromDb = notifications.FirstOrDefault(x => x.RefID == notifModel.RefID);
                    if (notifTopFromDb is not null)
                    {
                        notifications.Remove(notifTopFromDb);
                        notifications.Insert(0, notifTopFromDb);
                    }
                }
                else
                {
                    SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = false;
                }
            }
            foreach (var notif in notifications)
            {
                // Records without a UserId are skipped.
                if (!string.IsNullOrEmpty(notif.UserId))
                {
                    var authenticator = this.MfaSecurIDService.GetAuthenticatorByUserId(notif.UserId);
                    var challengeAuthMethod = authenticator.GetAuthMethod<ChallengeAuthMethod>();
                    // Rebuilds the challenge from the stored fields. ConfirmMethod maps to
                    // ConfirmCodeMethod and Tenant maps to TenantId.
                    var authChallenge = new AuthChallenge(new StoredNotification { UserId = notif.UserId, AppName =  notif.AppName, ConfirmCode = notif.ConfirmCode, ConfirmCodes = notif.ConfirmCodes, ConfirmCodeMethod = notif.ConfirmMethod, Factor = notif.Factor, RefId = notif.RefID, SdkId = notif.SdkId, TenantId = notif.Tenant, Token = notif.Token });
                    // Calls are started in list order without awaiting, so the loop finishes
                    // before their navigations complete.
                    ProcessOnNotification(authenticator, authChallenge, notif.Tenant);
                }
            }
        }

        /// <summary>
        /// The argument is JSON for NotificationActionArgs, carrying an action and a serialized
        /// stored notification. Any failure, including bad JSON or a missing field, ends in the
        /// catch and is logged by message only.
        /// </summary>
        public async void ProcessToastActivation(string toastActivation)
        {
            using var log = new PrivoDorLogContext(_logger, GetType(), "ProcessToastActivation");
            try
            {
                var data = JsonConvert.DeserializeObject<NotificationActionArgs>(toastActivation);

                var sc = data.SerializableAuthChallenge.StoredNotification;
                MfaAuthenticator authenticator = null;
                // Linear scan: the first authenticator whose UserUuid equals the notification's
                // UserId is used.
                foreach (var au in MfaSecurIDService.GetAuthenticators<MfaAuthenticator>())
                {
                    if (au.UserAccount.UserUuid == sc.UserId)
                    {
                        authenticator = au;
                        break;
                    }
                }

                if (authenticator is null)
                {
                    log.LogError("The authenticator token was not found for this notification !!!");
                    return;
                }

                ChallengeAuthMethod challengeAuthMethod = null;
                
                challengeAuthMethod = authenticator.GetAuthMethod<ChallengeAuthMethod>();
                
                AuthChallenge authChallenge = null;
                authChallenge = new AuthChallenge(sc);
                log.LogInfo($"Action Perfomed on Toast Notification: {data.Action}");
                switch (data.Action)
                {
                    case ToastAction.Approve:
                        // Wait blocks the calling thread until the response is sent and the record
                        // is removed from the queue. A failure inside surfaces as an
                        // AggregateException in the catch. Only the queue record is removed here;
                        // the dictionary entry stays.
                        Task.Run(async () =>
                        {
                            await challengeAuthMethod.RespondToAuthChallenge(authChallenge, AuthChallengeResponse.Approve);
                            _NotificationQueue.RemoveNotification(sc.RefId);
                        }).Wait();
                        break;

                    case ToastAction.Deny:
                        Task.Run(async () =>
                        {
                            await challengeAuthMethod.RespondToAuthChallenge(authChallenge, AuthChallengeResponse.Deny);
                            _NotificationQueue.RemoveNotification(sc.RefId);
                        }).Wait();
                        break;

                    case ToastAction.PromptApprove:
                    case ToastAction.PromptBiometric:
                        // The flag and the clicked model are read by OnNewNotificationInDB.
                        // Publishing the message below triggers that handler on each subscribed
                        // instance, which replays the queue with this notification first. Actions
                        // without a case are logged above and then do nothing.
                        SingletonToastNotificationManageInfo.Instance.IsToastApproveOrBioActionClicked = true;
                        var notifModel = _NotificationQueue.GetNotificationModelByRefId(sc.RefId);
                        if (notifModel is not null)
                        {
                            SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = notifModel;
                        }
                        else
                        {
                            SingletonToastNotificationManageInfo.Instance.NotificationModelClicked = null;
                        }

                        IMvxMessenger _MsgPublisher = Mvx.IoCProvider.Resolve<IMvxMessenger>();
                        var nMsg = new NotificationInDBMessage(this);
                        _MsgPublisher.Publish(nMsg);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.LogError($"Caught exception : " + ex.Message);
            }
        }
    }
}
