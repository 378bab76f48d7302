using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Single persistent ad coordinator; every call is forwarded to the registered providers in order
/// and the first one that succeeds wins.
/// </summary>
public class AdManager : MonoBehaviour
{
	public static AdManager sharedManager = null;
	
	private bool m_isInitialized;
	private List<IAdProvider> m_providers = new List<IAdProvider>();
	private int m_frequency;
	private bool m_adsDisabledByPurchase;
	
	private float m_timeSinceLastAllRewardAdRequests;	// this is only for how frequently all reward ad requests, once in while to make sure reward ad is reloaded
	
	#region Smart Ad places / Rewarded places
	// Smart ads
	public const string kSmartAdCancelInssuficientResourcesDialogue = "aob_cancelInsufficientResourcesDialogue";
	public const string kSmartAdLooseMultiPlayerGame = "aob_looseMultiPlayerGame";
	public const string kSmartAdLooseSinglePlayerGame = "aob_looseSinglePlayerGame";
	public const string kSmartAdUpgradeCoreBrickPerformed = "aob_upgradeCoreBrickPerformed";
	public const string kSmartUpgradePerformed = "aob_upgradePerformed";
	public const string kSmartAdWinMultiPlayerGame = "aob_winMultiPlayerGame";
	public const string kSmartAdWinSinglePlayerGame = "aob_winSinglePlayerGame";
	
	// Rewarded ads
	public const string kRewardAdGems = "aob_rewardGems";
	public const string kRewardAd1Life = "aob_reward1Life";
	public const string kRewardAdUpgradeCoreBrick = "aob_rewardUpgradeCoreBrick";
	public const string kRewardAdBall = "aob_rewardBall";
	public const string kRewardAdDoubleResources = "aob_rewardDoubleResources";
	#endregion
	
	void Awake()
	{
		// A second instance is destroyed so that sharedManager keeps pointing at the first one,
		// which survives scene loads.
		if(null != AdManager.sharedManager && this != AdManager.sharedManager)
		{
			Debug.LogError("Multiple AdManager instance detected on " + this.gameObject.name + ", gameObject will be destroyed");
			Component.Destroy(this.gameObject);
		}
		else
		{
			if(null == AdManager.sharedManager)
			{
				AdManager.sharedManager = this;
				DontDestroyOnLoad(this.gameObject);
			}			
		}
	}

	// Use this for initialization
	void Start () 
	{
		// A missing key reads as 0, so ads stay enabled until a purchase sets the flag.
		m_adsDisabledByPurchase = (1 == PlayerPrefs.GetInt("adsDisabledByPurchase"));
	}
	
	void OnApplicationPause(bool paused)
	{
		if(paused)
		{
			// save cache for all ad providers
			foreach(IAdProvider provider in m_providers)
			{
				provider.saveCacheData();
			}
		}
	}
	
	#region Init
	/// <summary>
	/// Providers are only created here, so until this has been called every ad query reports
	/// nothing available and every show call does nothing.
	/// </summary>
	public void startAndInitializeIfNeeded()
	{
		if(!m_isInitialized)
		{
			m_isInitialized = true;
			
			// Initialize AdColony
			m_providers.Add(new AdProvider_AdColony());
		}
	}
	#endregion

	#region Ad Disabled By Purchase
	public bool adsDisabledByPurchase
	{
		set
		{
			// PlayerPrefs is written only when the value actually changes.
			if(m_adsDisabledByPurchase != value)
			{
				m_adsDisabledByPurchase = value;
				PlayerPrefs.SetInt("adsDisabledByPurchase", value ? 1 : 0);
			}
		}
		get
		{
			return m_adsDisabledByPurchase;
		}
	}

	#endregion
	
	#region Interstitials
	/// <summary>
	/// Smart ads and interstitials are both suppressed until the shop tutorial is done or when ads
	/// were bought away; rewarded videos are not gated by either.
	/// </summary>
	public void showInterstitial()
	{
		// no interstitial to be shown before unlocking shop in tutorial
		if(!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockShop))
			return;
		
		if(m_adsDisabledByPurchase)
			return;
		
		// show an interstitial after gameover got to lose
		if(0 < --m_frequency)
			return;
		
		foreach(IAdProvider provider in m_providers)
		{
			if(provider.showInterstitial())
			{
				m_frequency = 3;
				break;
			}
		}
	}
	#endregion
	
	#region Rewarded videos
	public bool haveRewardVideo(string place)
	{
		foreach(IAdProvider provider in m_providers)
		{
			if(provider.haveRewardVideo(place))
			{
				return true;
			}
		}
		return false;
	}
	
	public void requestRewardVideoIfNeeded(string place)
	{
		foreach(IAdProvider provider in m_providers)
		{
			provider.requestRewardVideoIfNeeded(place);
		}
	}
	
	/// <summary>
	/// The error alert is shown only when no provider could show a video and the caller asked for
	/// it.
	/// </summary>
	public void showRewardVideo(string place, bool showError = true)
	{
		foreach(IAdProvider provider in m_providers)
		{
			if(provider.showRewardVideo(place))
			{
				// break when one of provider is able to show reward video
				return;
			}
		}
		
		if(showError)
		{
			// no AdProvider is able to show a reward video at this moment
			UIAlertView.showErrorAlertWithMessage("Rewarded Video is not available.");
		}
	}
	#endregion
	
	#region Smart Ads
	public void showSmartAd(string place, int count = 1)
	{
		// no Smart Ad to be shown before unlocking shop in tutorial
		if(!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockShop))
			return;
		
		if(m_adsDisabledByPurchase)
			return;
		
		foreach(IAdProvider provider in m_providers)
		{
			if(provider.showSmartAd(place, count))
			{
				return;
			}
		}		
	}
	#endregion
	
	#region All Reward ad place requests
	public void requestAllRewardVideosNeeded()
	{
		requestRewardVideoIfNeeded(kRewardAdGems);
		requestRewardVideoIfNeeded(kRewardAd1Life);
		requestRewardVideoIfNeeded(kRewardAdUpgradeCoreBrick);
		requestRewardVideoIfNeeded(kRewardAdBall);
		requestRewardVideoIfNeeded(kRewardAdDoubleResources);
	}
	
	// only called in update, if there is no ad to show, frequently load
	public void requestAllRewardVideosNeededFrequently()
	{
		float currentTime = Time.realtimeSinceStartup;
		
		// because of this, every request cannot go through, but just once in while so that the ad will show up later.
		if(currentTime - m_timeSinceLastAllRewardAdRequests > 60 * 5)
		{
			m_timeSinceLastAllRewardAdRequests = currentTime;
			requestAllRewardVideosNeeded();
		}
	}
	#endregion
}
