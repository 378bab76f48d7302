/*
 * Main menu popup that switches between three modules: a loading screen, a username picker and the
 * menu buttons. openSharedMenu creates one shared instance, and isInLoadingMode decides which
 * module is shown. Once loading ends, update keeps the loading module up until the map exists. The
 * menu buttons act only once Map.sharedMap exists. Confirming a username signs up in the
 * background and sets a flag that update later consumes to show the menu and register for push
 * notifications.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainMenu2 : Popup2
{
	public static MainMenu2 sharedMenu = null;
	
	[SerializeField]
	private GameObject m_loadingModule = null;
	
	[SerializeField]
	private GameObject m_menuModule = null;
	
	[SerializeField]
	private UIButtonNative m_playButton = null;
	
	[SerializeField]
	private UIButtonNative m_challengeButton = null;
	
	[SerializeField]
	private UIButtonNative m_profileButton = null;
	
	[SerializeField]
	private UIButtonNative m_settingsButton = null;
	
	[SerializeField]
	private GameObject m_pickUsernameModule = null;
	
	[SerializeField]
	private UIButtonNative m_confirmUsernameButton = null;
	
	[SerializeField]
	private InputField m_usernameInput = null;

	
	private bool m_didJustRegisterNewUser = false;
	private bool m_isInLoadingMode = true;
	
	public static MainMenu2 openSharedMenu(bool loadingModeEnabled = false)
	{
		if (null == sharedMenu)
		{
			GameObject obj = Helper.loadNativeUIElement("MainMenu2v2", null);
			MainMenu2 menu = obj.GetComponent<MainMenu2>();

			// This is set before Start, so init sees the requested mode. Because the field starts
			// as true, passing false runs the setter's module selection right away.
			menu.isInLoadingMode = loadingModeEnabled;

			sharedMenu = menu;
		}		
	
		return sharedMenu;
	}
	
	public static void destroySharedMenu()
	{
		if (sharedMenu)
		{
			// This only destroys the object; the shared reference is cleared in destroy when
			// OnDestroy runs.
			GameObject.Destroy(sharedMenu.gameObject);
		}
	}

	protected override string metricsTrackerGroup()
	{
		return "Main Menu";
	}

	protected override void init()
	{
		if (m_isInLoadingMode)
		{
			m_menuModule.SetActive(false);
			m_pickUsernameModule.SetActive(false);
			m_loadingModule.SetActive(true);
		}
		else
		{
			m_menuModule.SetActive(true);
			m_pickUsernameModule.SetActive(false);
			m_loadingModule.SetActive(false);
		}

		m_playButton.trigger = delegate(UIButtonNative sender)
		{
			if (null != Map.sharedMap)
			{

				trackEvent("play");

				// Until the UnlockMap tutorial is done, play builds the first level of the first
				// chapter and tears down both the menu and the map inside the fade.
				if (! TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockMap))
				{
					FadeTransition.begin(
					delegate
					{
						LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData(Session.sharedSession.levelsMetaForChapter(Session.sharedSession.allChaptersMeta[0])[0], -1);

						Destroy(gameObject);
						Map.destroySharedMap();
					},
						null
					);
				}
				else
				{
					// Otherwise the first delegate removes the menu and the second starts the map
					// tutorial.
					FadeTransition.begin(delegate
	                 {
						Destroy(gameObject);
	                },
					delegate
	                 {
						Map.sharedMap.setupTutorial();
	                });
				}
			}
		};
		
		m_challengeButton.trigger = delegate(UIButtonNative sender)
		{
			// Opens only when a map exists and noInternetConnectionAlert returns false.
			if (null != Map.sharedMap && !noInternetConnectionAlert())
			{
				trackEvent("challenge");

				PopupChallengeFriends2.openSharedPopup();
			}
		};
		
		m_profileButton.trigger = delegate(UIButtonNative sender) 
		{
			if (null != Map.sharedMap)
			{

				trackEvent("profile");

				PopupProfile2.openSharedPopup();
			}
		};
		
		m_settingsButton.trigger = delegate(UIButtonNative sender) 
		{
			if (null != Map.sharedMap)
			{

				trackEvent("settings");

				PopupSettings2.openSharedPopup();
			}
		};
		
		m_confirmUsernameButton.trigger = delegate(UIButtonNative sender) 
		{
			string username = m_usernameInput.text;
			if (string.IsNullOrEmpty(username))
			{
				UIAlertView.showErrorAlertWithMessage("Username is required", null);
				return;
			}

			// The button's loading state also guards against repeated taps while a request is
			// pending.
			if (sender.loading)
			{
				return;
			}
			sender.loading = true;

			trackEvent("confirmUsername");

			GameObject weakSelf = gameObject;

			Engine.sharedEngine.dispatchShort(() => 
			{
				Session.sharedSession.loginOrSignupWithUsername(username,
				delegate(Session session, Error error)
				{
					// weakSelf tests false once the menu's GameObject is destroyed, so a late
					// reply leaves the destroyed menu alone. Success only sets a flag; update
					// switches the modules on a later frame, once the map exists.
					if (weakSelf)
					{
						if (error != null)
						{
							sender.loading = false;
							UIAlertView.showErrorAlert(error, null);
						}
						else
						{
							m_didJustRegisterNewUser = true;
						}
					}
				});
			});
		};
	}

	protected override void update()
	{
		base.update();

		if (TutorialManager.sharedManager == null)
		{
			return;
		}
		
		if (m_didJustRegisterNewUser && null != Map.sharedMap)
		{
			m_didJustRegisterNewUser = false;
			m_menuModule.SetActive(true);
			m_pickUsernameModule.SetActive(false);
			
			IxraNia2.sharedInstance.registerForPushNotifications();
		}

		if (! m_isInLoadingMode && ! m_pickUsernameModule.activeSelf)
		{
			if (null == Map.sharedMap)
			{
				m_menuModule.SetActive(false);
				m_loadingModule.SetActive(true);
			}
			else
			{
				m_menuModule.SetActive(true);
				m_loadingModule.SetActive(false);
			}
		}
		
		else if (m_pickUsernameModule.activeSelf)
		{
			m_loadingModule.SetActive(false);
		}
			
		// The challenge button stays disabled and dimmed to 0.33 alpha until the UnlockMyBase
		// tutorial is done.
		m_challengeButton.userInteractionEnabled = TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockMyBase);
		
		m_challengeButton.transform.parent.gameObject.GetComponent<CanvasGroup>().alpha = m_challengeButton.userInteractionEnabled ? 1 : 0.33f;
	}
	
	protected override void onNativeBackButtonPressed()
	{
		// Back is ignored while loading or while the username picker is shown.
		if (! m_isInLoadingMode && ! m_pickUsernameModule.activeSelf)
		{
			base.onNativeBackButtonPressed();
		}
	}

	protected override void destroy()
	{

		if (this == sharedMenu)
		{
			sharedMenu = null;
		}
	}
	
	public bool isInLoadingMode
	{
		set
		{
			if (m_isInLoadingMode != value)
			{	
				// This assigns and tests in one step. Leaving loading mode shows the menu only
				// when there is both a user and a map, shows the picker when there is no user, and
				// shows loading otherwise; for example, a user without a map keeps loading
				// visible.
				if (m_isInLoadingMode = value)
				{
					m_loadingModule.SetActive(true);
					m_pickUsernameModule.SetActive(false);
					m_menuModule.SetActive(false);
				}
				else
				{
					m_menuModule.SetActive(Session.sharedSession.user != null && null != Map.sharedMap);
					m_pickUsernameModule.SetActive(Session.sharedSession.user == null);
					m_loadingModule.SetActive(!(m_menuModule.activeSelf || m_pickUsernameModule.activeSelf));
				}
			}
		}

		get
		{
			return m_isInLoadingMode;
		}
	}
}
