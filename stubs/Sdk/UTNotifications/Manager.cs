// Stand-in for UTNotifications (UTNotifications.Manager): registration answers a local push token; no notification ever arrives.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UTNotifications
{
	public class ReceivedNotification
	{
	}

	public class Manager
	{
		public static Manager Instance { get; } = new Manager();

		public event Action<string, string> OnSendRegistrationId;

		public event Action<IList<ReceivedNotification>> OnNotificationsReceived;

		/// <summary>
		/// Answers OnSendRegistrationId at once with a token that stays the same on this machine.
		/// </summary>
		public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
		{
			byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
			OnSendRegistrationId?.Invoke("Local", "local-push-token-" + Convert.ToHexString(hash, 0, 8).ToLowerInvariant());
			return true;
		}
	}
}
