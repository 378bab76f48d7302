/*
 * Single shared popup that logs the player in with Facebook; openSharedPopup creates it once and
 * destroy clears the shared reference. The connect button starts a login only when the player is
 * neither logged in nor already connecting. It reports start, error and success to the observer.
 * isConnecting is kept in the button's loading state and disables the back button while it is
 * true.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoginFbPopup2 : Popup2
{
	public enum Message
	{
		ConnectStarted,
		ConnectError,
		Connected
	}

	public delegate void OBSERVER(LoginFbPopup2 sender, Message message, Error error);

	public static LoginFbPopup2 sharedPopup = null;

	[SerializeField]
	private UIButtonNative m_connectButton = null;

	private OBSERVER m_observer = null;

	public static LoginFbPopup2 openSharedPopup()
	{
		if (null == sharedPopup)
		{
			GameObject obj = Helper.loadNativeUIElement("LoginFbPopup2", null);
			LoginFbPopup2 popup = obj.GetComponent<LoginFbPopup2>();

			sharedPopup = popup;
		}

		return sharedPopup;
	}

	protected override void init()
	{
		base.init();

		m_connectButton.trigger = delegate(UIButtonNative sender) 
		{
			if(isConnectedWithFacebook == false && isConnecting == false)
			{
				isConnecting = true;
				if (observer != null)
				{
					observer.Invoke(this, Message.ConnectStarted, null);
				}

				Session.sharedSession.loginOrSignupWithFacebook(
				delegate(Session session, Error error)
				{
					// The first callback only handles an early failure, clearing the connecting
					// state and notifying the observer.
					if (error != null)
					{
						isConnecting = false;
						if (observer != null)
						{
							observer.Invoke(this, Message.ConnectError, error);
						}
					}
				},
				delegate(Session session, Error error)
				{
					if (error != null)
					{
						// An error with code 5 is still reported to the observer, but without an
						// alert.
						if (error.code != 5)
						{
							UIAlertView.showErrorAlert(error, null);
						}

						if (observer != null)
						{
							observer.Invoke(this, Message.ConnectError, error);
						}
					}
					else
					{
						if (observer != null)
						{
							observer.Invoke(this, Message.Connected, null);
						}

						// On success the popup closes itself through onBack.
						onBack();
					}

					isConnecting = false;
				});
			}
		};
	}

	protected override void destroy()
	{
		if (this == sharedPopup)
		{
			sharedPopup = null;
		}

		base.destroy();
	}

	private bool isConnectedWithFacebook
	{
		set
		{
		
		}

		get
		{
			return Session.sharedSession.isFacebookLoggedIn();
		}
	}

	public OBSERVER observer
	{
		set
		{
			m_observer = value;
		}
		
		get
		{
			return m_observer;
		}
	}

	public bool isConnecting
	{
		set
		{
			m_connectButton.loading = value;
			backButton.userInteractionEnabled = !value;
		}
		
		get
		{
			return m_connectButton.loading;
		}
	}
}
