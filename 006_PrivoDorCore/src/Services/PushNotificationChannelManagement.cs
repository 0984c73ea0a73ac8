using PrivoDor.Logging;
using PrivoDor.Storage.DataAccess.DataServices;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.PushNotifications;

namespace PrivoDor.Core.Services
{
	/// <summary>
	/// Holds one push channel for the app and remembers its address in the client database so a
	/// changed address can be reported.
	/// </summary>
	public class PushNotificationChannelManagement
	{
		private IPrivoDorLogger _logger;
		private readonly ISecurIDAccessClientDb _securIDAccessClientDb;
		private PushNotificationChannel _pushNotificationChannel;

		/// <summary>
		/// Kept so the channel event handler can forward notifications; it is replaced every time a
		/// channel is opened.
		/// </summary>
		private Action<PushNotificationChannel, PushNotificationReceivedEventArgs> _onPushNotificationReceivedCallback;

		public bool IsPushNotificationChannelOpen
		{
			get
			{
				// Open means a channel object was obtained in this process; it says nothing about
				// whether the channel has expired.
				return _pushNotificationChannel != null;
			}
		}

		internal PushNotificationChannelManagement(IPrivoDorLogger logger, ISecurIDAccessClientDb clientDB)
		{
			_securIDAccessClientDb = clientDB ?? throw new ArgumentNullException(nameof(clientDB));
			_logger = logger;
		}
		public async Task OpenPushNotificationChannelIfNecessaryAsync(
			Func<string, Task> onPushNotificationChannelUriChangedCallback,
			Action<PushNotificationChannel, PushNotificationReceivedEventArgs> onPushNotificationReceivedCallback)
		{
			using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
			{
				try
				{
					log.LogInfo("OpenPushNotificationChannelIfNecessaryAsync");

					// With no stored channel this is a model without a Uri, so a live channel
					// differs from it.
					var pushNotificationChannelModel = _securIDAccessClientDb.GetPushNotificationChannel();
					bool isOpenChannel = false;

					// A new channel is opened when none exists yet or when its address no longer
					// matches the stored one.
					if (_pushNotificationChannel == null)
					{
						log.LogInfo("App's push notification channel is null, so a push notification channel will be opened.");
						isOpenChannel = true;
					}
					else if (_pushNotificationChannel.Uri != pushNotificationChannelModel.Uri)
					{
						log.LogInfo("App's push notification channel URI differs from database, so a push notification channel will be opened.");
						isOpenChannel = true;
					}

					if (!isOpenChannel)
					{
						log.LogInfo("App's push notification channel URI same as in database, so no need to open channel.");
						return;
					}

					await OpenPushNotificationChannelAsync(
						onPushNotificationChannelUriChangedCallback,
						onPushNotificationReceivedCallback);
				}
				catch (Exception e)
				{
					log.LogError("Exception caught in PushNotificationChannelManager.OpenPushNotificationChannelIfNecessaryAsync(): "
						+ e.Message);
				}
			}
		}
		/// <summary>
		/// Reopens the channel with the stored notification callback, so after a renew the received
		/// event is hooked up again.
		/// </summary>
		public async Task RenewPushNotificationChannelAsync(Func<string, Task> onPushNotificationChannelUriChangedCallback)
		{
			try
			{
				await OpenPushNotificationChannelAsync(
					onPushNotificationChannelUriChangedCallback: onPushNotificationChannelUriChangedCallback,
					onPushNotificationReceivedCallback: _onPushNotificationReceivedCallback);
			}
			catch (Exception e)
			{
				_logger.LogError("Exception caught in PushNotificationChannelManager.RenewPushNotificationChannelAsync(): "
					+ e.Message);
			}
		}

		/// <summary>
		/// Hook up a method to handle push notifications.
		/// </summary>
		/// <param name="onPushNotificationChannelUriChangedCallback">Method invoked when channel is successfully opened, so
		/// app can register the URI with the push notification provisioning service.</param>
		/// <param name="onPushNotificationReceivedCallback">Method invoked by app when a push notification is received.</param>
		private async Task OpenPushNotificationChannelAsync(
			Func<string, Task> onPushNotificationChannelUriChangedCallback,
			Action<PushNotificationChannel, PushNotificationReceivedEventArgs> onPushNotificationReceivedCallback)
		{
			try
			{
				using (PrivoDorLogContext log = new PrivoDorLogContext(_logger, GetType()))
				{
					try
					{
						// Replaces the current channel object; on failure the previous channel
						// stays in place and nothing else runs.
						_pushNotificationChannel = await
							PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
					}
					catch (Exception exception)
					{
						log.LogError($"Unable to open push notification channel. Exception is {exception.Message}");
						return;
					}

					// Get existing push notification channel from database; without one, a model
					// with no Uri
					var pushNotificationChannelModel
						= _securIDAccessClientDb.GetPushNotificationChannel();

					// The database and the URI callback are updated only when the address differs
					// from the stored one, so the first channel opened is saved and reported.
					if (pushNotificationChannelModel != null
						&& _pushNotificationChannel.Uri != pushNotificationChannelModel.Uri)
					{
						log.LogInfo("Push notification channel URI has changed, so the database will be updated.");
						log.LogInfo(
							$"Push notification channel URI: {_pushNotificationChannel.Uri}, Expires: {_pushNotificationChannel.ExpirationTime}");

						pushNotificationChannelModel.Uri = _pushNotificationChannel.Uri;
						pushNotificationChannelModel.ExpirationTime = _pushNotificationChannel.ExpirationTime;

						_securIDAccessClientDb.SetPushNotificationChannel(pushNotificationChannelModel);

						// Awaiting a null callback through ?. throws a NullReferenceException,
						// which the outer catch logs after the database was already updated.
						await onPushNotificationChannelUriChangedCallback?.Invoke(_pushNotificationChannel.Uri);
					}
					else
					{
						log.LogError("Push notification channel URI has not changed.");
					}

					// A null callback clears the forwarder, so notifications on an earlier hooked
					// channel stop reaching the app.
					_onPushNotificationReceivedCallback = onPushNotificationReceivedCallback;

					// Hook up method to handle push notification
					if (_onPushNotificationReceivedCallback != null)
					{
						// Hook up method to handle push notification
						_pushNotificationChannel.PushNotificationReceived += _pushNotificationChannel_PushNotificationReceived;
					}
				}
			}
			catch (Exception e)
			{
				_logger.LogError($"Exception caught in PushNotificationChannelManager.OpenPushNotificationChannelAsync():" + e.Message);
			}
		}

		/// <summary>
		/// Invoke a method to handle push notifications.
		/// </summary>
		private void _pushNotificationChannel_PushNotificationReceived(PushNotificationChannel sender,
			PushNotificationReceivedEventArgs args)
		{
			try
			{
				// Exceptions from the app handler are logged here so they do not escape into the
				// channel event source.
				_onPushNotificationReceivedCallback?.Invoke(sender, args);
			}
			catch (Exception e)
			{
				_logger.LogError($"Failed to invoke _onPushNotificationReceivedCallback. {e.Message}");
			}
		}

	}

}
