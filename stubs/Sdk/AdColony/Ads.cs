// Stand-in for the AdColony SDK for Unity (AdColony): every zone fills at once; a shown ad plays nothing and grants its zone's reward.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdColony
{
	public enum AdOrientationType
	{
		AdColonyOrientationPortrait
	}

	public class AppOptions
	{
		public AdOrientationType AdOrientation { get; set; }
	}

	public class AdOptions
	{
		public bool ShowPrePopup { get; set; }

		public bool ShowPostPopup { get; set; }
	}

	public class Zone
	{
		public string Identifier { get; set; }

		public bool Enabled { get; set; }

		public bool Rewarded { get; set; }
	}

	public class InterstitialAd
	{
		public string ZoneId { get; internal set; }

		public bool Expired { get; internal set; }
	}

	public static class Ads
	{
		/// <summary>
		/// The app's zones as the ad service's dashboard holds them: the rewarded ones and the
		/// name of their reward; each grants one.
		/// </summary>
		static readonly Dictionary<string, string> kRewardNames = new Dictionary<string, string>
		{
			{ "YOUR_ADCOLONY_ZONE_ID_01", "gems" },
			{ "YOUR_ADCOLONY_ZONE_ID_02", "life" },
			{ "YOUR_ADCOLONY_ZONE_ID_03", "upgrade" },
			{ "YOUR_ADCOLONY_ZONE_ID_04", "ball" },
			{ "YOUR_ADCOLONY_ZONE_ID_05", "silver" }
		};
		const int kRewardAmount = 1;

		static List<Zone> s_zones;

		public static event Action<List<Zone>> OnConfigurationCompleted;
		public static event Action<InterstitialAd> OnRequestInterstitial;
		public static event Action<string> OnRequestInterstitialFailedWithZone;
		public static event Action<InterstitialAd> OnOpened;
		public static event Action<InterstitialAd> OnClosed;
		public static event Action<InterstitialAd> OnExpiring;
		public static event Action<InterstitialAd> OnAudioStarted;
		public static event Action<InterstitialAd> OnAudioStopped;
		public static event Action<string, bool, string, int> OnRewardGranted;

		/// <summary>
		/// Answers OnConfigurationCompleted with every zone enabled, at the next frame (the game
		/// listens only after this call). A new configuration drops the listeners of an earlier one,
		/// whose owners the engine stand-in's reset has destroyed.
		/// </summary>
		public static void Configure(string appId, AppOptions options, params string[] zoneIds)
		{
			OnConfigurationCompleted = null;
			OnRequestInterstitial = null;
			OnRequestInterstitialFailedWithZone = null;
			OnOpened = null;
			OnClosed = null;
			OnExpiring = null;
			OnAudioStarted = null;
			OnAudioStopped = null;
			OnRewardGranted = null;

			s_zones = new List<Zone>();
			foreach (string zoneId in zoneIds)
			{
				s_zones.Add(new Zone { Identifier = zoneId, Enabled = true, Rewarded = kRewardNames.ContainsKey(zoneId) });
			}
			new GameObject("AdColony").AddComponent<ConfigurationAnswer>();
		}

		class ConfigurationAnswer : MonoBehaviour
		{
			void Start()
			{
				OnConfigurationCompleted?.Invoke(s_zones);
				Destroy(gameObject);
			}
		}

		public static void RequestInterstitialAd(string zoneId, AdOptions adOptions)
		{
			OnRequestInterstitial?.Invoke(new InterstitialAd { ZoneId = zoneId });
		}

		/// <summary>
		/// Plays nothing: opened, the reward of a rewarded zone, closed.
		/// </summary>
		public static void ShowAd(InterstitialAd ad)
		{
			OnOpened?.Invoke(ad);
			string rewardName;
			if (kRewardNames.TryGetValue(ad.ZoneId, out rewardName))
			{
				OnRewardGranted?.Invoke(ad.ZoneId, true, rewardName, kRewardAmount);
			}
			OnClosed?.Invoke(ad);
		}
	}
}
