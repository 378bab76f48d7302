// Stand-in for the Google Play Games plugin for Unity (GooglePlayGames.PlayGamesPlatform): signs in a local player (PLAY_GAMES_USER_NAME); scores and achievements change nothing.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; private set; }

		public static bool DebugLogEnabled { get; set; }

		readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

		/// <summary>
		/// A new platform, not signed in.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			Instance = new PlayGamesPlatform();
		}

		public static void Activate()
		{
			if (Instance == null)
			{
				Instance = new PlayGamesPlatform();
			}
		}

		public ILocalUser localUser
		{
			get { return m_localUser; }
		}

		/// <summary>
		/// Always signs in, as PLAY_GAMES_USER_NAME (default "Player").
		/// </summary>
		public void Authenticate(Action<bool> callback)
		{
			string name = Environment.GetEnvironmentVariable("PLAY_GAMES_USER_NAME");
			m_localUser.userName = string.IsNullOrEmpty(name) ? "Player" : name;
			m_localUser.authenticated = true;
			callback?.Invoke(true);
		}

		public bool IsAuthenticated()
		{
			return m_localUser.authenticated;
		}

		public Achievement GetAchievement(string achievementId)
		{
			return null;
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback?.Invoke(new IAchievement[0]);
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			callback?.Invoke(true);
		}

		public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
		{
			callback?.Invoke(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			callback?.Invoke(true);
		}

		public void ShowLeaderboardUI()
		{
			Debug.Log("Play Games: leaderboards (no screen here)");
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("Play Games: achievements (no screen here)");
		}
	}

	class PlayGamesLocalUser : ILocalUser
	{
		public string userName { get; set; }

		public bool authenticated { get; set; }
	}
}
