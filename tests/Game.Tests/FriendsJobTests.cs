using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The friends and attack jobs (J15-J19): challenge, an attack on a base settled with the server, the defense log
/// and revenge, resource requests. Two players are two worlds (two devices) on the one server stand-in; a world
/// restarted on its PlayerPrefs file is that player again. Friends come only from Facebook: each player links a
/// Facebook account of its own (FB_USER_ID) and the one whose friends list names the other (FB_FRIENDS) sees its
/// row. A victim is otherwise the server's random one, the attacker found in the defense log, or a player looked up
/// by id (Session.requestUserMeta). The physics' part of the attack level (a ball hitting the core, falling out) is
/// played with messages and positions.
public class FriendsJobTests
{
	// ---- the player's and the physics' part ----

	static void press(UIButtonNative button)
	{
		button.button.onClick.Invoke();
	}

	static int myId
	{
		get { return Session.sharedSession.user.id; }
	}

	/// A new player on a new device, past the first levels' tutorials (as autocompleteTutorialIfMust ends them),
	/// with silver (as a reward commits it).
	static GameWorld newPlayer(float silver)
	{
		GameWorld world = new GameWorld();
		world.Boot();
		TutorialManager.sharedManager.endAllTutorials();
		if (silver > 0)
		{
			addSilver(world, silver);
		}
		return world;
	}

	static void addSilver(GameWorld world, float silver)
	{
		int id = myId;
		double expected = GameWorld.ServerUser(id).Status.Silver + silver;
		UserStatusMeta status = new UserStatusMeta();
		status.silver = silver;
		Session.sharedSession.commitUserStatusMeta(status, true);
		awaitStatusSync(world, () => GameWorld.ServerUser(id).Status.Silver == expected);
	}

	/// Runs until the server holds the status change and the client has taken its answer (the push is done, so
	/// the next start of this device does not send it again).
	static void awaitStatusSync(GameWorld world, Func<bool> serverHasIt)
	{
		bool synced = false;
		object observer = new object();
		NotificationCenter.defaultCenter.addObserver(observer, Session.kSessionDidSyncUserStatusNotification, n => synced = true);
		Assert.True(world.RunUntil(() => serverHasIt() ? synced : (synced = false)));
		NotificationCenter.defaultCenter.removeObserver(observer);
	}

	/// The player's base uploaded as the editor saves it, with the given layout (null: the default one).
	static void saveBase(GameWorld world, LevelMeta.BrickMappingNode[,] layout = null)
	{
		if (null != layout)
		{
			Session.sharedSession.myBaseMeta.applyEdit(layout);
		}
		bool saved = false;
		Session.sharedSession.saveMyBaseMetaData((session, error) => saved = null == error);
		Assert.True(world.RunUntil(() => saved));
	}

	/// The player again: the app started a second time on the world's device.
	static void comeBack(GameWorld world)
	{
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
	}

	static UserMeta lookUp(GameWorld world, int id)
	{
		UserMeta found = null;
		Session.sharedSession.requestUserMeta(id, (session, userMeta, error) => found = userMeta);
		Assert.True(world.RunUntil(() => null != found));
		return found;
	}

	/// From the menu: Play leaves it for the map, whose HUD's base button opens the base editor.
	static HudLevelEditor2 openBase(GameWorld world)
	{
		world.RunFrames(1);
		press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_playButton"));
		Assert.True(world.RunUntil(() => !MainMenu2.sharedMenu && HudMap2.sharedHudMap && HudMap2.sharedHudMap.gameObject.activeInHierarchy));
		world.RunFrames(1);
		GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_myBaseButton").onClick.Invoke();
		Assert.True(world.RunUntil(() => HudLevelEditor2.sharedHudLevelEditor && LevelEditor.sharedLevelEditor));
		world.RunFrames(1);
		return HudLevelEditor2.sharedHudLevelEditor;
	}

	/// The challenge popup's random opponent, shown in the attack confirmation.
	static PopupChallengeFriendsAttackConfirm2 challengeRandomOpponent(GameWorld world)
	{
		Assert.True(world.RunUntil(() => PopupChallengeFriends2.sharedPopup));
		world.RunFrames(1);
		press(GameWorld.Field<UIButtonNative>(PopupChallengeFriends2.sharedPopup, "m_randomChallengeButton"));
		Assert.True(world.RunUntil(() => PopupChallengeFriendsAttackConfirm2.sharedPopup));
		return PopupChallengeFriendsAttackConfirm2.sharedPopup;
	}

	/// From the open confirmation: Attack, one ball bought in the ball popup, Play; in the level built on the
	/// victim's base the ball is chosen and launched, then the core falls (won) or the ball falls out (lost).
	/// Returns the silver the balls cost.
	static float attack(GameWorld world, bool win)
	{
		PopupChallengeFriendsAttackConfirm2 confirm = PopupChallengeFriendsAttackConfirm2.sharedPopup;
		world.RunFrames(1);
		press(GameWorld.Field<UIButtonNative>(confirm, "m_attackButton"));
		Assert.True(world.RunUntil(() => !confirm && PopupAddBalls2.sharedPopup));
		world.RunFrames(1);
		PopupAddBalls2 balls = PopupAddBalls2.sharedPopup;
		AddBallCell2 cell = balls.GetComponentInChildren<AddBallCell2>();
		GameWorld.Field<Button>(cell, "m_addButton").onClick.Invoke();
		float cost = cell.totalSilverCost;
		float silver = Session.sharedSession.userStatus.silver;
		List<bool> replies = new List<bool>();
		PopupAddBalls2.COMPLETION_BLOCK completion = balls.completionBlock;
		balls.completionBlock = (sender, accepted) => { replies.Add(accepted); completion(sender, accepted); };
		press(GameWorld.Field<UIButtonNative>(balls, "m_playButton"));
		Assert.Equal(silver - cost, Session.sharedSession.userStatus.silver);
		// Back pressed while the popup hides: the attack stays accepted, reported once.
		press(balls.backButton);
		Assert.Equal(new[] { true }, replies);

		Assert.True(world.RunUntil(() => Level.currentLevel && Hud2.sharedHud && !PopupAddBalls2.sharedPopup, 300));
		world.RunFrames(2);
		Level level = Level.currentLevel;
		Hud2.sharedHud.ballSelector.GetComponentsInChildren<Button>().Single().onClick.Invoke();
		world.RunFrames(1);
		Ball ball = level.aliveBalls.Single();
		Vector2 paddleArea = GameWorld.ToScreen(new Vector2(0f, -5.5f));
		PlayerLoopHost.SetPointer(true, paddleArea);
		world.RunFrames(1);
		PlayerLoopHost.SetPointer(false, paddleArea);
		world.RunFrames(1);
		if (win)
		{
			for (int i = 0; i < 100 && !level.coreBrick.isDestroyed; i++)
			{
				GameWorld.Collide(ball, level.coreBrick);
				GameWorld.Collide(ball, level.paddle.paddleBody);
			}
			Assert.True(world.RunUntil(() => PopupGameOverVictory2.sharedPopup, 120));
		}
		else
		{
			ball.transform.position = new Vector3(0f, -12f, 0f);
			Assert.True(world.RunUntil(() => PopupGameOverFail2.sharedPopup, 120));
		}
		world.RunFrames(1);
		return cost;
	}

	static GameServer.DefenseLog awaitDefenseLog(GameWorld world, int victimId, int attackerId)
	{
		Assert.True(world.RunUntil(() => GameWorld.Server.DefenseLogs.Any(l => l.VictimId == victimId && l.AttackerId == attackerId)));
		return GameWorld.Server.DefenseLogs.Single(l => l.VictimId == victimId && l.AttackerId == attackerId);
	}

	static GameServer.ResourceRequest request(int fromId, int toId)
	{
		return GameWorld.Server.ResourceRequests.Single(r => r.FromId == fromId && r.ToId == toId);
	}

	/// Signs the player in to a new Facebook account (FB_USER_ID) through a connect button (the profile's, or a
	/// friends popup's connect module) and the login popup's Connect: the server links the player to it. Returns
	/// the account's id.
	internal static string connectFacebook(GameWorld world, UIButtonNative connectButton)
	{
		string facebookId = "fb_" + Guid.NewGuid().ToString("N");
		Environment.SetEnvironmentVariable("FB_USER_ID", facebookId);
		press(connectButton);
		world.RunFrames(2);
		press(GameWorld.Field<UIButtonNative>(LoginFbPopup2.sharedPopup, "m_connectButton"));
		Assert.True(world.RunUntil(() => !LoginFbPopup2.sharedPopup && GameWorld.Me.FacebookId == facebookId));
		return facebookId;
	}

	/// A new player with silver, linked to Facebook from its profile, and named Bob Local in the friends list of
	/// the Facebook account the next player connects.
	static GameWorld newFacebookFriend(float silver)
	{
		GameWorld world = newPlayer(silver);
		string facebookId = connectFacebook(world, GameWorld.Field<UIButtonNative>(Driver.OpenProfile(world), "m_connectButton"));
		Environment.SetEnvironmentVariable("FB_FRIENDS", facebookId + ":Bob Local");
		return world;
	}

	static void forgetFacebookAccounts()
	{
		Environment.SetEnvironmentVariable("FB_USER_ID", null);
		Environment.SetEnvironmentVariable("FB_FRIENDS", null);
	}

	/// The friends popup, not connected yet: its connect module's Connect links the player to Facebook; then the
	/// one friend's row, once the friend's game user has arrived (its spinner gone) and the row's button can be tapped.
	static T connectAndFindFriend<T>(GameWorld world, Component popup, string rowButton) where T : UITableViewCellNative
	{
		world.RunFrames(1);
		Assert.True(GameWorld.Field<GameObject>(popup, "m_connectModule").activeSelf);
		connectFacebook(world, GameWorld.Field<UIButtonNative>(popup, "m_connectButton"));
		UITableViewNative table = GameWorld.Field<UITableViewNative>(popup, "m_tableView");
		Assert.True(world.RunUntil(() => table.visibleCells.Length == 1
			&& !GameWorld.Field<GameObject>(table.visibleCells[0], "m_loadingSpinner").activeSelf));
		T row = (T)table.visibleCells[0];
		world.RunFrames(1);
		Assert.True(GameWorld.Field<UIButtonNative>(row, rowButton).userInteractionEnabled);
		Assert.Equal("Bob Local", GameWorld.Field<Text>(row, "m_friendNameLabel").text);
		return row;
	}

	// ---- the jobs ----

	[Fact]
	public void AChallengeFromTheMenuWinsAgainstARandomOpponentAndReachesItsDefenseLog()
	{
		saveBase(newPlayer(0));
		GameWorld attacker = newPlayer(20);
		int attackerId = myId;

		// The menu's Challenge; the challenge popup's random opponent (a player with a base) in the confirmation.
		attacker.RunFrames(1);
		press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_challengeButton"));
		PopupChallengeFriendsAttackConfirm2 confirm = challengeRandomOpponent(attacker);
		UserMeta victim = confirm.userMeta;
		Assert.NotEqual(attackerId, victim.id);
		Assert.NotNull(GameWorld.ServerUser(victim.id).Base);
		Assert.Equal(victim.fullName, confirm.opponentName.text);

		float cost = attack(attacker, true);
		Assert.Same(victim, Level.currentLevel.onlineVictimUserMeta);
		Assert.False(MainMenu2.sharedMenu);
		Assert.False(Map.sharedMap);

		// save_multiplayer_game settles the raid: the victim's log, the attacker's won match and silver.
		GameServer.DefenseLog log = awaitDefenseLog(attacker, victim.id, attackerId);
		Assert.True(log.Win);
		Assert.False(log.Read);
		Assert.True(attacker.RunUntil(() => GameWorld.ServerUser(attackerId).Status.MatchesWon == 1
			&& GameWorld.ServerUser(attackerId).Status.Silver == 20 - cost + log.SilverWon + log.SilverSteal));

		// Back leaves the raid for the attacker's own base.
		attacker.RunFrames(1);
		press(GameWorld.Field<UIButtonNative>(PopupGameOverVictory2.sharedPopup, "m_backButton"));
		Assert.True(attacker.RunUntil(() => !Level.currentLevel && LevelEditor.sharedLevelEditor && !PopupGameOverVictory2.sharedPopup));
	}

	[Fact]
	public void AChallengeFromTheBaseIsLostAndReachesTheVictimsDefenseLog()
	{
		saveBase(newPlayer(100));
		GameWorld attacker = newPlayer(20);
		int attackerId = myId;
		int lives = Session.sharedSession.userStatus.lifesNum;

		// The base editor's challenge button.
		GameWorld.Field<Button>(openBase(attacker), "m_challengeFriendsButton").onClick.Invoke();
		UserMeta victim = challengeRandomOpponent(attacker).userMeta;
		double victimSilver = GameWorld.ServerUser(victim.id).Status.Silver;
		attack(attacker, false);

		// A lost raid: the victim's log says so, the attacker's match is lost with a life, the victim keeps its silver.
		GameServer.DefenseLog log = awaitDefenseLog(attacker, victim.id, attackerId);
		Assert.False(log.Win);
		Assert.True(attacker.RunUntil(() => GameWorld.ServerUser(attackerId).Status.MatchesLost == 1 && GameWorld.ServerUser(attackerId).Status.LifesNum == lives - 1));
		Assert.Equal(victimSilver, GameWorld.ServerUser(victim.id).Status.Silver);
	}

	[Fact]
	public void AFacebookFriendsRowChallengesItsBaseAndReachesItsDefenseLog()
	{
		try
		{
			GameWorld victimWorld = newFacebookFriend(50);
			int victimId = myId;
			saveBase(victimWorld);
			GameWorld attacker = newPlayer(20);
			int attackerId = myId;

			// The menu's Challenge, connected from the popup: the friend's row shows the silver a raid wins.
			attacker.RunFrames(1);
			press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_challengeButton"));
			Assert.True(attacker.RunUntil(() => PopupChallengeFriends2.sharedPopup));
			ChallengeFriendCell2 row = connectAndFindFriend<ChallengeFriendCell2>(attacker, PopupChallengeFriends2.sharedPopup, "m_attackButton");
			Assert.Equal(victimId, row.friendMeta.userMeta.id);
			Assert.Equal("5", GameWorld.Field<Text>(row, "m_silverLabel").text);

			// The row's attack: the confirmation for the friend, the raid won and settled in the friend's log.
			press(GameWorld.Field<UIButtonNative>(row, "m_attackButton"));
			Assert.Same(row.friendMeta.userMeta, PopupChallengeFriendsAttackConfirm2.sharedPopup.userMeta);
			attack(attacker, true);
			Assert.True(awaitDefenseLog(attacker, victimId, attackerId).Win);
			Assert.Empty(PlayerLoopHost.Exceptions);
		}
		finally
		{
			forgetFacebookAccounts();
		}
	}

	[Fact]
	public void TheDefenseLogShowsTheUnreadRaidAndItsRevengeAttacksTheAttacker()
	{
		GameWorld victimWorld = newPlayer(50);
		int victimId = myId;
		saveBase(victimWorld);
		GameWorld attacker = newPlayer(20);
		int attackerId = myId;
		string attackerName = Session.sharedSession.user.fullName;
		PopupChallengeFriendsAttackConfirm2.openSharedPopup(lookUp(attacker, victimId));
		attack(attacker, true);
		GameServer.DefenseLog log = awaitDefenseLog(attacker, victimId, attackerId);
		Assert.Equal(5, log.SilverSteal);

		// The victim's next start: the unread count on the base's badge.
		comeBack(victimWorld);
		Assert.True(victimWorld.RunUntil(() => Session.sharedSession.unreadDefenseLogCount == 1));
		HudLevelEditor2 hud = openBase(victimWorld);
		Text badge = GameWorld.Field<Text>(hud, "m_defenseLogNotificationLabel");
		Assert.Equal("1", badge.text);
		Assert.True(badge.transform.parent.gameObject.activeSelf);

		// The log: the raid read, a revenge row for the attacker showing the silver stolen.
		GameWorld.Field<Button>(hud, "m_defenseLogButton").onClick.Invoke();
		PopupDefenseLog2 popup = PopupDefenseLog2.sharedPopup;
		victimWorld.RunFrames(1);
		Assert.Equal(0, Session.sharedSession.unreadDefenseLogCount);
		UITableViewNative table = GameWorld.Field<UITableViewNative>(popup, "m_tableView");
		Assert.True(victimWorld.RunUntil(() => table.visibleCells.Length == 1));
		DefenseLogCell2 cell = (DefenseLogCell2)table.visibleCells.Single();
		Assert.Equal("revenge_cell", cell.reuseIdentifier);
		// The first row's top edge at the content's top, whatever height the content had before.
		Assert.Equal(0f, cell.rectTransform.anchoredPosition.y + cell.rectTransform.rect.y + cell.rectTransform.rect.height);
		Assert.Equal(attackerName, GameWorld.Field<Text>(cell, "m_friendNameLabel").text);
		Assert.Equal("-5", GameWorld.Field<Text>(cell, "m_silverLabel").text);
		Assert.True(GameWorld.Server.DefenseLogs.Single(l => l.Id == log.Id).Read);

		// Revenge: the confirmation for the attacker, and the raid on its base.
		victimWorld.RunFrames(1);
		GameWorld.Field<Button>(cell, "m_attackButton").onClick.Invoke();
		Assert.Equal(attackerId, PopupChallengeFriendsAttackConfirm2.sharedPopup.userMeta.id);
		attack(victimWorld, true);
		Assert.False(PopupDefenseLog2.sharedPopup);
		Assert.True(awaitDefenseLog(victimWorld, attackerId, victimId).Win);
	}

	/// The base's request button, connected from the popup: the friend's row (with its silver) opens the amount popup.
	static void askForSilver(GameWorld asker, float slider)
	{
		GameWorld.Field<Button>(openBase(asker), "m_requestResourcesButton").onClick.Invoke();
		RequestResourceCell2 row = connectAndFindFriend<RequestResourceCell2>(asker, PopupRequestResources2.sharedPopup, "m_requestButton");
		Assert.Equal("1,000", GameWorld.Field<Text>(row, "m_silverLabel").text);
		press(GameWorld.Field<UIButtonNative>(row, "m_requestButton"));
		PopupRequestResourcesNum2 popup = PopupRequestResourcesNum2.sharedPopup;
		asker.RunFrames(1);
		// A quarter of the friend's share (10% of 1000 silver) at first; the slider sets the amount.
		Text amount = GameWorld.Field<Text>(popup, "m_resourcesNumLabel");
		Assert.Equal("25", amount.text);
		GameWorld.Field<Slider>(popup, "m_slider").value = slider;
		Assert.Equal((slider * 100).ToString(), amount.text);
		press(GameWorld.Field<UIButtonNative>(popup, "m_requestButton"));
		Assert.True(asker.RunUntil(() => !PopupRequestResourcesNum2.sharedPopup));
	}

	/// The friend's next start: the request arrives (getResourcesRequest), the base's badge counts it and its
	/// request button opens it.
	static PopupRequestResourcesAccept2 openIncomingRequest(GameWorld friend, string askerName, string amount)
	{
		comeBack(friend);
		Assert.True(friend.RunUntil(() => Session.sharedSession.incommingResourcesRequests.Length == 1));
		HudLevelEditor2 hud = openBase(friend);
		Assert.Equal("1", GameWorld.Field<Text>(hud, "m_requestResourcesNotificationLabel").text);
		GameWorld.Field<Button>(hud, "m_requestResourcesButton").onClick.Invoke();
		PopupRequestResourcesAccept2 popup = PopupRequestResourcesAccept2.sharedPopup;
		friend.RunFrames(1);
		Assert.Equal(askerName, GameWorld.Field<Text>(popup, "m_friendName").text);
		Assert.Equal(amount, GameWorld.Field<Text>(popup, "m_resourcesNumLabel").text);
		return popup;
	}

	/// The asker's next start: the answer arrives (getResourcesRequestAnswer) and the request button opens it.
	static PopupRequestResourcesAnswer2 openAnswer(GameWorld asker, string subtitle, string action)
	{
		comeBack(asker);
		Assert.True(asker.RunUntil(() => Session.sharedSession.answerResourcesRequests.Length == 1));
		GameWorld.Field<Button>(openBase(asker), "m_requestResourcesButton").onClick.Invoke();
		PopupRequestResourcesAnswer2 popup = PopupRequestResourcesAnswer2.sharedPopup;
		asker.RunFrames(1);
		Assert.Equal(subtitle, GameWorld.Field<Text>(popup, "m_subtitleLabel").text);
		Assert.Equal(action, GameWorld.Field<UIButtonNative>(popup, "m_actionButton").title);
		return popup;
	}

	[Fact]
	public void ARequestForSilverFromAFacebookFriendsRowIsAcceptedAndCollected()
	{
		try
		{
			GameWorld friend = newFacebookFriend(1000);
			int friendId = myId;
			GameWorld asker = newPlayer(0);
			int askerId = myId;
			askForSilver(asker, 0.5f);
			string askerName = Session.sharedSession.user.fullName;
			Assert.Equal(50, request(askerId, friendId).Count);
			Assert.Equal(0, request(askerId, friendId).Status);

			PopupRequestResourcesAccept2 accept = openIncomingRequest(friend, askerName, "50");
			press(GameWorld.Field<UIButtonNative>(accept, "m_acceptButton"));
			awaitStatusSync(friend, () => !PopupRequestResourcesAccept2.sharedPopup && request(askerId, friendId).Status == 1
				&& GameWorld.ServerUser(friendId).Status.Silver == 950);
			Assert.Empty(Session.sharedSession.incommingResourcesRequests);

			PopupRequestResourcesAnswer2 answer = openAnswer(asker, "sent you some silver", "claim");
			press(GameWorld.Field<UIButtonNative>(answer, "m_actionButton"));
			awaitStatusSync(asker, () => !PopupRequestResourcesAnswer2.sharedPopup && request(askerId, friendId).Status == 3
				&& GameWorld.ServerUser(askerId).Status.Silver == 50);
			Assert.Empty(Session.sharedSession.answerResourcesRequests);
			Assert.Empty(PlayerLoopHost.Exceptions);
		}
		finally
		{
			forgetFacebookAccounts();
		}
	}

	[Fact]
	public void ADeclinedRequestIsClosedWithoutSilver()
	{
		try
		{
			GameWorld friend = newFacebookFriend(1000);
			int friendId = myId;
			GameWorld asker = newPlayer(0);
			int askerId = myId;
			askForSilver(asker, 1f);
			string askerName = Session.sharedSession.user.fullName;

			PopupRequestResourcesAccept2 accept = openIncomingRequest(friend, askerName, "100");
			press(GameWorld.Field<UIButtonNative>(accept, "m_declineButton"));
			Assert.True(friend.RunUntil(() => !PopupRequestResourcesAccept2.sharedPopup && request(askerId, friendId).Status == 2));

			PopupRequestResourcesAnswer2 answer = openAnswer(asker, "declined silver request", "close");
			press(GameWorld.Field<UIButtonNative>(answer, "m_actionButton"));
			Assert.True(asker.RunUntil(() => !PopupRequestResourcesAnswer2.sharedPopup && request(askerId, friendId).Status == 3));
			asker.RunFrames(30);
			Assert.Equal(0, GameWorld.ServerUser(askerId).Status.Silver);
			Assert.Equal(1000, GameWorld.ServerUser(friendId).Status.Silver);
		}
		finally
		{
			forgetFacebookAccounts();
		}
	}

	/// The list's content moved by step each frame (positive: down the list).
	static void scroll(GameWorld world, UITableViewNative table, int frames, float step)
	{
		RectTransform content = GameWorld.Field<RectTransform>(table, "m_contentRectTransform");
		for (int i = 0; i < frames; i++)
		{
			content.anchoredPosition += new Vector2(0f, step);
			world.RunFrames(1);
		}
	}

	/// A friends popup, connected to an account with 51 Facebook friends: a first page of 50; a scroll past row 25
	/// asks for the next, the last one, and then for an empty one; a friend who joins meanwhile comes with a later
	/// scroll there.
	static void pageFriends(GameWorld world, Component popup)
	{
		string prefix = "fb_" + Guid.NewGuid().ToString("N") + "_";
		string friends51 = string.Join(",", Enumerable.Range(0, 51).Select(i => prefix + i + ":Friend " + i));
		Environment.SetEnvironmentVariable("FB_FRIENDS", friends51);
		world.RunFrames(1);
		connectFacebook(world, GameWorld.Field<UIButtonNative>(popup, "m_connectButton"));
		List<FriendMeta> friends = GameWorld.Field<List<FriendMeta>>(popup, "m_friendsList");
		Assert.True(world.RunUntil(() => friends.Count == 50));
		UITableViewNative table = GameWorld.Field<UITableViewNative>(popup, "m_tableView");
		scroll(world, table, 30, 100f);
		Assert.Contains(table.visibleCells, c => friends.IndexOf(GameWorld.Field<FriendMeta>(c, "m_friendMeta")) > 25);
		Assert.True(world.RunUntil(() => friends.Count == 51));
		world.RunFrames(5);
		Assert.Equal(51, friends.Count);

		Environment.SetEnvironmentVariable("FB_FRIENDS", friends51 + "," + prefix + "51:Friend 51");
		scroll(world, table, 5, -100f);
		scroll(world, table, 10, 100f);
		Assert.True(world.RunUntil(() => friends.Count == 52));
	}

	[Fact]
	public void TheFriendsListsAskForTheNextPageAgainAfterAnEmptyOne()
	{
		try
		{
			GameWorld challenger = newPlayer(0);
			challenger.RunFrames(1);
			press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_challengeButton"));
			Assert.True(challenger.RunUntil(() => PopupChallengeFriends2.sharedPopup));
			pageFriends(challenger, PopupChallengeFriends2.sharedPopup);

			GameWorld asker = newPlayer(0);
			GameWorld.Field<Button>(openBase(asker), "m_requestResourcesButton").onClick.Invoke();
			pageFriends(asker, PopupRequestResources2.sharedPopup);
			Assert.Empty(PlayerLoopHost.Exceptions);
		}
		finally
		{
			forgetFacebookAccounts();
		}
	}

	// ---- the rules ----

	static UserMeta victimFromJson(string text)
	{
		UserMeta userMeta = new UserMeta();
		userMeta.deserialize((Dictionary<string, object>)Json.Deserialize(text.Replace('\'', '"')));
		return userMeta;
	}

	static float minimumWin(UserMeta victim)
	{
		float silver;
		Session.sharedSession.computeMinimumWinsForVictimUserMeta(victim, out silver);
		return silver;
	}

	static float minimumSteal(UserMeta victim)
	{
		float silver;
		Session.sharedSession.computeMinimumStealsForVictimUserMeta(victim, out silver);
		return silver;
	}

	[Fact]
	public void TheMinimumWinIsTheBasesRewardsAndTheStealTheVictimsShareOfSilver()
	{
		// A base of brick 1 at levels 1 and 2 (reward 1, 2), one past its last level (read as level 1), an unknown
		// brick and the core; 10% of 1005 silver rounds up to 101.
		GameWorld victimWorld = newPlayer(1005);
		int victimId = myId;
		LevelMeta.BrickMappingNode[,] layout = Session.sharedSession.myBaseMeta.editableLevelMeta.bricksMapping;
		layout[0, 0] = new LevelMeta.BrickMappingNode(1, 0);
		layout[0, 1] = new LevelMeta.BrickMappingNode(1, 1);
		layout[0, 2] = new LevelMeta.BrickMappingNode(1, 8);
		layout[0, 6] = new LevelMeta.BrickMappingNode(99, 0);
		saveBase(victimWorld, layout);

		GameWorld attacker = newPlayer(20);
		int attackerId = myId;
		UserMeta victim = lookUp(attacker, victimId);
		Assert.Equal(4, minimumWin(victim));
		Assert.Equal(101, minimumSteal(victim));

		// Without status nothing can be stolen; a Facebook friend without a game status (FriendMeta's shared
		// NULL status) wins nothing; without a base the default one (a core only) counts.
		const string pos = "'pos': {'1': {'1': '1_1', '2': '1_2'}, '3': {'4': '2_1'}}";
		Assert.Equal(0, minimumSteal(victimFromJson("{'id': 7, 'level': {" + pos + "}}")));
		Assert.Equal(3, minimumWin(victimFromJson("{'id': 7, 'level': {" + pos + "}}")));
		UserMeta friend = victimFromJson("{'id': 7, 'level': {" + pos + "}}");
		friend.userStatus_set_NULL_ifPossible();
		Assert.Equal(0, minimumWin(friend));
		Assert.Equal(0, minimumWin(victimFromJson("{'id': 7, 'status': {'silver': 10}}")));
		Assert.Equal(1, minimumSteal(victimFromJson("{'id': 7, 'status': {'silver': 10}}")));

		// The confirmation shows both; a won raid takes the steal from the victim to the attacker, with the silver
		// collected in the level.
		PopupChallengeFriendsAttackConfirm2.openSharedPopup(victim);
		Assert.Equal("105", PopupChallengeFriendsAttackConfirm2.sharedPopup.silverLabel.text);
		float cost = attack(attacker, true);
		float collected = Level.currentLevel.totalSilver;
		Assert.Equal((101 + collected).ToString(), GameWorld.Field<Text>(PopupGameOverVictory2.sharedPopup, "m_silverLabel").text);
		GameServer.DefenseLog log = awaitDefenseLog(attacker, victimId, attackerId);
		Assert.Equal(101, log.SilverSteal);
		Assert.Equal(collected, log.SilverWon);
		Assert.Equal(904, GameWorld.ServerUser(victimId).Status.Silver);
		Assert.True(attacker.RunUntil(() => GameWorld.ServerUser(attackerId).Status.Silver == 20 - cost + collected + 101));
	}

	[Fact]
	public void TheDefenseLogPagesFiftyAtATimeWaitsForTheEndOfAScrollAndAsksAgainAfterAnEmptyPage()
	{
		GameWorld victimWorld = newPlayer(0);
		int victimId = myId;

		// 51 raids settled one after another as the game-over popups settle them, every other one won.
		GameWorld attacker = newPlayer(0);
		UserMeta victim = lookUp(attacker, victimId);
		int settled = 0;
		for (int i = 0; i < 51; i++)
		{
			Session.sharedSession.saveMultiplayerGame(victim, i % 2 == 0, 0, 0, 10, (session, error) => settled++);
			Assert.True(attacker.RunUntil(() => settled == i + 1));
		}

		comeBack(victimWorld);
		Assert.True(victimWorld.RunUntil(() => Session.sharedSession.unreadDefenseLogCount == 51));
		HudLevelEditor2 hud = openBase(victimWorld);
		Assert.Equal("51", GameWorld.Field<Text>(hud, "m_defenseLogNotificationLabel").text);
		GameWorld.Field<Button>(hud, "m_defenseLogButton").onClick.Invoke();
		PopupDefenseLog2 popup = PopupDefenseLog2.sharedPopup;
		List<MultiplayerGameLogMeta> logs = GameWorld.Field<List<MultiplayerGameLogMeta>>(popup, "m_logsList");
		Func<int> pageRequests = () => GameWorld.Server.Calls.Count(c => c == "actions/users/defense_log");
		Func<int> read = () => GameWorld.Server.DefenseLogs.Count(l => l.VictimId == victimId && l.Read);
		int requests = pageRequests();

		// The first page: 50, newest first.
		Assert.True(victimWorld.RunUntil(() => logs.Count == 50));
		Assert.Equal(requests + 1, pageRequests());
		Assert.Equal(50, read());
		Assert.Equal(logs.Select(l => l.id).OrderByDescending(id => id), logs.Select(l => l.id));
		UITableViewNative table = GameWorld.Field<UITableViewNative>(popup, "m_tableView");

		// A drag down the list past row 25: no page while the finger moves, the next one when it lets go.
		RectTransform content = GameWorld.Field<RectTransform>(table, "m_contentRectTransform");
		table.OnBeginDrag(null);
		for (int i = 0; i < 30; i++)
		{
			content.anchoredPosition += new Vector2(0f, 100f);
			victimWorld.RunFrames(1);
		}
		DefenseLogCell2[] rows = table.visibleCells.Cast<DefenseLogCell2>().ToArray();
		Assert.Contains(rows, c => logs.IndexOf(c.logMeta) > 25);
		// A won raid is a revenge row, a defended one a win row.
		Assert.All(rows, c => Assert.Equal(c.logMeta.win ? "revenge_cell" : "win_cell", c.reuseIdentifier));
		Assert.Equal(2, rows.Select(c => c.reuseIdentifier).Distinct().Count());
		Assert.False(victimWorld.RunUntil(() => pageRequests() > requests + 1, 30));
		table.OnEndDrag(null);
		Assert.True(victimWorld.RunUntil(() => logs.Count == 51));
		Assert.Equal(51, read());

		// Past the end the page is empty; a later scroll asks again (a raid may have come in since).
		table.OnBeginDrag(null);
		table.OnEndDrag(null);
		Assert.True(victimWorld.RunUntil(() => pageRequests() == requests + 3));
		victimWorld.RunUntil(() => !GameWorld.Field<bool>(popup, "m_isLoadingMoreLogs"));
		table.OnBeginDrag(null);
		table.OnEndDrag(null);
		Assert.True(victimWorld.RunUntil(() => pageRequests() == requests + 4));
		Assert.Equal(51, logs.Count);

		// With the server down the page fails as it is (no token refresh) and ends its loading; back up, a scroll
		// asks again.
		victimWorld.RunUntil(() => !GameWorld.Field<bool>(popup, "m_isLoadingMoreLogs"));
		GameWorld.Server.Stop();
		try
		{
			table.OnBeginDrag(null);
			table.OnEndDrag(null);
			Assert.True(victimWorld.RunUntil(() => !GameWorld.Field<bool>(popup, "m_mustLoadMoreLogs")
				&& !GameWorld.Field<bool>(popup, "m_isLoadingMoreLogs")));
		}
		finally
		{
			GameWorld.RestartServer();
		}
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<UIAlertView>());
		table.OnBeginDrag(null);
		table.OnEndDrag(null);
		Assert.True(victimWorld.RunUntil(() => pageRequests() == 1));
	}
}
