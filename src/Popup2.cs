/*
 * Base for popups that manages their life cycle, input lock, animations and analytics. Start wires
 * the back button to onBack, runs the subclass init, opens an Anim2 context, locks input and posts
 * kPopupWillAppearNotification. Update shows that context on the first frame and then runs the
 * subclass update. onBack runs once, dismissing the context and posting
 * kPopupWillDismissNotification. A finished hide animation destroys the object, and OnDestroy then
 * runs destroy and releases the input lock.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup2 : MonoBehaviour
{
	public const string kPopupWillAppearNotification = "kPopupWillAppearNotification";
	public const string kPopupWillDismissNotification = "kPopupWillDismissNotification";
	
	private static Vector2 kShadowEffectDistance = new Vector2(3, -3);
	
	[SerializeField]
	protected Anim2 m_presentationAnim = null;
	
	[SerializeField]
	protected UIButtonNative m_backButton = null;
	
	[SerializeField]
	protected Anim2 m_backButtonAnim = null;
	
	bool m_inputLocked = false;
	
	Analytics.MetricsTracker	m_metricsTracker = null;
	
	bool m_didHandleOnBack = false;

	bool m_didShowAnimContext = false;
	protected bool m_didOpenAnimated = false;

	protected virtual void init()
	{
		
	}
	
	protected virtual void update()
	{
		
	}
	
	protected virtual void destroy()
	{
		NotificationCenter.defaultCenter.removeObserver(this);
	}

	protected virtual void didOpenAnimated()
	{
		m_didOpenAnimated = true;
	}
	
	private Anim2 presentationAnim
	{
		set
		{
		
		}

		get
		{
			// When no animation is assigned, this falls back to an Anim2 on this object;
			// backButtonAnim likewise looks on the back button.
			if (!m_presentationAnim)
			{
				m_presentationAnim = GetComponent<Anim2>();
			}

			return m_presentationAnim;
		}
	}
	
	private Anim2 backButtonAnim
	{
		set
		{
		
		}

		get
		{
			if (!m_backButtonAnim && m_backButton)
			{
				m_backButtonAnim = m_backButton.GetComponent<Anim2>();
			}

			return m_backButtonAnim;
		}
	}
	
	private Analytics.MetricsTracker metricsTracker
	{
		set
		{
		
		}

		get
		{
			if (m_metricsTracker == null)
			{
				// A tracker exists only for subclasses that return a group name; otherwise
				// trackEvent does nothing.
				if (metricsTrackerGroup() != null)
				{
					m_metricsTracker = new Analytics.MetricsTracker(metricsTrackerGroup());
				}
			}

			return m_metricsTracker;
		}
	}
	
	
	protected virtual string metricsTrackerGroup()
	{
		return null;
	}
	
	protected virtual string metricsTrackerOpenCloseParam(bool isOpen)
	{
		return null;
	}
	
	
	private void Start()
    {
		if (null != m_backButton)
		{
			m_backButton.trigger = delegate(UIButtonNative sender) 
			{
				onBack();
			};
		}

		init();
		
		Anim2.pushContext(gameObject);
		if (null != presentationAnim)
		{
			if (null != backButtonAnim)
			{	
				backButtonAnim.showDependsOn(presentationAnim);
			}
			
			// A finished hide animation destroys the popup. A finished show animation marks it as
			// opened, which enables the Escape key handling.
			presentationAnim.completion = delegate(Anim2 anim, bool isShowAnim)
			{
				if (! isShowAnim)
				{
					Destroy(gameObject);
				}
				else
				{
					didOpenAnimated();
				}
			};
		}


		if (InputManager.sharedManager)
		{
			// m_inputLocked records that this popup holds a lock, so OnDestroy releases only a
			// lock it took.
			InputManager.sharedManager.lockInput(m_inputLocked = true);
		}

		NotificationCenter.defaultCenter.postNotification(kPopupWillAppearNotification, this);
		
		trackEvent("opened", metricsTrackerOpenCloseParam(true));
	}

	private void Update()
    {
		if (!m_didShowAnimContext)
		{
			m_didShowAnimContext = true;
			Anim2.showContext(gameObject);
		}

		update();

		// Input is unlocked while a tutorial runs and locked again once the tutorial ends.
		if (m_inputLocked)
		{
			if (TutorialManager.sharedManager.isHavingRunningTutorial)
			{
				InputManager.sharedManager.lockInput(m_inputLocked = false);
			}
		}
		else if (! TutorialManager.sharedManager.isHavingRunningTutorial)
		{
			InputManager.sharedManager.lockInput(m_inputLocked = true);
		}

		// Escape acts as the native back button only after the open animation, and only outside
		// fades and tutorials.
		if (m_didOpenAnimated && !FadeTransition.sharedTransition.isRunning && ! TutorialManager.sharedManager.isHavingRunningTutorial && Input.GetKeyUp(KeyCode.Escape))
		{
			onNativeBackButtonPressed();			
		}
	}
	
	private void OnDestroy()
    {		
		NotificationCenter.defaultCenter.removeObserver(this);

		destroy();

		if (m_inputLocked && InputManager.sharedManager)
		{
			InputManager.sharedManager.lockInput(m_inputLocked = false);
		}
	}
	
	public UIButtonNative backButton
	{
		get
		{
			return m_backButton;
		}

		set
		{
		}
	}

	void applyTextShadowToGameObject(GameObject obj)
	{
		// Walks the whole hierarchy, replacing any Outline and Shadow on each Text with one new
		// Shadow offset 3 right and 3 down.
		Text label = obj.GetComponent<Text>();
		if (label)
		{
			Outline outline = obj.GetComponent<Outline>();
			DestroyImmediate(outline);

			Shadow shadow = obj.GetComponent<Shadow>();
			DestroyImmediate(shadow);

			shadow = obj.AddComponent<Shadow>();
			shadow.useGraphicAlpha = true;
			shadow.effectDistance = kShadowEffectDistance;
		}

		foreach (Transform child in obj.transform)
		{
			applyTextShadowToGameObject(child.gameObject);
		}
	}
	

	protected void trackEvent(string eventName, string param = null)
	{
		Analytics.MetricsTracker tracker = metricsTracker;
		if (tracker != null)
		{
			tracker.trackEventWithParam(eventName, param);
		}
	}

	protected bool noInternetConnectionAlert()
	{
		return Session.sharedSession.showNoInternetConnectionError();
	}

	protected virtual void onNativeBackButtonPressed()
	{
		// Sends the app to the background through the current Android activity instead of closing
		// it.
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject currentActivity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
		{
			currentActivity.Call<bool>("moveTaskToBack", true);
		}
	}

	public virtual void onBack()
	{
		// The flag turns later calls into no-ops, so the dismissal, notification, analytics and ad
		// request run only once, even on repeated taps.
		if (! m_didHandleOnBack)
		{
			m_didHandleOnBack = true;

			Anim2.dismissContext(gameObject);

			NotificationCenter.defaultCenter.postNotification(kPopupWillDismissNotification, this);

			trackEvent("closed", metricsTrackerOpenCloseParam(false));

			AdManager.sharedManager.requestAllRewardVideosNeededFrequently();
		}
	}
}
