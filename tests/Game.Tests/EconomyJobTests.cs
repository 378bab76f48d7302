using System;
using System.Linq;
using System.Reflection;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Dictionary = System.Collections.Generic.Dictionary<string, object>;

/// The account and economy jobs (issue 11): shop (J13), lives (J14), free gems (J8), profile (J20), reset (J21),
/// settings (J22), tutorials (J26) and background sync (J27), opened as the player opens them; then the rules
/// they rest on.
public class EconomyJobTests
{
	[Fact]
	public void ShopShowsTheCatalogueWithTheStoresPricesAndTheWatchVideoRow()
	{
		var world = new GameWorld();
		int callsBefore = GameWorld.Server.Calls.Count;
		world.Boot();
		PopupShop2 shop = Driver.OpenShop(world);

		Assert.Contains("rows/purchases", GameWorld.Server.Calls.Skip(callsBefore));
		IAPItemMeta item = Session.sharedSession.iapItemsMeta.Single();
		Assert.Equal("gems_100", item.productInfo.sku);
		BuyGoldCell2[] cells = GameWorld.Field<BuyGoldCell2[]>(shop, "m_buyGoldCells");
		Assert.Equal("100", GameWorld.Field<Text>(cells[0], "m_countLabel").text);
		Assert.Equal("0.99", GameWorld.Field<Text>(cells[0], "m_priceLabel").text);
		Assert.Equal("", GameWorld.Field<Text>(cells[1], "m_countLabel").text);
		Assert.True(GameWorld.Field<Button>(shop, "m_watchVideoButton").gameObject.activeInHierarchy);
		Assert.False(GameWorld.Field<GameObject>(shop, "m_loadingSpinner").activeSelf);
		Assert.Equal("0", GameWorld.Field<Text>(shop, "m_balanceLabel").text);

		Driver.Press(GameWorld.Field<UIButtonNative>(shop, "m_backButton"));
		Assert.True(world.RunUntil(() => !PopupShop2.sharedPopup && !shop, 10));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void LivesComeBackForARewardedAdOrForGoldAndWithoutGoldTheShopOpens()
	{
		var world = new GameWorld();
		world.Boot();
		Driver.PlayToMap(world);

		// A lost life (as a failed level commits it): the HUD's lives button opens the popup; the ad gives one back.
		Driver.Commit(world, new UserStatusMeta { lifesNum = -1 }, s => s.LifesNum == 4);
		PopupBuyLifes2 popup = Driver.OpenLives(world);
		Assert.True(popup.watchAdButton.gameObject.activeSelf);
		Driver.Press(popup.watchAdButton);
		Assert.Equal(5, Session.sharedSession.userStatus.lifesNum);
		Assert.True(world.RunUntil(() => !popup && GameWorld.Me.Status.LifesNum == 5));

		// With gold (as a purchase commits it) the buy button fills the lives for fill_lifes_gold.
		Driver.Commit(world, new UserStatusMeta { lifesNum = -3, gold = 10 }, s => s.LifesNum == 2 && s.Gold == 10);
		popup = Driver.OpenLives(world);
		Assert.Equal("10", popup.gemsText.text);
		Driver.Press(popup.buyButton);
		Assert.Equal(5, Session.sharedSession.userStatus.lifesNum);
		Assert.True(world.RunUntil(() => !popup));
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.LifesNum == 5 && GameWorld.Me.Status.Gold == 0));

		// Without gold it leads to the shop.
		Driver.Commit(world, new UserStatusMeta { lifesNum = -1 }, s => s.LifesNum == 4);
		popup = Driver.OpenLives(world);
		Driver.Press(popup.buyButton);
		world.RunFrames(2);
		Assert.True(PopupShop2.sharedPopup);
		Assert.Equal(4, Session.sharedSession.userStatus.lifesNum);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void FreeGemsAdCommitsTheGold()
	{
		var world = new GameWorld();
		world.Boot();
		Driver.PlayToMap(world);
		Driver.Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_freeGemsButton"));
		world.RunFrames(2);

		Driver.Press(GameWorld.Field<Button>(PopupFreeGems2.sharedPopup, "watchButton"));
		Assert.Equal(1, Session.sharedSession.userStatus.gold);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 1));
		Assert.Equal("1", GameWorld.Field<Text>(HudMap2.sharedHudMap, "m_goldCountLabel").text);
		Assert.Single(UnityEngine.Object.FindObjectsOfType<UIAlertView>());
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void ProfileShowsNameStarsAndGemsAndCachesThePlayGamesName()
	{
		var world = new GameWorld();
		string username = world.Boot();
		Driver.Commit(world, new UserStatusMeta { xp = 12, gold = 34 }, s => s.Gold == 34);

		PopupProfile2 profile = Driver.OpenProfile(world);
		Assert.Equal(username, GameWorld.Field<Text>(profile, "m_userNameText").text);
		Assert.Equal("12", GameWorld.Field<Text>(profile, "m_starsText").text);
		Assert.Equal("34", GameWorld.Field<Text>(profile, "m_gemsText").text);
		Assert.True(GameWorld.Field<GameObject>(profile, "m_connectPopup").activeSelf);
		Assert.False(GameWorld.Field<GameObject>(profile, "m_disconnectPopup").activeSelf);
		Assert.False(string.IsNullOrEmpty(GameCenter.sharedInstance.userDisplayName));
		Assert.Equal(GameCenter.sharedInstance.userDisplayName, PlayerPrefs.GetString("gc_display_user_name"));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void ResetZeroesTheStatusAndPutsBackTheDefaultBaseAnEmptySaveGameAndTheTutorials()
	{
		var world = new GameWorld();
		world.Boot();
		// Progress as play leaves it: status, a played level, a finished tutorial.
		Session.sharedSession.saveGame.newLevelData(1).stars = 3;
		Session.sharedSession.saveGame.isDirty = true;
		TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.UnlockMap).state = Tutorial.State.Completed;
		Driver.Commit(world, new UserStatusMeta { xp = 3, gold = 7, silver = 50, matchesWon = 2, matchesLost = 1, lifesNum = -2 },
			s => s.MatchesWon == 2 && s.MatchesLost == 1);
		Assert.True(world.RunUntil(() => Driver.Stars(1) == 3));
		int callsBefore = GameWorld.Server.Calls.Count;

		PopupProfile2 profile = Driver.OpenProfile(world);
		Driver.Press(GameWorld.Field<UIButtonNative>(profile, "m_resetProfileButton"));
		world.RunFrames(1);
		Driver.AnswerAlert(UIAlertView.Option.Ok);

		// The map reopened on the empty save game lists its first level again, unplayed.
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 0 && !profile && Driver.Stars(1) == 0));
		GameServer.Status status = GameWorld.Me.Status;
		Assert.Equal((0, 0, 0d, 0d, 5), (status.MatchesWon, status.MatchesLost, status.Xp, status.Silver, status.LifesNum));
		Assert.NotNull(GameWorld.Me.Base);
		Assert.Contains("actions/user/update_level", GameWorld.Server.Calls.Skip(callsBefore));
		Assert.Equal(1, Session.sharedSession.myBaseUpgradeLevel);
		Assert.False(PlayerPrefs.HasKey("tutorial_UnlockMap"));
		Assert.False(TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockMap));
		Assert.True(Map.sharedMap);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void SettingsSwitchesAreKeptAndTheNotificationsSwitchReregistersPush()
	{
		var world = new GameWorld();
		world.Boot();
		Assert.True(world.RunUntil(() => GameWorld.Me.PushToken != null));
		string token = GameWorld.Me.PushToken;
		PopupSettings2 settings = Driver.OpenSettings(world);
		Assert.True(settings.musicSwitch.isOn && settings.soundSwitch.isOn && settings.notificationSwitch.isOn);

		Driver.Press(settings.musicSwitch.offButton);
		Driver.Press(settings.soundSwitch.offButton);
		Assert.False(Settings.currentSettings.musicEnabled);
		Assert.False(Settings.currentSettings.sfxEnabled);

		// Notifications off registers "-1" in place of the token; on again registers the token.
		Driver.Press(settings.notificationSwitch.offButton);
		Assert.True(world.RunUntil(() => GameWorld.Me.PushToken == "-1"));
		Driver.Press(settings.notificationSwitch.onButton);
		Assert.True(world.RunUntil(() => GameWorld.Me.PushToken == token));

		// The next start reads them back.
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
		settings = Driver.OpenSettings(world);
		Assert.False(settings.musicSwitch.isOn);
		Assert.False(settings.soundSwitch.isOn);
		Assert.True(settings.notificationSwitch.isOn);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void TutorialShowsOnceWhenItsGateOpensAndStaysDone()
	{
		var world = new GameWorld();
		world.Boot();
		Assert.False(PlayerPrefs.HasKey("tutorial_UnlockMap"));

		// The map's gate (after the first victory) shows UnlockMap; a tap on the backdrop ends it and opens the
		// upgrades, whose own gate shows the next tutorial.
		Map.sharedMap.setupTutorial();
		Assert.Equal(Tutorial.State.Running, TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.UnlockMap).state);
		world.RunFrames(60);
		Driver.Tap(world);
		Assert.Equal((int)Tutorial.State.Completed, PlayerPrefs.GetInt("tutorial_UnlockMap"));
		Assert.True(world.RunUntil(() => PopupUpgrades2.sharedPopup
			&& TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.UpgradePaddle).state == Tutorial.State.Running));

		// A completed one is not shown again, in this run or the next.
		Assert.Null(TutorialManager.sharedManager.showTutorial(Tutorial.Type.UnlockMap, null));
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
		Assert.True(TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockMap));
		Map.sharedMap.setupTutorial();
		Assert.False(TutorialManager.sharedManager.isHavingRunningTutorial);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void BackgroundSyncPushesStatusUploadsTheSaveGamePollsAndRefreshesTheToken()
	{
		var world = new GameWorld();
		world.Boot();

		// A pending status delta and a dirty save game go up.
		Session.sharedSession.commitUserStatusMeta(new UserStatusMeta { silver = 25 });
		Session.sharedSession.saveGame.newLevelData(1).stars = 2;
		Session.sharedSession.saveGame.isDirty = true;
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 25 && Driver.Stars(1) == 2));

		// The defense-log and resource-request polls come again after 15 minutes, not before.
		int logPolls = Driver.CallCount("actions/users/get_unread_defense_log_count");
		int requestPolls = Driver.CallCount("actions/user/getResourcesRequest");
		world.RunFrames(60);
		Assert.Equal(logPolls, Driver.CallCount("actions/users/get_unread_defense_log_count"));
		PlayerLoopHost.RunFrame(15 * 60);
		Assert.True(world.RunUntil(() => Driver.CallCount("actions/users/get_unread_defense_log_count") > logPolls
			&& Driver.CallCount("actions/user/getResourcesRequest") > requestPolls));

		// A token the server no longer knows: the push is answered token:false, the refresh fails and asks to retry;
		// with a good token again the retry refreshes it and the push goes through.
		FieldInfo tokenField = typeof(Session).GetField("m_accessToken", BindingFlags.NonPublic | BindingFlags.Instance);
		string token = Session.sharedSession.accessToken;
		tokenField.SetValue(Session.sharedSession, "expired");
		int refreshes = Driver.CallCount("user/reftoken");
		Session.sharedSession.commitUserStatusMeta(new UserStatusMeta { silver = 5 });
		Assert.True(world.RunUntil(() => Driver.CallCount("user/reftoken") > refreshes && UnityEngine.Object.FindObjectsOfType<UIAlertView>().Length == 1));
		Assert.Equal(25, GameWorld.Me.Status.Silver);
		tokenField.SetValue(Session.sharedSession, token);
		world.RunFrames(1);
		Driver.AnswerAlert(UIAlertView.Option.Ok);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 30));
		Assert.Equal(token, Session.sharedSession.accessToken);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	// ---- the rules ----

	[Fact]
	public void UserStatusMetaMergesDeltasClampedAtZeroAndSerializesOnlyNonZero()
	{
		var total = new UserStatusMeta();
		total.deserialize((Dictionary)Json.Deserialize("{\"lifes_num\":3,\"lifes_time\":100,\"matches_won\":4,\"matches_lost\":2,"
			+ "\"trophy_count\":7,\"xp\":10,\"gold\":5.5,\"silver\":20}"));

		// A reset-style delta: negated totals bring them to 0; more than there is stops at 0.
		var delta = new UserStatusMeta { lifesNum = -5, matchesWon = -4, matchesLost = 1, xp = 1, gold = 2, silver = -30 };
		total.merge(delta);
		Assert.Equal((0, 0, 3, 7), (total.lifesNum, total.matchesWon, total.matchesLost, total.trophyCount));
		Assert.Equal((11f, 7.5f, 0f, 100f), (total.xp, total.gold, total.silver, total.lifesTime));

		// Only non-zero fields are written, and never lifes_time; a delta keeps its signs.
		Dictionary written = total.serialize();
		Assert.Equal(new[] { "gold", "matches_lost", "trophy_count", "xp" }, written.Keys.OrderBy(k => k));
		Dictionary deltaWritten = delta.serialize();
		Assert.Equal(-5, deltaWritten.intValueForKey("lifes_num"));
		Assert.Equal(-4, deltaWritten.intValueForKey("matches_won"));
		Assert.Equal(-30f, deltaWritten.floatValueForKey("silver"));

		var back = new UserStatusMeta();
		back.deserialize((Dictionary)Json.Deserialize(Json.Serialize(written)));
		Assert.Equal(Json.Serialize(written), Json.Serialize(back.serialize()));
		Assert.Equal(0f, back.lifesTime);
	}

	[Fact]
	public void LivesRefillWhenTheTimerRunsOutNotBefore()
	{
		var world = new GameWorld();
		world.Boot();
		float refill = Session.sharedSession.globalSettings.refillLifeTime;

		Driver.Commit(world, new UserStatusMeta { lifesNum = -5 }, s => s.LifesNum == 0);
		world.RunFrames(10);
		PlayerLoopHost.RunFrame(refill - 60);
		world.RunFrames(10);
		Assert.Equal(0, Session.sharedSession.userStatus.lifesNum);
		Assert.Equal(0, GameWorld.Me.Status.LifesNum);

		PlayerLoopHost.RunFrame(120);
		Assert.Equal(5, Session.sharedSession.userStatus.lifesNum);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.LifesNum == 5));
	}

	[Fact]
	public void SettingsDefaultOnAreKeptInPlayerPrefsAndResetSilently()
	{
		PlayerLoopHost.Reset();
		PlayerLoopHost.PlayerPrefsPath = null;
		NotificationCenter.defaultCenter = new NotificationCenter();
		var posts = new System.Collections.Generic.List<string>();
		NotificationCenter.defaultCenter.addObserver(this, Settings.kSettingsDidChangeNotificationsOptionNotification, n => posts.Add("changed"));
		NotificationCenter.defaultCenter.addObserver(this, Settings.kSettingsDidSilentChangeNotificationsOptionNotification, n => posts.Add("silent"));

		Settings settings = freshSettings();
		Assert.True(settings.musicEnabled && settings.sfxEnabled && settings.notificationsEnabled);
		Assert.False(PlayerPrefs.HasKey("com.aob.Settings"));

		settings.musicEnabled = false;
		settings.notificationsEnabled = false;
		settings.notificationsEnabled = false;
		Assert.Equal(new[] { "changed" }, posts);
		settings = freshSettings();
		Assert.Equal((false, true, false), (settings.musicEnabled, settings.sfxEnabled, settings.notificationsEnabled));

		// Without a token the flag is reset quietly, only ever to off.
		settings.notificationsEnabled = true;
		settings.silentResetNotificationsEnabledFlagIfMust(false);
		Assert.True(settings.notificationsEnabled);
		settings.silentResetNotificationsEnabledFlagIfMust(true);
		settings.silentResetNotificationsEnabledFlagIfMust(true);
		Assert.Equal(new[] { "changed", "changed", "silent" }, posts);
		Assert.False(freshSettings().notificationsEnabled);
	}

	[Fact]
	public void TutorialStateIsReadFromPlayerPrefsAndOnlyCompletedIsKept()
	{
		PlayerLoopHost.Reset();
		PlayerLoopHost.PlayerPrefsPath = null;
		var tutorial = new Tutorial(); // WelcomeLevel1
		Assert.Equal(Tutorial.State.Pending, tutorial.state);
		Assert.True(tutorial.canBeShown());

		// Running lives in memory only: an interrupted one shows again on the next start.
		tutorial.state = Tutorial.State.Running;
		Assert.False(tutorial.canBeShown());
		Assert.Equal(Tutorial.State.Pending, new Tutorial().state);

		tutorial.state = Tutorial.State.Completed;
		Assert.Equal((int)Tutorial.State.Completed, PlayerPrefs.GetInt("tutorial_WelcomeLevel1"));
		var nextStart = new Tutorial();
		Assert.Equal(Tutorial.State.Completed, nextStart.state);
		Assert.False(nextStart.canBeShown());

		nextStart.reset();
		Assert.False(PlayerPrefs.HasKey("tutorial_WelcomeLevel1"));
		Assert.True(nextStart.canBeShown());
	}

	[Fact]
	public void SaveGameStoresUpgradesOneBasedAndLeavesEmptySectionsOut()
	{
		var save = new SaveGame();
		save.deserialize((Dictionary)Json.Deserialize("{\"balls_upgrades\":{\"4\":3},\"skills_upgrades\":{\"1\":1},"
			+ "\"unlocked_chapters\":{\"1\":{\"intro_played\":true,\"last_unlocked_level_id\":2}},"
			+ "\"levels_data\":{\"1\":{\"stars\":3},\"2\":{\"stars\":0}}}"));

		Assert.Equal(2, save.ballData(4).upgradeLevelIndex);
		Assert.Equal(0, save.skillData(1).upgradeLevelIndex);
		Assert.Null(save.paddleData(1));
		Assert.True(save.chapterData(1).introPlayed);
		Assert.Equal(2, save.chapterData(1).lastUnlockedLevelMetaId);
		Assert.Equal((2, 1, 3), (save.levelsCount, save.playedLevelsCount, save.wonStars));
		Assert.Equal(1, save.selectedChapterId);

		// Written back one-based; the empty paddles section and the unset chapter are left out.
		Dictionary written = (Dictionary)Json.Deserialize(Json.Serialize(save.serialize()));
		Assert.Equal(new[] { "balls_upgrades", "levels_data", "skills_upgrades", "unlocked_chapters" }, written.Keys.OrderBy(k => k));
		Assert.Equal(3, written.dictionaryForKey("balls_upgrades").intValueForKey("4"));
		save.newPaddleData(1).upgradeLevelIndex = 1;
		save.selectedChapterId = 2;
		written = save.serialize();
		Assert.Equal(2, written.dictionaryForKey("paddles_upgrades").intValueForKey("1"));
		Assert.Equal(2, written.intValueForKey("selected_chapter_id"));

		var back = new SaveGame();
		back.deserialize((Dictionary)Json.Deserialize(Json.Serialize(written)));
		Assert.Equal(Json.Serialize(written), Json.Serialize(back.serialize()));
		back.deserialize(null);
		Assert.Empty(back.serialize());
	}

	static Settings freshSettings()
	{
		typeof(Settings).GetField("s_currentSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		return Settings.currentSettings;
	}
}

/// How the job tests play: the buttons pressed as a tap does, the screens opened from where the player opens them.
static class Driver
{
	/// The stars of a level in the save game the server keeps (-1 when it has none for it).
	public static long Stars(int levelId)
	{
		return GameWorld.Me.SaveData?["levels_data"]?[levelId.ToString()]?["stars"]?.GetValue<long>() ?? -1;
	}

	/// A status delta committed as the game commits it, run until the server has it and the client has read the
	/// server's answer back (the session's did-sync post, and the same totals on both sides).
	public static void Commit(GameWorld world, UserStatusMeta delta, Func<GameServer.Status, bool> reached)
	{
		bool answered = false;
		object observer = new object();
		NotificationCenter.defaultCenter.addObserver(observer, Session.kSessionDidSyncUserStatusNotification, n => answered = true);
		Session.sharedSession.commitUserStatusMeta(delta);
		Assert.True(world.RunUntil(() =>
		{
			GameServer.Status server = GameWorld.Me.Status;
			UserStatusMeta local = Session.sharedSession.userStatus;
			return answered && reached(server) && server.LifesNum == local.lifesNum && server.Gold == local.gold
				&& server.Silver == local.silver && server.Xp == local.xp;
		}));
		NotificationCenter.defaultCenter.removeObserver(observer);
	}

	public static int CallCount(string api)
	{
		return GameWorld.Server.Calls.Count(c => c == api);
	}

	public static void Press(Button button)
	{
		button.onClick.Invoke();
	}

	public static void Press(UIButtonNative button)
	{
		button.button.onClick.Invoke();
	}

	/// A player past the tutorials presses Play: the menu goes and the map's HUD shows.
	public static void PlayToMap(GameWorld world)
	{
		TutorialManager.sharedManager.endAllTutorials();
		PressMenu(world, "m_playButton");
		Assert.True(world.RunUntil(() => HudMap2.sharedHudMap && HudMap2.sharedHudMap.gameObject.activeInHierarchy
			&& !FadeTransition.sharedTransition.isRunning));
		world.RunFrames(1);
	}

	/// The HUD's shop button, once the catalogue has arrived.
	public static PopupShop2 OpenShop(GameWorld world)
	{
		PlayToMap(world);
		Assert.True(world.RunUntil(() => null != Session.sharedSession.iapItemsMeta));
		Button shop = GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_shopButton");
		Assert.True(shop.interactable);
		Press(shop);
		world.RunFrames(2);
		return PopupShop2.sharedPopup;
	}

	public static Button BuyButton(PopupShop2 shop, int cell)
	{
		return GameWorld.Field<Button>(GameWorld.Field<BuyGoldCell2[]>(shop, "m_buyGoldCells")[cell - 1], "m_buyButton");
	}

	public static PopupBuyLifes2 OpenLives(GameWorld world)
	{
		Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_lifesButton"));
		world.RunFrames(2);
		return UnityEngine.Object.FindObjectOfType<PopupBuyLifes2>();
	}

	public static PopupProfile2 OpenProfile(GameWorld world)
	{
		PressMenu(world, "m_profileButton");
		world.RunFrames(2);
		return PopupProfile2.sharedPopup;
	}

	public static PopupSettings2 OpenSettings(GameWorld world)
	{
		PressMenu(world, "m_settingsButton");
		world.RunFrames(2);
		return PopupSettings2.sharedPopup;
	}

	/// A button of the menu, once it has started (the menu module shows from the frame before).
	static void PressMenu(GameWorld world, string button)
	{
		world.RunFrames(1);
		Press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, button));
	}

	/// The native alert's answer, sent to the alert's object as the native side does.
	public static void AnswerAlert(UIAlertView.Option option)
	{
		UIAlertView alert = UnityEngine.Object.FindObjectsOfType<UIAlertView>().Single();
		alert.gameObject.SendMessage("onNativeAlertMessage", ((int)option).ToString());
	}

	/// A tap in the middle of the screen, through the input manager.
	public static void Tap(GameWorld world)
	{
		Vector2 centre = new Vector2(Screen.width / 2, Screen.height / 2);
		PlayerLoopHost.SetPointer(true, centre);
		world.RunFrames(1);
		PlayerLoopHost.SetPointer(false, centre);
		world.RunFrames(1);
	}
}
