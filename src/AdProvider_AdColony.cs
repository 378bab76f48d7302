/*
 * Serves rewarded and smart ads through the AdColony SDK for AdManager by mapping each game place
 * name to an AdColony zone id. The constructor fills the place table and the reward place list,
 * then configures the SDK. When configuration completes, zone objects are built and the reward
 * places are preloaded one at a time, with each load callback, success or failure, starting the
 * next one. Loaded ads are cached per place, and a pending marker per place keeps two requests for
 * the same place from running at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using AdColony;

public class AdProvider_AdColony : IAdProvider
{
	const string kAppId = "YOUR_ADCOLONY_APP_ID";
	
	#region Properties
	private AdManager adManager
	{
		set {}
		get
		{
			return AdManager.sharedManager;
		}
	}
	
	/// <summary>
	/// True only once the configuration callback has assigned adZones, so adColony_requestAd does
	/// nothing before then.
	/// </summary>
	private bool isInitialized
	{
		set {}
		get
		{
			return (null != adZones);
		}
	}
	
	// Dictionary <string, Zone>
	private Dictionary m_adZones;
	private Dictionary adZones
	{
		set { m_adZones = value; }
		get { return m_adZones; }
	}
	
	// Dictionary <string, string>
	private Dictionary m_adPlaces;
	/// <summary>
	/// Place name to AdColony zone id, filled once in the constructor and read both by
	/// adColony_init and by the reversed lookup.
	/// </summary>
	private Dictionary adPlaces
	{
		set { m_adPlaces = value; }
		get { return m_adPlaces; }
	}
	
	// List<string>
	private List m_rewardAdPlacesToAutoLoad;
	/// <summary>
	/// Queue of reward places still to preload; each entry is taken from the front once and never
	/// put back.
	/// </summary>
	private List rewardAdPlacesToAutoLoad { set { m_rewardAdPlacesToAutoLoad = value;} get {return m_rewardAdPlacesToAutoLoad;} }
	
	// string[]
	private string[] m_allRewardAdPlaces;
	private string[] allRewardAdPlaces
	{
		// Also builds the preload queue as a separate list, so draining the queue leaves the full
		// reward list intact for isPlaceRewardAd.
		set
		{
			m_allRewardAdPlaces = value;
			if(null != value)
			{
				List list = new List();
				foreach(string item in value)
				{
					list.Add(item);
				}
				rewardAdPlacesToAutoLoad = list;
			}
		}
		get { return m_allRewardAdPlaces; }
	}
	
	private Dictionary m_adPlacesReversed;
	/// <summary>
	/// Zone id to place, built on first use by inverting adPlaces, so adPlaces must already be set;
	/// each zone id must be distinct because Add throws on a repeated key.
	/// </summary>
	private Dictionary adPlacesReversed
	{
		set {}
		get
		{
			if(null == m_adPlacesReversed)
			{
				Dictionary dict = new Dictionary();
				adPlaces.foreachKVP<string>(
					delegate(string key, string value)
					{
						dict.Add(value, key);
					});
				m_adPlacesReversed = dict;
			}
			return m_adPlacesReversed;
		}
	}
	
	private Dictionary m_ads;
	private Dictionary ads
	{
		set {}
		get
		{
			if(null == m_ads)
			{
				m_ads =  new Dictionary();
			}
			return m_ads;
		}
	}
	
	private Dictionary m_adsRequests;
	/// <summary>
	/// Places with a request in flight; only the presence of a key matters, and the stored value is
	/// just a non-null marker.
	/// </summary>
	private Dictionary adsRequests
	{
		set {}
		get
		{
			if(null == m_adsRequests)
			{
				m_adsRequests =  new Dictionary();
			}
			return m_adsRequests;
		}
	}
	
	string appId
	{
		set {}
		get { return kAppId; }
	}
	#endregion
	
	/// <summary>
	/// Order matters: adPlaces must be set before adColony_init reads it for the zone list, and the
	/// configuration callback reads both adPlaces and allRewardAdPlaces.
	/// </summary>
	public AdProvider_AdColony()
	{
		Dictionary properties;
		
		properties = new Dictionary();
		properties.Add(AdManager.kRewardAdGems, 			"YOUR_ADCOLONY_ZONE_ID_01");
		properties.Add(AdManager.kRewardAd1Life, 			"YOUR_ADCOLONY_ZONE_ID_02");
		properties.Add(AdManager.kRewardAdUpgradeCoreBrick, "YOUR_ADCOLONY_ZONE_ID_03");
		properties.Add(AdManager.kRewardAdBall, 			"YOUR_ADCOLONY_ZONE_ID_04");
		properties.Add(AdManager.kRewardAdDoubleResources, 	"YOUR_ADCOLONY_ZONE_ID_05");
		properties.Add(AdManager.kSmartAdCancelInssuficientResourcesDialogue, 	"YOUR_ADCOLONY_ZONE_ID_06");
		properties.Add(AdManager.kSmartAdLooseMultiPlayerGame, 					"YOUR_ADCOLONY_ZONE_ID_07");
		properties.Add(AdManager.kSmartAdLooseSinglePlayerGame, 				"YOUR_ADCOLONY_ZONE_ID_08");
		properties.Add(AdManager.kSmartAdUpgradeCoreBrickPerformed, 			"YOUR_ADCOLONY_ZONE_ID_09");
		properties.Add(AdManager.kSmartUpgradePerformed, 						"YOUR_ADCOLONY_ZONE_ID_10");
		properties.Add(AdManager.kSmartAdWinMultiPlayerGame, 					"YOUR_ADCOLONY_ZONE_ID_11");
		properties.Add(AdManager.kSmartAdWinSinglePlayerGame, 					"YOUR_ADCOLONY_ZONE_ID_12");
		this.adPlaces = properties;
		
		this.allRewardAdPlaces = new string[]{AdManager.kRewardAdGems,
											  AdManager.kRewardAd1Life,
											  AdManager.kRewardAdUpgradeCoreBrick,
											  AdManager.kRewardAdBall,
											  AdManager.kRewardAdDoubleResources};
		
		adColony_init();
	}
	
	#region Local methods
	#region AdColony InterstitialAd helpers
	private string ad2place(InterstitialAd ad)
	{
		string place = null;
		if(null != ad)
		{
			place = adPlacesReversed.stringValueForKey(ad.ZoneId);
		}
		return place;
	}
	
	private string zone2place(string zoneId)
	{
		string place = adPlacesReversed.stringValueForKey(zoneId);
		return place;
	}
	
	/// <summary>
	/// Replaces any older ad for the place (Remove first so Add cannot fail on an existing key) and
	/// clears the place's pending marker.
	/// </summary>
	private string cacheAd(InterstitialAd ad)
	{
		string place = ad2place(ad);
		if(null != place)
		{
			ads.Remove(place);
			ads.Add(place, ad);
			
			removeAdRequest(place);
		}
		return place;
	}
	
	/// <summary>
	/// Drops both the cached ad and the pending marker, and returns the place so callers can decide
	/// whether to reload it.
	/// </summary>
	private string removeAd(InterstitialAd ad)
	{
		string place = ad2place(ad);
		if(null != place)
		{
			ads.Remove(place);
			removeAdRequest(place);
		}
		return place;
	}
	
	/// <summary>
	/// An expired cached ad is evicted here and null is returned, so callers that go through this
	/// method get only unexpired ads.
	/// </summary>
	private InterstitialAd place2Ad(string place)
	{
		InterstitialAd ad = ads.objectForKey<InterstitialAd>(place);
		if(null != ad && ad.Expired)
		{
			removeAd(ad);
			ad = null;
		}
		return ad;
	}
	#endregion
	
	#region AdRequest of AdColony
	private bool isRequestingAd(string place)
	{
		bool flag = !(null == (adsRequests.stringValueForKey(place)));
		return flag;
	}
	/// <summary>
	/// Marks the place and returns true only when nothing is pending; a second call for the same
	/// place returns false.
	/// </summary>
	private bool addAdRequest(string place)
	{
		if(!isRequestingAd(place))
		{
			adsRequests.Add(place, "yes");
			return true;
		}
		return false;
	}
	private void removeAdRequest(string place)
	{
		adsRequests.Remove(place);
	}
	#endregion
	
	#region AdColony Reward Ad Place methods
	// after one request is finished, call this method to load next one
	private void loadNextRewardAdPlacesToAutoLoad()
	{
		// Preload chain: configuration completes and Gems is requested, its success or failure
		// callback requests 1Life, and so on; once the five reward places are used up, this does
		// nothing and later loads come only from explicit requests.
		if(0 < rewardAdPlacesToAutoLoad.Count)
		{
			string nextPlace = (string)rewardAdPlacesToAutoLoad[0];
			rewardAdPlacesToAutoLoad.RemoveAt(0);
			
			adColony_requestAd(nextPlace);
		}
	}
	
	/// <summary>
	/// A null place gives false, since a non-null string never equals null.
	/// </summary>
	private bool isPlaceRewardAd(string place)
	{
		if(null != allRewardAdPlaces)
		{
			foreach(string rewardPlace in allRewardAdPlaces)
			{
				if(rewardPlace.Equals(place))
				{
					return true;
				}
			}
		}
		
		return false;
	}
	#endregion
	#endregion
	
	#region IAdProvider
	public bool haveInterstitial()
	{
		// interstitial ads are not supported 
		return false;
	}
	public bool showInterstitial()
	{
		// interstitial ads are not supported 
		return false;
	}
	public bool haveRewardVideo(string place)
	{
		InterstitialAd ad = place2Ad(place);
		
		bool have = (null != ad && !ad.Expired);
		return have;
	}
	
	/// <summary>
	/// Requests only when no usable ad is cached; adColony_requestAd also skips places already
	/// pending.
	/// </summary>
	public void requestRewardVideoIfNeeded(string place)
	{
		if(!haveRewardVideo(place))	// have ad and not expired
		{
			adColony_requestAd(place);
		}
	}

	public bool showRewardVideo(string place)
	{
		bool show = this.adColony_showAd(place);
		return show;
	}
	
	public bool showSmartAd(string place, int count)
	{
		return adColony_showAd(place);
	}
	
	public void saveCacheData()
	{
		// no cache supported
	}
	
	#endregion
	
	#region AdColony Requests
	private void adColony_init()
	{
		// 1. Configure AdColony
		AppOptions applicationOptions = new AppOptions();
		applicationOptions.AdOrientation = AdColony.AdOrientationType.AdColonyOrientationPortrait; // or .AdColonyOrientationLandscape or .AdColonyOrientationAll
		
		// All mapped zone ids, reward and smart, go to Configure so the SDK knows every zone
		// before the first request.
		List<string> zoneIDs = new List<string>();
		adPlaces.foreachKVP<string>(
						delegate(string key, string value)
						{
							zoneIDs.Add(value);
						});
		
		Ads.Configure(appId, applicationOptions, zoneIDs.ToArray());
		Ads.OnConfigurationCompleted += delegate(List<AdColony.Zone> zones_)
		{						
			Debug.Log("AP:AdColony.Ads.OnConfigurationCompleted called" +
						" zonesNum: " + ((null != zones_) ? zones_.Count : 0));

			// make zone objects
			Dictionary dict = new Dictionary();
			// Builds one enabled Zone per place, marked Rewarded when its place is in the reward
			// list; keys are mapped back to places, so adZones shares its keys with adPlaces.
			adPlaces.foreachKVP<string>(
				delegate(string key, string value)
				{
					Zone zone = new Zone();
					zone.Identifier = value;
					zone.Enabled = true;
					for(int i=0; i< allRewardAdPlaces.Length; i++)
					{
						if(allRewardAdPlaces[i].Equals(key))
						{
							zone.Rewarded = true;
							break;
						}
					}

					string place = zone2place(zone.Identifier);
					dict.Add(place, zone);
				});

			// Assigning adZones makes isInitialized true, and only then can requests go out, so
			// the chain starts after this.
			adZones = dict;

			// Now, start loading ad.
			loadNextRewardAdPlacesToAutoLoad();
		};
		
		// Request callbacks
		Ads.OnRequestInterstitial += delegate (InterstitialAd ad_)
		{
			Debug.Log("AP:AdColony.Ads.OnRequestInterstitial called, zone: " + ad_.ZoneId);
			cacheAd(ad_);
			
			// set next ad to be requested
			loadNextRewardAdPlacesToAutoLoad();
		};
		Ads.OnRequestInterstitialFailedWithZone += delegate (string zoneId)
		{
			Debug.Log("AP:AdColony.Ads.OnRequestInterstitialFailedWithZone called, zone: " + zoneId);
			
			// Request failed, try again
			if(String.IsNullOrEmpty(zoneId))
			{
				// zone id is not available
				// With no zone id the failed place is unknown, so every pending marker is cleared
				// to keep places from staying stuck as requesting.
				adsRequests.Clear();	// as no request has been completed, clear all pending requests
				
				// create new request to avoid request all are failed	
				loadNextRewardAdPlacesToAutoLoad();
			}
			else
			{
				// Clearing the marker lets this place be requested again on its next request or
				// show attempt.
				removeAdRequest(zone2place(zoneId));
				
				loadNextRewardAdPlacesToAutoLoad();
			}
		};

		
		// Ad events
		Ads.OnOpened += delegate (InterstitialAd ad_)
		{
			Debug.Log("AP:AdColony.Ads.OnOpened called");
		};
		Ads.OnClosed += delegate (InterstitialAd ad_)
		{
			Debug.Log("AP:AdColony.Ads.OnClosed called, expired: " + ad_.Expired);
			// A shown ad is dropped; reward places are reloaded at once so the next reward is
			// ready, while smart places wait until their next show attempt requests them.
			string place = removeAd(ad_);
			
			if(isPlaceRewardAd(place))
				adColony_requestAd(place);
		};
		Ads.OnExpiring += delegate (InterstitialAd ad_)
		{
			Debug.Log("AP:AdColony.Ads.OnExpiring called");
			
			// The expiring ad is dropped, the preload chain moves on, and the same place is
			// requested again.
			string place = removeAd(ad_);
			loadNextRewardAdPlacesToAutoLoad();
			adColony_requestAd(place);
		};
		
		Ads.OnRewardGranted += delegate(string zoneId, bool success, string name, int amount)
		{
			Debug.Log(string.Format("AP:AdColony.Ads.OnRewardGranted called\n\tzoneId: {0}\n\tsuccess: {1}\n\tname: {2}\n\tamount: {3}", zoneId, success, name, amount));
			
			// amount is 0 if video is not watched completely, so don't give him any prizes.
			if(0 != amount)
			{
                // The payload carries the amount and the place so kRewardedAd listeners can grant
                // the matching prize.
                string place = zone2place(zoneId);
                // send notification that it is rewarded place
				Dictionary payload = new Dictionary();
				payload.Add("reward", amount);
				payload.Add("place", place);
				NotificationCenter.defaultCenter.postNotification(AdProviderNotification.kRewardedAd, this, null, payload);
			
				// Only gem and life rewards also show an alert; other reward places rely on the
				// notification alone.
				if((AdManager.kRewardAdGems.Equals(place)) || (AdManager.kRewardAd1Life.Equals(place)))
                {
				    UIAlertView.showAlertWithTitle("Reward", string.Format("You have just received {0} {1}", amount, (string.IsNullOrEmpty(name) ? string.Empty : name)));
				}				
			}
		};
		
		Ads.OnAudioStarted += delegate(InterstitialAd ad_)
		{
			// Mutes game audio while the ad plays sound; OnAudioStopped sets the volume to 1, not
			// to any earlier level.
			AudioListener.volume = 0f;
		};
		Ads.OnAudioStopped += delegate(InterstitialAd ad_)
		{
			 AudioListener.volume = 1f;
		};
	}
	
	private void adColony_requestAd(string place)
	{
		// Before configuration completes, a request is dropped rather than queued.
		if(this.isInitialized)
		{
			AdColony.Zone zone = adZones.objectForKey<AdColony.Zone>(place);
			if(null != zone
				&& zone.Enabled == true
				&& !isRequestingAd(place)) // request
			{
				// After the ad-removal purchase only reward places still load; smart places are
				// skipped.
				if(adManager.adsDisabledByPurchase && !isPlaceRewardAd(place))
					return;
				
				InterstitialAd ad = this.place2Ad(place);
				if(null == ad)
				{
					// The marker is set before the SDK call, so any repeat request for this place
					// before its callback is ignored.
					addAdRequest(place);

					AdOptions options = new AdOptions();
					options.ShowPrePopup = false;
					options.ShowPostPopup = false;
					Debug.Log("AP: Request ad: " + place + " , " + zone.Identifier);
					Ads.RequestInterstitialAd(zone.Identifier, options);
				}
			}
			else if(null == zone)
			{
				Debug.Log("AP: Request ad cannot find zone for place: " + place);
			}
		}
	}
	
	/// <summary>
	/// Returns true after showing a live cached ad; otherwise it starts a load for later and
	/// returns false, so AdManager tries the next provider.
	/// </summary>
	private bool adColony_showAd(string place)
	{
		InterstitialAd ad = this.place2Ad(place);
		if(null != ad)
		{
			Ads.ShowAd(ad);
			return true;
		}
		else	// for next time
		{
			adColony_requestAd(place);
		}
		return false;
	}
	#endregion	// AdColony Requests
}
