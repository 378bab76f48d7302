/*
 * Wraps the UTNotifications manager as one scene-wide service that fetches a push registration
 * token and passes on incoming notifications. registerForToken stores one completion callback. On
 * its first call only, it also subscribes to the manager's events and initializes the manager. The
 * manager's registration-id event then goes through SendRegistrationId into
 * on_register_for_remote_notifications, which saves the token, fires the completion and clears the
 * in-progress flag. Received notifications reach remoteNotificationObserver with a null argument,
 * so the observer learns only that something arrived.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PushNotificationService : MonoBehaviour 
{
	public delegate void REMOTE_NOTIFICATION_OBSERVER(Dictionary reserved);
	public delegate void TOKEN_REGISTRATION_COMPLETION(string token);

	bool m_didInitializeUTNotifications;

	string m_token;
	/// <summary>
	/// True from a registerForToken call until the token or error handler runs; while it is set,
	/// further registration requests are refused.
	/// </summary>
	bool m_isRegisteringForToken;
	TOKEN_REGISTRATION_COMPLETION m_tokenRegistrationCompletion;
	REMOTE_NOTIFICATION_OBSERVER m_remoteNotificationObserver;

	public static PushNotificationService sharedService = null;

	void Awake()
	{
		// A second instance destroys its whole GameObject; the first one to wake becomes
		// sharedService.
		if (null != sharedService && this != sharedService)
		{
			Debug.LogError("Multiple PushNotificationService instance detected on "+gameObject.name+", gameObject will be destroyed");
			Destroy(gameObject);
		}
		else if (null == sharedService)
		{
			sharedService = this;
		}
	}

	public bool registerForToken(TOKEN_REGISTRATION_COMPLETION completion)
	{
		// Only one registration may be pending, so an overlapping call returns false and keeps the
		// earlier completion.
		if (m_isRegisteringForToken)
		{
			return false;
		}

		m_isRegisteringForToken = true;
		m_tokenRegistrationCompletion = completion;

		// Handlers are attached only once; later calls just store the new completion and wait for
		// the next registration-id event.
		if (!m_didInitializeUTNotifications)
		{
			m_didInitializeUTNotifications = true;

			var manager = UTNotifications.Manager.Instance;
			manager.OnSendRegistrationId += SendRegistrationId;
			manager.OnNotificationsReceived += OnNotificationsReceived;
			
			manager.Initialize(true, 0, true);
		}

		return true;
	}

	public string token
	{
		get
		{
			return m_token;
		}

		set
		{
		}
	}

	public REMOTE_NOTIFICATION_OBSERVER remoteNotificationObserver
	{
		get
		{
			return m_remoteNotificationObserver;
		}

		set
		{
			m_remoteNotificationObserver = value;
		}
	}

	void on_register_for_remote_notifications(string message)
	{
		m_token = message;

		if (null != m_tokenRegistrationCompletion)
		{
			m_tokenRegistrationCompletion(m_token);

			// Cleared so the completion fires at most once per registerForToken call.
			m_tokenRegistrationCompletion = null;
		}

		m_isRegisteringForToken = false;

		Debug.Log("Registered for apns token: "+m_token);
	}

	void on_register_for_remote_notifications_error(string message)
	{
		// Only the flag is reset here; the stored completion is not called, so the caller gets no
		// callback for this failure.
		m_isRegisteringForToken = false;
	}

	void on_received_remote_notification(string dummy)
	{
		if (null != m_remoteNotificationObserver)
		{
			m_remoteNotificationObserver(null);
		}
	}

	protected void SendRegistrationId(string providerName, string registrationId)
	{
		on_register_for_remote_notifications(registrationId);
	}

	protected void OnNotificationsReceived(IList<UTNotifications.ReceivedNotification> receivedNotifications) 
	{
		Debug.Log("Received push notification: ");
		
		on_received_remote_notification(null);
	}
}
