/*
 * Wraps a stored authenticator model, builds its auth methods as objects on request, and routes
 * update requests to handlers that change that model. UpdateAuthenticator picks a handler by the
 * request's runtime type name. The auth-method and push-token handlers edit the in-memory model
 * and send it to the cloud through the user service. Those handlers and the friendly-name handler
 * then reload the model from the local database by Id in a finally block, so the stored row, not
 * the edited copy, is what remains afterwards. Firmware updates are handed to the DS100 subclass
 * and get no reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EVREREN.SecurID.CloudServices;
using EVREREN.SecurID.CloudServices.Exceptions;
using EVREREN.SecurID.DataAccess;
using EVREREN.SecurID.DataAccess.Models;
using EVREREN.SecurID.Exceptions;
using EVREREN.SecurID.Logging;

namespace EVREREN.SecurID
{
    /// <summary>
    /// Class containing an MFA or an offline authenticator. Specifics of implementation are determined by inheriting classes.
    /// </summary>
    /// <seealso cref="EVREREN.SecurID.Logging.LoggableObject" />
    public abstract class Authenticator : LoggableObject
    {
        /// <summary>
        /// Local store: the source of the reloaded model after each update and the target of direct
        /// writes for name and push-token changes.
        /// </summary>
        private readonly ISecurIDDb _securIDDb;
        /// <summary>
        /// Sends factor and device-info changes to the cloud; the same instance is also handed to
        /// the auth method factory.
        /// </summary>
        private readonly CloudServices.Interfaces.IUserService _userService;
        /// <summary>
        /// Turns request specifications into auth method models in AddAuthMethodsAsync.
        /// </summary>
        private readonly CloudServices.Interfaces.IAuthenticatorFactory _authenticatorFactory;
        /// <summary>
        /// Created in the main constructor rather than passed in; GetAuthMethods uses it to turn
        /// each stored model into an AuthMethod.
        /// </summary>
        private readonly AuthMethodFactory _authMethodFactory;

        /// <summary>
        /// Gets or private sets the authenticator model.
        /// </summary>
        /// <value>
        /// The authenticator model.
        /// </value>
        internal AuthenticatorModel AuthenticatorModel { get; private set; }

        /// <summary>
        /// Gets the local database ID.
        /// </summary>
        /// <value>
        /// The Id.
        /// </value>
        internal virtual int Id => AuthenticatorModel.Id;

        /// <summary>
        /// Gets the unique identifier used to authenticate with the EVREREN Cloud Authentication Service.
        /// </summary>
        /// <value>
        /// The unique identifier.
        /// </value>
        public virtual string UniqueId => AuthenticatorModel.UniqueId;

        /// <summary>
        /// Gets the friendly name.
        /// </summary>
        /// <value>
        /// The friendly name.
        /// </value>
        public virtual string FriendlyName => AuthenticatorModel.FriendlyName;

        /// <summary>
        /// Private, and only GetAuthMethods takes it, so it serializes that enumeration and nothing
        /// else.
        /// </summary>
        private readonly object _lockObj = new object();

        /// <summary>
        /// Every argument except the logger factory is checked for null in declaration order, so
        /// the first null one is the one named in the ArgumentNullException.
        /// </summary>
        internal Authenticator(
            AuthenticatorModel authenticatorModel,
            ILoggerFactory loggerFactory,
            ISecurIDDb securIDDb,
            CloudServices.Interfaces.IUserService userService,
            CloudServices.Interfaces.IAuthenticatorFactory authenticatorFactory
            ) : base(loggerFactory)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                AuthenticatorModel = authenticatorModel ?? throw new ArgumentNullException(nameof(authenticatorModel));
                _securIDDb = securIDDb ?? throw new ArgumentNullException(nameof(securIDDb));
                _userService = userService ?? throw new ArgumentNullException(nameof(userService));
                _authenticatorFactory = authenticatorFactory ?? throw new ArgumentNullException(nameof(authenticatorFactory));
                // Shares this instance's logger factory and user service.
                _authMethodFactory = new AuthMethodFactory(LoggerFactory, userService);
            }
        }

        /// <summary>
        /// Sets up logging only; AuthenticatorModel and all the service fields are left null.
        /// </summary>
        internal Authenticator(ILoggerFactory loggerFactory) : base(loggerFactory)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
            }
        }

        /// <summary>
        /// Gets the auth methods associated with an authenticator.
        /// </summary>
        /// <returns>
        /// </returns>
        public virtual AuthMethod[] GetAuthMethods()
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                lock (_lockObj)
                {

                    // The factory is called again for every model on each call, and an
                    // authenticator with no auth methods yields an empty array.
                    var authMethods = new List<AuthMethod>();
                    foreach (var model in AuthenticatorModel.AuthMethods)
                    {
                        authMethods.Add(this._authMethodFactory.CreateAuthMethod(model, AuthenticatorModel));
                    }

                    return authMethods.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets the auth method by type.  T should be a concrete <see cref="AuthMethod" /> type, for example,
        /// <code>
        /// authenticator.GetAuthMethod&lt;OtpSecurID&gt;();
        /// </code>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>The auth method object, or <see langword="null"/> if no auth method of the concrete type is found.</returns>
        /// <exception cref="Exception">
        /// </exception>
        public T GetAuthMethod<T>() where T : AuthMethod
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                Type type = typeof(T);
                // Abstract T is rejected because the match below compares exact runtime types,
                // which are never abstract. A plain Exception, not an ArgumentException, is
                // thrown.
                if (type.IsAbstract || !type.IsClass)
                {
                    throw new Exception("T must be a concrete class type");
                }

                // Exact type equality means a subclass of T does not match. If several methods
                // have type T, the first in model order wins; if none does, FirstOrDefault and the
                // as cast give null.
                return GetAuthMethods().FirstOrDefault(x => x.GetType() == type) as T;
            }
        }

        /// <summary>
        /// Deletes the authenticator.
        /// </summary>
        internal void DeleteAuthenticatorFromDb()
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                // Removes only the local row; no cloud call is made and AuthenticatorModel is left
                // unchanged.
                _securIDDb.DeleteAuthenticator(AuthenticatorModel);
            }
        }

        /// <summary>
        /// Update the authenticator with the given request.
        /// </summary>
        /// <param name="request">The update request. Depending on the request, some parameters may be required.</param>
        /// <param name="progress">the progress reporting interface, uses a value between 0 and 100. Use an instace of IProgress</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        internal async Task UpdateAuthenticator(UpdateAuthenticatorRequest request,
                                                IProgress<int> progress,
                                                CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                // Dispatches on the exact runtime type name, so a subclass of one of these request
                // types falls through to the ArgumentException. A null request throws
                // NullReferenceException at GetType.
                switch (request.GetType().Name)
                {
                    case nameof(AddAuthMethodsRequest):
                        await AddAuthMethodsAsync((AddAuthMethodsRequest)request, progress, cancellationToken);
                        return;
                    case nameof(RemoveAuthMethodsRequest):
                        await RemoveAuthMethodsAsync((RemoveAuthMethodsRequest)request, progress, cancellationToken);
                        return;
                    case nameof(UpdateFriendlyNameRequest):
                        // Synchronous; neither this handler nor the push-token handler reports
                        // progress.
                        UpdateFriendlyName((UpdateFriendlyNameRequest)request, cancellationToken);
                        return;
                    case nameof(UpdatePushTokenRequest):
                        await UpdatePushTokenAsync((UpdatePushTokenRequest)request, cancellationToken);
                        return;
                    case nameof(UpdateFirmwareRequest):
                        await UpdateFirmwareAsync((UpdateFirmwareRequest)request, progress, cancellationToken);
                        return;
                }
                throw new ArgumentException("Invalid request", nameof(request));
            }
        }

        /// <summary>
        /// Adds auth methods asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        internal virtual async Task AddAuthMethodsAsync(AddAuthMethodsRequest request,
                                                        IProgress<int> progress,
                                                        CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                try
                {
                    // Example: specifications for two methods yield two models. If the
                    // authenticator already holds a model of either runtime type, the add is
                    // rejected before anything changes.
                    var authMethodsModelList = _authenticatorFactory.BuildAuthMethodsList(request.Specifications);

                    foreach (var authMethodModel in authMethodsModelList)
                    {
                        if (this.AuthenticatorModel.AuthMethods.Any(x => x.GetType() == authMethodModel.GetType()))
                        {
                            throw new AuthMethodSubtypeAlreadyExistsException();
                        }
                    }

                    // From here on the in-memory model differs from the database until the finally
                    // block reloads it.
                    this.AuthenticatorModel.AuthMethods.AddRange(authMethodsModelList);

                    // Non-MFA authenticators reject additions, but only after AddRange has run;
                    // the reload in finally drops the added models again.
                    if (this.AuthenticatorModel is MfaAuthenticatorModel mfaAuthenticatorModel)
                    {
                        var result = await _userService.SendFactorUpdatesToServerAsync(mfaAuthenticatorModel, cancellationToken);
                        // Any status other than Success becomes an UpdateDeviceOperationException
                        // that carries that status.
                        if (result != UpdateDeviceOperationStatus.Success)
                        {
                            throw new UpdateDeviceOperationException(result);
                        }
                    }
                    else
                    {
                        throw new UpdateAuthenticatorInvalidAuthMethodException();
                    }
                }
                finally
                {
                    // Runs on success and on every exception. The Id is read before the model is
                    // replaced, and if no stored authenticator has that Id, AuthenticatorModel
                    // becomes null. Progress jumps to 100 whether or not the update worked.
                    var id = AuthenticatorModel.Id;
                    this.AuthenticatorModel = _securIDDb.GetAuthenticators().FirstOrDefault(x => x.Id == id);
                    progress?.Report(100);
                }
            }
        }

        /// <summary>
        /// Removes auth methods asynchronously.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns></returns>
        internal virtual async Task RemoveAuthMethodsAsync(RemoveAuthMethodsRequest request,
                                                    IProgress<int> progress,
                                                    CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                try
                {
                    foreach (var authMethod in request.AuthMethods)
                    {
                        // Matches on the runtime type of each requested method's model, so a
                        // request naming a type the authenticator lacks fails before anything is
                        // removed.
                        if (!this.AuthenticatorModel.AuthMethods.Any(x => x.GetType() == authMethod.AuthMethodModel.GetType()))
                        {
                            throw new UpdateAuthenticatorAuthMethodNotFoundException();
                        }
                    }

                    // Refuses whenever the authenticator holds exactly one method, whatever the
                    // request contains, so that single method is never removed here.
                    if (this.AuthenticatorModel.AuthMethods.Count == 1)
                    {
                        throw new UpdateAuthenticatorInvalidAuthMethodException();
                    }

                    foreach (var authMethod in request.AuthMethods)
                    {
                        // List.Remove drops the first element equal to the requested model and
                        // does nothing if none is equal.
                        AuthenticatorModel.AuthMethods.Remove(authMethod.AuthMethodModel);
                    }

                    // As with adding, non-MFA authenticators reject removals; the reload restores
                    // the stored state.
                    if (this.AuthenticatorModel is MfaAuthenticatorModel mfaAuthenticatorModel)
                    {
                        var result = await _userService.SendFactorUpdatesToServerAsync(mfaAuthenticatorModel, cancellationToken);
                        if (result != UpdateDeviceOperationStatus.Success)
                        {
                            throw new UpdateDeviceOperationException(result);
                        }
                    }
                    else
                    {
                        throw new UpdateAuthenticatorInvalidAuthMethodException();
                    }
                }
                finally
                {
                    // Same reload as in AddAuthMethodsAsync: the stored row replaces the edited
                    // model on success and failure alike.
                    var id = AuthenticatorModel.Id;
                    this.AuthenticatorModel = _securIDDb.GetAuthenticators().FirstOrDefault(x => x.Id == id);
                    progress?.Report(100);
                }
            }
        }

        /// <summary>
        /// Updates the friendly name.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private void UpdateFriendlyName(UpdateFriendlyNameRequest request,
                                        CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                try
                {
                    // Written to the database at once, so the reload returns the new name; if the
                    // write throws, the reload brings back the stored name.
                    this.AuthenticatorModel.FriendlyName = request.FriendlyName;
                    _securIDDb.UpdateAuthenticator(AuthenticatorModel);
                }
                finally
                {
                    var id = AuthenticatorModel.Id;
                    this.AuthenticatorModel = _securIDDb.GetAuthenticators().FirstOrDefault(x => x.Id == id);
                }
            }
        }

        /// <summary>
        /// Updates the push token.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task UpdatePushTokenAsync(UpdatePushTokenRequest request,
                                                CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                try
                {
                    if (this.AuthenticatorModel is MfaAuthenticatorModel mfaAuthenticatorModel)
                    {
                        // The token is saved locally before the server call, so a non-Success
                        // result still leaves the new token in the reloaded model.
                        mfaAuthenticatorModel.PushToken = request.PushToken;
                        _securIDDb.UpdateAuthenticator(mfaAuthenticatorModel);
                        var result = await _userService.SendDeviceInfoUpdatesToServerAsync(mfaAuthenticatorModel);
                        if (result != UpdateDeviceOperationStatus.Success)
                        {
                            throw new UpdateDeviceOperationException(result);
                        }
                    }
                    else
                    {
                        // Non-MFA models reject the request; the finally reload still runs.
                        throw new UpdateAuthenticatorInvalidUpdateRequestException();
                    }
                }
                finally
                {
                    var id = AuthenticatorModel.Id;
                    this.AuthenticatorModel = _securIDDb.GetAuthenticators().FirstOrDefault(x => x.Id == id);
                }
            }
        }

        /// <summary>
        /// Updates the firmware of an Offline Authenticator.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        private async Task UpdateFirmwareAsync(UpdateFirmwareRequest request,
                                               IProgress<int> progress,
                                               CancellationToken cancellationToken)
        {
            using (new LogContext(Logger, typeof(Authenticator)))
            {
                // Only a DS100Authenticator accepts firmware, and its own UpdateFirmwareAsync
                // reports the progress. Unlike the other handlers, no model reload follows.
                if (this is DS100Authenticator ds100Authenticator)
                {
                    var result = await ds100Authenticator.UpdateFirmwareAsync(request.FirmwareImageBytes, progress, cancellationToken);
                    if (result != UpdateDeviceOperationStatus.Success)
                    {
                        throw new UpdateDeviceOperationException(result);
                    }
                }
                else
                {
                    throw new UpdateAuthenticatorInvalidUpdateRequestException();
                }
            }
        }
    }
}
