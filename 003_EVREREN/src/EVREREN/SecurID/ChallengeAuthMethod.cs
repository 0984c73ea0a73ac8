/*
 * Drives challenge/response verification for one MFA authenticator through the user service.
 * GetAuthChallenges and GetAuthChallenge fetch stored notifications from the server and wrap each
 * one as an AuthChallenge. RespondToAuthChallenge then sends the user's answer back for one of
 * those challenges. Every server call uses the authenticator model captured at construction.
 */
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Interfaces;
using EVREREN.SecurID.Cryptography;
using EVREREN.SecurID.Logging;
using EVREREN.SecurID.DataAccess.Models;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using EVREREN.SecurID.IxbeTra;
using EVREREN.SecurID.CloudServices.Models;

namespace EVREREN.SecurID
{
    public class ChallengeAuthMethod : AuthMethod
    {
        private readonly MfaAuthenticatorModel _mfaAuthenticatorModel;
        private readonly IUserService _userService;
        internal ChallengeAuthMethod(ChallengeAuthMethodModel challengeAuthMethod, MfaAuthenticatorModel mfaAuthenticatorModel, ILoggerFactory loggerFactory, IUserService userService)
            : base(challengeAuthMethod, loggerFactory)
        {
            // Both dependencies are checked here, so later calls can use them without null checks.
            _mfaAuthenticatorModel = mfaAuthenticatorModel ?? throw new ArgumentNullException(nameof(mfaAuthenticatorModel));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        /// <summary>
        /// Verify using challenge/response
        /// </summary>
        /// <param name="challenge">The challenge</param>
        /// <param name="response">User accept / decline / cancel </param>
        public Task<MfaStatus> RespondToAuthChallenge(AuthChallenge challenge, AuthChallengeResponse response, CancellationToken cancellationToken = default(CancellationToken))
        {
            using (LogContext logContext = new LogContext(Logger, typeof(ChallengeAuthMethod), nameof(RespondToAuthChallenge)))
            {
                // A null challenge comes back as a faulted task instead of a thrown exception.
                if (challenge == null)
                {
                    return Task.FromException<MfaStatus>(new ArgumentNullException(nameof(challenge)));
                }

                // Deny maps to Fail and Approve to Success. Cancel and any undefined enum value
                // map to Cancel.
                VerificationStatus verificationStatus = VerificationStatus.Cancel;
                switch (response)
                {
                    case AuthChallengeResponse.Deny:
                        verificationStatus = VerificationStatus.Fail;
                        break;

                    case AuthChallengeResponse.Approve:
                        verificationStatus = VerificationStatus.Success;
                        break;

                    case AuthChallengeResponse.Cancel:
                    default:
                        verificationStatus = VerificationStatus.Cancel;
                        break;
                }

                // Stays Fail when the challenge type is neither of the two handled below, so such
                // a challenge gets the failure status without any server call.
                VerificationOperationStatus verificationOperationStatus = VerificationOperationStatus.Fail;

                return Task.Run(async () =>
                {
                    switch (challenge.AuthChallengeType)
                    {
                        case AuthChallengeType.UPRequired:
                            // Presence-only challenges go to the approve call and
                            // user-verification challenges go to the biometric call. Both receive
                            // the caller's cancellation token.
                            verificationOperationStatus = await _userService.VerifyApproveAsync(_mfaAuthenticatorModel, challenge.StoredNotification, verificationStatus, cancellationToken);
                            break;

                        case AuthChallengeType.UVRequired:
                            verificationOperationStatus = await _userService.VerifyBiometricAsync(_mfaAuthenticatorModel, challenge.StoredNotification, verificationStatus, cancellationToken);
                            break;
                    }

                    // The service's operation status is converted to the public MfaStatus by
                    // MfaSecurID.
                    return MfaSecurID.VerificationOperationStatusToMfaStatus(verificationOperationStatus);
                });
            }
        }

        /// <summary>
        /// Retrieve the server device's authentication challenges
        /// </summary>
        /// <returns> An array of authentication challenges </returns>
        public Task<AuthChallenge[]> GetAuthChallenges(CancellationToken cancellationToken = default(CancellationToken))
        {
            using (LogContext logContext = new LogContext(Logger, typeof(ChallengeAuthMethod), nameof(GetAuthChallenges)))
            {
                // Default result, so an empty array is returned unless the server reports that
                // notifications were received.
                RetrieveNotificationsOperationResult result = new RetrieveNotificationsOperationResult { Status = RetrieveNotificationsOperationStatus.NotificationsNotReceived };

                // The server fetch runs on the thread pool while the calling thread blocks on
                // Wait. A failure surfaces there as an AggregateException before any task is
                // returned.
                Task.Run(async () =>
                {
                    result = await _userService.RetrieveStoredNotificationsFromServerAsync(_mfaAuthenticatorModel, cancellationToken, null);
                }).Wait();

                // Runs only after the fetch has finished, so it just copies the stored
                // notifications into challenges.
                return Task.Run<AuthChallenge[]>(() =>
                {
                    List<AuthChallenge> challenges = new List<AuthChallenge>();

                    if (result.Status == RetrieveNotificationsOperationStatus.NotificationsReceived)
                    {
                        foreach (StoredNotification storedNotification in result.StoredNotifications)
                        {
                            challenges.Add(new AuthChallenge(storedNotification));
                        }
                    }

                    return challenges.ToArray();
                });
            }
        }

        public Task<AuthChallenge> GetAuthChallenge(string refId, CancellationToken cancellationToken = default (CancellationToken))
        {
            using (LogContext logContext = new LogContext(Logger, typeof(ChallengeAuthMethod), nameof(GetAuthChallenge)))
            {
                // Same flow as GetAuthChallenges, but the server call is narrowed by refId and the
                // result is a single challenge or null.
                RetrieveNotificationsOperationResult result = new RetrieveNotificationsOperationResult { Status = RetrieveNotificationsOperationStatus.NotificationsNotReceived };

                Task.Run(async () =>
                {
                    result = await _userService.RetrieveStoredNotificationsFromServerAsync(_mfaAuthenticatorModel, cancellationToken, refId);
                }).Wait();

                return Task.Run<AuthChallenge>(() =>
                {
                    AuthChallenge challenge = null;

                    if (result.Status == RetrieveNotificationsOperationStatus.NotificationsReceived)
                    {
                        // Only the first stored notification is used when the server reports any
                        // were received.
                        challenge = new AuthChallenge(result.StoredNotifications[0]);
                    }

                    return challenge;
                });
            }
        }
    }
}
