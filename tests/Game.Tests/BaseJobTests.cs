using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The base jobs (J9 to J12): the editor entered from the map, bricks built, moved, upgraded, finished and sold,
/// and the upgrades screen, through the game's own classes against the server stand-in.
public class BaseJobTests
{
	// ---- the jobs ----

	[Fact]
	public void BuildABrickWithSilverThenWithGold()
	{
		var world = OpenMap();
		Grant(world, 15, 5);
		var editor = EnterBase(world);
		var hud = HudLevelEditor2.sharedHudLevelEditor;
		Assert.Equal(("1", "15", "5"), (hud.baseLevelText, GameWorld.Field<Text>(hud, "m_silverCountLabel").text, GameWorld.Field<Text>(hud, "m_goldCountLabel").text));

		// Build mode lists the regular brick; picking it spends its level-0 silver (10) and drops it into the
		// first empty cell, top left.
		PickBrickInBuildMode(world);
		Assert.Equal(1, editor.bricks[0, 0].brickMeta.id);
		Assert.True(world.RunUntil(() => null != ServerBase().editableLevelMeta.bricksMapping[0, 0] && GameWorld.Me.Status.Silver == 5));
		Assert.False(PopupLevelEditorBuildMode2.sharedPopup);

		// 5 silver left: the shortfall of 5 is paid with roundUp(5 / 10) = 1 gold, the silver goes to 0.
		PickBrickInBuildMode(world);
		var popup = PopupNotEnoughSilverToUpgrade2.sharedPopup;
		Assert.True(popup);
		Assert.Equal("x 1", GameWorld.Field<Text>(popup, "m_goldValue").text);
		Press(GameWorld.Field<UIButtonNative>(popup, "m_buyButton"));
		Assert.Equal(1, editor.bricks[0, 1].brickMeta.id);
		Assert.True(world.RunUntil(() => null != ServerBase().editableLevelMeta.bricksMapping[0, 1] && GameWorld.Me.Status.Gold == 4 && GameWorld.Me.Status.Silver == 0));
		Assert.Contains("actions/user/update_level", GameWorld.Server.Calls);

		// Leaving the editor (as an attack does) takes an open build-mode popup with it.
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_buildModeButton"));
		world.RunFrames(1);
		LevelEditor.destroySharedLevelEditor();
		world.RunFrames(1);
		Assert.Empty(Object.FindObjectsOfType<SelectBrickCell2>());
		Assert.False(HudLevelEditor2.sharedHudLevelEditor);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void TheFirstVisitFromTheUnlockMyBaseHintRunsTheBaseTutorialsWhoseTapPlacesTheFirstBrick()
	{
		// A new player as after levels 1 to 3: their stars saved, the map's first hint done, 18 silver.
		var world = new GameWorld();
		world.Boot();
		var levels = Session.sharedSession.levelsMetaForChapter(Session.sharedSession.allChaptersMeta[0]);
		for (int i = 0; i < 3; i++) Session.sharedSession.saveGame.newLevelData(levels[i].id).stars = 3;
		TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.UnlockMap).state = Tutorial.State.Completed;
		Grant(world, 18, 0);
		world.RunFrames(1);

		// Play opens the map, whose UnlockMyBase hint leads into the base; there WelcomeToMyBase shows.
		Press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_playButton"));
		AssertTutorialTapped(world, Tutorial.Type.UnlockMyBase);
		AssertTutorialTapped(world, Tutorial.Type.WelcomeToMyBase);
		Assert.True(world.RunUntil(() => LevelEditor.sharedLevelEditor && PopupLevelEditorBuildMode2.sharedPopup));

		// Build mode with the EditBricks marker: its tap drops the brick into [2,3], and BrickControl follows.
		AssertTutorialTapped(world, Tutorial.Type.EditBricks);
		Assert.True(world.RunUntil(() => null != LevelEditor.sharedLevelEditor.bricks[2, 3]));
		AssertTutorialTapped(world, Tutorial.Type.BrickControl);
		Assert.True(TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.EditBricks));
		Assert.True(TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WelcomeToMyBase));

		// A later pick places a brick and takes its 10 silver; Back saves both bricks.
		PickBrickInBuildMode(world);
		Assert.Equal(1, LevelEditor.sharedLevelEditor.bricks[0, 0].brickMeta.id);
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_backButton"));
		Assert.True(world.RunUntil(() => !LevelEditor.sharedLevelEditor && GameWorld.Me.Status.Silver == 8
			&& null != ServerBase().editableLevelMeta.bricksMapping[2, 3] && null != ServerBase().editableLevelMeta.bricksMapping[0, 0]));
		Assert.False(TutorialManager.sharedManager.isHavingRunningTutorialExt);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void MoveABrickByTouchThenBackSavesAndReturnsToTheMap()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(), (0, 0, 1, 0, 0));
		var editor = EnterBase(world);
		Brick brick = editor.bricks[0, 0];
		// The core's grid height opens 4 lines of the grid; the rest are locked.
		Assert.False(editor.grid[3, 0].isLocked);
		Assert.True(editor.grid[4, 0].isLocked);

		Drag(world, brick, editor.grid[2, 5]);
		Assert.True(brick.moveArrows.activeSelf);
		Assert.Same(brick, editor.bricks[2, 5]);
		Assert.Null(editor.bricks[0, 0]);
		Assert.Equal(editor.grid[2, 5].transform.position.x, brick.transform.position.x, 3);

		// A drag is kept by the Save event of Back, which leaves for the map.
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_backButton"));
		Assert.True(world.RunUntil(() => !LevelEditor.sharedLevelEditor && Map.sharedMap && Map.sharedMap.gameObject.activeSelf));
		Assert.True(world.RunUntil(() => null != ServerBase().editableLevelMeta.bricksMapping[2, 5]));
		Assert.Null(ServerBase().editableLevelMeta.bricksMapping[0, 0]);
		Assert.False(HudLevelEditor2.sharedHudLevelEditor);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void UpgradeABrickWithSilver()
	{
		var world = OpenMap();
		Grant(world, 50, 0);
		ArrangeBase(world, Core(1), (0, 0, 1, 0, 0));
		var editor = EnterBase(world);
		Brick brick = editor.bricks[0, 0];

		Tap(world, brick);
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_upgradeBrickButton"));
		world.RunFrames(1);
		var confirm = PopupConfirmUpgrade2.sharedPopup;
		Assert.Equal("20", GameWorld.Field<Text>(confirm, "m_costText").text);
		Press(GameWorld.Field<UIButtonNative>(confirm, "m_confirmButton"));

		// Level 2 of the brick (index 1) costs 20 silver and builds for 10 seconds.
		Assert.Equal(1, brick.brickUpgradeLevelMeta.index);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 30 && 1 == ServerBase().editableLevelMeta.bricksMapping[0, 0].usedBrickUpgradeLevelIndex));
		Assert.Equal(10f, ServerBase().brickBuildTime[0, 0], 0);
		Assert.True(world.RunUntil(() => !PopupConfirmUpgrade2.sharedPopup));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void FinishABuildWithGold()
	{
		var world = OpenMap();
		Grant(world, 0, 25);
		ArrangeBase(world, Core(1), (0, 0, 1, 1, 10));
		var editor = EnterBase(world);
		Brick brick = editor.bricks[0, 0];
		var buildTime = brick.GetComponentInChildren<BrickBuildTime>();
		Assert.True(buildTime.isValid());

		Tap(world, brick);
		var hud = HudLevelEditor2.sharedHudLevelEditor;
		Assert.Equal("Finish", GameWorld.Field<Text>(hud, "m_upgradeBrickButtonTitleLabel").text);
		Press(GameWorld.Field<Button>(hud, "m_upgradeBrickButton"));
		world.RunFrames(1);
		var popup = PopupFinishBrickBuild2.sharedPopup;
		Assert.Equal("x 20", GameWorld.Field<Text>(popup, "m_goldValue").text);
		Assert.True(GameWorld.Field<GameObject>(popup, "m_infoHaveGoldNode").activeSelf);
		Press(GameWorld.Field<Button>(popup, "m_upgradeButton"));

		Assert.False(buildTime.isValid());
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 5 && 0f == ServerBase().brickBuildTime[0, 0]));
		Assert.Equal(1, ServerBase().editableLevelMeta.bricksMapping[0, 0].usedBrickUpgradeLevelIndex);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void SellABrickForItsPrice()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(1), (0, 0, 1, 1, 0));
		var editor = EnterBase(world);
		Brick brick = editor.bricks[0, 0];

		Tap(world, brick);
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_sellBrickButton"));
		world.RunFrames(1);
		var popup = PopupSellBrick2.sharedPopup;
		Assert.Equal("8", GameWorld.Field<Text>(popup, "costLabel").text);
		Press(GameWorld.Field<Button>(popup, "m_sellButton"));

		world.RunFrames(1);
		Assert.False(brick);
		Assert.Null(editor.bricks[0, 0]);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 8 && null == ServerBase().editableLevelMeta.bricksMapping[0, 0]));
		Assert.NotNull(ServerBase().editableLevelMeta.bricksMapping[1, 3]);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void UpgradeThePaddleFromTheUpgradesScreen()
	{
		var world = OpenMap();
		Grant(world, 40, 0);

		Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_upgradesButton"));
		Assert.True(world.RunUntil(() => PopupUpgrades2.sharedPopup && Cells<UpgradeCell2>().Length > 0));
		world.RunFrames(1);
		// The base is still locked: paddle, balls and skills, no core.
		Assert.Empty(Cells<UpgradeCoreBrickCell2>());
		var paddleCell = Cells<UpgradeCell2>().Single(c => c.upgradable is PaddleUpgradable);
		Assert.Equal("30", GameWorld.Field<Text>(paddleCell, "m_costLabel").text);

		Press(GameWorld.Field<UIButtonNative>(paddleCell, "m_upgradeButton"));
		world.RunFrames(1);
		Press(GameWorld.Field<UIButtonNative>(PopupConfirmUpgrade2.sharedPopup, "m_confirmButton"));

		Assert.Equal(1, Session.sharedSession.saveGame.paddleData(1).upgradeLevelIndex);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 10 && null != GameWorld.Me.SaveData && 1 == ServerSaveGame().paddleData(1).upgradeLevelIndex));
		Assert.Contains("actions/user/update_data", GameWorld.Server.Calls);
		// The cell now shows the paddle at its top level.
		Assert.True(world.RunUntil(() => GameWorld.Field<Text>(paddleCell, "m_maxUpgradedLabel").gameObject.activeSelf));
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void AChangeTheServerCannotTakeIsSentAtTheNextStart()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(1), (0, 0, 1, 0, 0));
		var editor = EnterBase(world);
		SellOffline(world, editor.bricks[0, 0]);
		Assert.NotNull(ServerBase().editableLevelMeta.bricksMapping[0, 0]);

		// At the next start the server fails the first upload: the save game's download is asked again, with it.
		GameWorld.Server.FailNext("actions/user/update_level");
		world.Restart();
		Assert.True(world.RunUntil(() => world.MapAndMenuShown));
		Assert.True(world.RunUntil(() => null == ServerBase().editableLevelMeta.bricksMapping[0, 0]));
		Assert.NotNull(ServerBase().editableLevelMeta.bricksMapping[1, 3]);
		Assert.False(Session.sharedSession.myBaseMetaLocal.needsCommitFromLocal);
	}

	[Fact]
	public void AnUnsentChangeStaysWithItsPlayerWhenFacebookSwitchesTheDeviceToAnotherAccount()
	{
		try
		{
			// Another player, linked to a Facebook account (FB_USER_ID stays on it) from its profile.
			var other = new GameWorld();
			other.Boot();
			int otherId = Session.sharedSession.user.id;
			FriendsJobTests.connectFacebook(other, GameWorld.Field<UIButtonNative>(Driver.OpenProfile(other), "m_connectButton"));
			string otherBase = GameWorld.Me.Base?.ToJsonString();

			// This player sells a brick while the server is down, then connects the same account from the base's
			// request popup: the device switches to the other player, whose base gets nothing of the change.
			var world = OpenMap();
			ArrangeBase(world, Core(1), (0, 0, 1, 0, 0));
			var editor = EnterBase(world);
			SellOffline(world, editor.bricks[0, 0]);
			Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_requestResourcesButton"));
			world.RunFrames(1);
			Press(GameWorld.Field<UIButtonNative>(PopupRequestResources2.sharedPopup, "m_connectButton"));
			world.RunFrames(2);
			int calls = GameWorld.Server.Calls.Count;
			Press(GameWorld.Field<UIButtonNative>(LoginFbPopup2.sharedPopup, "m_connectButton"));
			Assert.True(world.RunUntil(() => Session.sharedSession.user.id == otherId
				&& GameWorld.Server.Calls.Skip(calls).Contains("actions/user/get_level")));
			world.RunFrames(30);
			Assert.Equal(otherBase, GameWorld.ServerUser(otherId).Base?.ToJsonString());
		}
		finally
		{
			System.Environment.SetEnvironmentVariable("FB_USER_ID", null);
		}
	}

	// ---- the rules ----

	[Fact]
	public void TheFourUpgradablesCostsLevelsAndGates()
	{
		var world = OpenMap();
		Session session = Session.sharedSession;
		BrickMeta brick = session.brickMetaWithBrickId(1), core = session.coreBrickMeta;

		// level = the next index, -1 at the top; cost rounded up, float.MaxValue at the top; the gate is the next
		// level's core_level_needed, int.MaxValue at the top.
		var brick0 = new BrickUpgradable(brick, 0);
		Assert.Equal((1, 20f, 2, "2X"), (brick0.level, brick0.cost, brick0.coreLevelNeeded, brick0.prompt));
		var brickTop = new BrickUpgradable(brick, 1);
		Assert.Equal((-1, float.MaxValue, int.MaxValue, (string)null), (brickTop.level, brickTop.cost, brickTop.coreLevelNeeded, brickTop.prompt));
		Assert.Equal((1, 100f), (new BrickUpgradable(core, 0).level, new BrickUpgradable(core, 0).cost));
		var ball = new BallUpgradable(session.ballMetaWithBallId(4));
		Assert.Equal((1, 50f, 2), (ball.level, ball.cost, ball.coreLevelNeeded));
		var skill = new SkillUpgradable(session.allSkilsMeta[0]);
		Assert.Equal((-1, float.MaxValue), (skill.level, skill.cost));
		var paddle = new PaddleUpgradable(session.allPaddlesMeta[0]);
		Assert.Equal((1, 30f, 0, "+2"), (paddle.level, paddle.cost, paddle.coreLevelNeeded, paddle.prompt));
		// Levels numbered from 0 (f_levels) load each of their entries, balls and bricks alike.
		const string kFrom0 = "{\"id\":9,\"f_levels\":0,\"l_levels\":2,\"upgrade_levels\":{\"0\":{\"damage\":1,\"health\":1},\"1\":{\"damage\":2,\"health\":2},\"2\":{\"damage\":3,\"health\":3}}}";
		var ballFrom0 = new BallMeta();
		ballFrom0.deserialize((Dictionary<string, object>)MiniJSON.Json.Deserialize(kFrom0));
		Assert.Equal(new[] { 1f, 2f, 3f }, ballFrom0.upgradeLevels.Select(l => l.damage));
		var brickFrom0 = new BrickMeta();
		brickFrom0.deserialize((Dictionary<string, object>)MiniJSON.Json.Deserialize(kFrom0));
		Assert.Equal(new[] { 1f, 2f, 3f }, brickFrom0.upgradeLevels.Select(l => l.health));

		// Silver short by 5 at 10 silver a gold: 1 gold; the upgrade advances the save game's record.
		Grant(world, 25, 0);
		Assert.False(UpgradableHelper.hasEnoughSilver(paddle));
		Assert.Equal(1f, UpgradableHelper.goldDifference(paddle));
		Grant(world, 30, 0);
		Assert.True(UpgradableHelper.hasEnoughSilver(paddle));
		Assert.Equal(0f, UpgradableHelper.goldDifference(paddle));
		UpgradableHelper.upgrade(paddle, 0);
		Assert.Equal((-1, 1), (paddle.level, session.saveGame.paddleData(1).upgradeLevelIndex));
		Assert.True(session.saveGame.isDirty);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 0));
	}

	[Fact]
	public void TheGatesOpenTheirPopups()
	{
		var world = OpenMap();
		Grant(world, 0, 100);

		// The upgrades screen: the ball's next level needs base level 2, so its locked button explains that.
		Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_upgradesButton"));
		Assert.True(world.RunUntil(() => PopupUpgrades2.sharedPopup && Cells<UpgradeCell2>().Length > 0));
		world.RunFrames(1);
		var ballCell = Cells<UpgradeCell2>().Single(c => c.upgradable is BallUpgradable);
		Assert.False(GameWorld.Field<UIButtonNative>(ballCell, "m_upgradeButton").gameObject.activeSelf);
		Press(GameWorld.Field<UIButtonNative>(ballCell, "m_upgradeLockedButton"));
		AssertCannotManipulate(world, PopupCannotManipulateBrick2.Mode.UpgradeGeneric);

		// Too little silver for the paddle (30): the shortfall popup asks for 3 gold and pays with it.
		var paddleCell = Cells<UpgradeCell2>().Single(c => c.upgradable is PaddleUpgradable);
		Press(GameWorld.Field<UIButtonNative>(paddleCell, "m_upgradeButton"));
		world.RunFrames(1);
		Press(GameWorld.Field<UIButtonNative>(PopupConfirmUpgrade2.sharedPopup, "m_confirmButton"));
		world.RunFrames(1);
		Assert.Equal("x 3", GameWorld.Field<Text>(PopupNotEnoughSilverToUpgrade2.sharedPopup, "m_goldValue").text);
		// Its free gems button plays the rewarded video (aob_rewardGems): one gem, sent to the server.
		Press(GameWorld.Field<UIButtonNative>(PopupNotEnoughSilverToUpgrade2.sharedPopup, "m_freeGemsButton"));
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 101));
		Press(GameWorld.Field<UIButtonNative>(PopupNotEnoughSilverToUpgrade2.sharedPopup, "m_buyButton"));
		Assert.Equal(1, Session.sharedSession.saveGame.paddleData(1).upgradeLevelIndex);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Gold == 98));
		Press(GameWorld.Field<UIButtonNative>(PopupUpgrades2.sharedPopup, "m_backButton"));
		Assert.True(world.RunUntil(() => !PopupUpgrades2.sharedPopup));

		// The editor: the core's next level needs 3 stars (won 0); the brick's next level needs base level 2.
		ArrangeBase(world, Core(), (0, 0, 1, 0, 0));
		var editor = EnterBase(world);
		foreach (var (brick, mode) in new[] { (editor.bricks[1, 3], PopupCannotManipulateBrick2.Mode.UpgradeCore),
			(editor.bricks[0, 0], PopupCannotManipulateBrick2.Mode.UpgradeBrick) })
		{
			Tap(world, brick);
			Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_upgradeBrickButton"));
			Assert.False(PopupConfirmUpgrade2.sharedPopup);
			AssertCannotManipulate(world, mode);
		}

		// With 3 stars won the core's upgrade is offered: 100 silver, 60 seconds of building, base level 2 after.
		var levels = Session.sharedSession.levelsMetaForChapter(Session.sharedSession.allChaptersMeta[0]);
		Session.sharedSession.saveGame.newLevelData(levels[0].id).stars = 3;
		Grant(world, 100, 97);
		Tap(world, editor.bricks[1, 3]);
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_upgradeBrickButton"));
		world.RunFrames(1);
		Press(GameWorld.Field<UIButtonNative>(PopupConfirmUpgrade2.sharedPopup, "m_confirmButton"));
		Assert.Equal(1, editor.bricks[1, 3].brickUpgradeLevelMeta.index);
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == 0 && 60f == ServerBase().brickBuildTime[1, 3]));
		Assert.Equal(1, Session.sharedSession.myBaseUpgradeLevel);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void TheBuildTimeCountsDownBySecondsAndTheCoreFinishesItsUpgrade()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(1, 3), (0, 0, 1, 1, 2));
		Session session = Session.sharedSession;
		DownloadBase(world);
		Assert.Equal(1, session.myBaseUpgradeLevel); // one level less while the core builds

		// In the editor each label counts whole seconds of game time and hides at 0.
		var editor = EnterBase(world);
		var brickTime = editor.bricks[0, 0].GetComponentInChildren<BrickBuildTime>();
		PlayerLoopHost.RunFrame(0.6f);
		Assert.Equal(2f, brickTime.buildTime);
		PlayerLoopHost.RunFrame(0.6f);
		Assert.Equal(1f, brickTime.buildTime);
		PlayerLoopHost.RunFrame(1f);
		Assert.False(brickTime.isValid());
		Assert.False(brickTime.gameObject.activeSelf);
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_backButton"));
		Assert.True(world.RunUntil(() => !LevelEditor.sharedLevelEditor));
		Assert.True(world.RunUntil(() => 0f == ServerBase().brickBuildTime[0, 0]));

		// The upgrades screen, once level 3 is won (the base unlocked): the core's cell counts down and, at 0,
		// saves the base with the build finished.
		ArrangeBase(world, Core(1, 3), (0, 0, 1, 1, 0));
		DownloadBase(world);
		Assert.Equal(1, session.myBaseUpgradeLevel);
		var levels = session.levelsMetaForChapter(session.allChaptersMeta[0]);
		session.saveGame.newLevelData(levels[2].id).stars = 1;
		Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_upgradesButton"));
		Assert.True(world.RunUntil(() => PopupUpgrades2.sharedPopup && Cells<UpgradeCoreBrickCell2>().Length == 1));
		world.RunFrames(1);
		var coreCell = Cells<UpgradeCoreBrickCell2>()[0];
		Assert.Equal("Finish Build", GameWorld.Field<Text>(coreCell, "m_upgradeLabel").text);
		for (int i = 0; i < 3; i++) PlayerLoopHost.RunFrame(1f);
		Assert.True(GameWorld.Field<Text>(coreCell, "m_maxUpgradedLabel").gameObject.activeSelf);
		Assert.True(world.RunUntil(() => 0f == ServerBase().brickBuildTime[1, 3]));
		Assert.Equal(2, session.myBaseUpgradeLevel);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void DropsLandOnTheNearestCellAndSwapButNeverWithTheCore()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(), (0, 0, 1, 0, 0), (0, 1, 1, 0, 0));
		var editor = EnterBase(world);
		Brick a = editor.bricks[0, 0], b = editor.bricks[0, 1], core = editor.bricks[1, 3];

		// Onto another brick: the two swap.
		Drag(world, a, editor.grid[0, 1]);
		Assert.Same(a, editor.bricks[0, 1]);
		Assert.Same(b, editor.bricks[0, 0]);
		Assert.False(a.GetComponent<HybridInput>().isFocused);

		// Near a cell, not on its centre: the nearest cell takes it.
		Drag(world, b, editor.grid[2, 0].transform.position + new Vector3(0.3f, -0.2f, 0));
		Assert.Same(b, editor.bricks[2, 0]);

		// Onto the core, onto a locked line (below the core's grid height of 4) or far off the grid: back home.
		foreach (Vector3 target in new[] { core.transform.position, editor.grid[5, 0].transform.position, new Vector3(-9, 0, 0) })
		{
			Drag(world, b, target);
			Assert.Same(b, editor.bricks[2, 0]);
			Assert.Same(core, editor.bricks[1, 3]);
			Assert.Equal(editor.grid[2, 0].transform.position.x, b.transform.position.x, 3);
		}

		// A tap moves nothing and puts the brick in focus for the HUD.
		Tap(world, a);
		Assert.Same(a, editor.bricks[0, 1]);
		Assert.Same(a, HudLevelEditor2.sharedHudLevelEditor.focusedBrick);
		Assert.True(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_sellBrickButton").interactable);
		Tap(world, core);
		Assert.False(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_sellBrickButton").interactable);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void TheSellPriceIsAQuarterOfEveryLevelPaid()
	{
		var world = OpenMap();
		ArrangeBase(world, Core(1), (0, 0, 1, 0, 0), (0, 1, 1, 1, 0));
		var editor = EnterBase(world);

		// 25 % of 10 rounded up = 3 for the first level; 3 + 25 % of 20 = 8 with the second.
		foreach (var (brick, price) in new[] { (editor.bricks[0, 0], "3"), (editor.bricks[0, 1], "8") })
		{
			var popup = PopupSellBrick2.openSharedPopup(brick, null);
			Assert.Equal(price, GameWorld.Field<Text>(popup, "costLabel").text);
			world.RunFrames(1);
			popup.onBack();
			Assert.True(world.RunUntil(() => !PopupSellBrick2.sharedPopup));
		}
	}

	// ---- helpers ----

	/// The base as the server stand-in keeps it, read by the game's own MyBaseMeta (the default before any save).
	static MyBaseMeta ServerBase()
	{
		var saved = GameWorld.Me.Base;
		var json = null == saved ? null : (Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"data\":" + saved.ToJsonString() + "}");
		var meta = new MyBaseMeta();
		meta.deserialize(json, Session.sharedSession.defaultBaseMeta);
		return meta;
	}

	static SaveGame ServerSaveGame()
	{
		var saveGame = new SaveGame();
		saveGame.deserialize((Dictionary<string, object>)MiniJSON.Json.Deserialize(GameWorld.Me.SaveData.ToJsonString()));
		return saveGame;
	}

	/// A signed-up player who has done the tutorials, on the map with its HUD (Play pressed).
	static GameWorld OpenMap()
	{
		var world = new GameWorld();
		world.Boot();
		TutorialManager.sharedManager.endAllTutorials();
		world.RunFrames(1);
		Press(GameWorld.Field<UIButtonNative>(MainMenu2.sharedMenu, "m_playButton"));
		Assert.True(world.RunUntil(() => HudMap2.sharedHudMap && HudMap2.sharedHudMap.gameObject.activeInHierarchy
			&& !FadeTransition.sharedTransition.isRunning));
		world.RunFrames(1);
		return world;
	}

	/// Silver and gold as a reward gives them (a status delta), until the server has the totals.
	static void Grant(GameWorld world, float silver, float gold)
	{
		var status = Session.sharedSession.userStatus;
		Session.sharedSession.commitUserStatusMeta(new UserStatusMeta { silver = silver - status.silver, gold = gold - status.gold });
		Assert.True(world.RunUntil(() => GameWorld.Me.Status.Silver == silver && GameWorld.Me.Status.Gold == gold
			&& Session.sharedSession.userStatus.silver == silver && Session.sharedSession.userStatus.gold == gold));
	}

	static (int, int, int, int, float) Core(int index = 0, float buildTime = 0) { return (1, 3, 2, index, buildTime); }

	/// The player's base on the server: (line, row, brick id, upgrade index, build time) per brick.
	static void ArrangeBase(GameWorld world, params (int line, int row, int id, int index, float buildTime)[] bricks)
	{
		var mapping = new LevelMeta.BrickMappingNode[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		var buildTimes = new float[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		foreach (var b in bricks)
		{
			mapping[b.line, b.row] = new LevelMeta.BrickMappingNode(b.id, b.index);
			buildTimes[b.line, b.row] = b.buildTime;
		}
		Session.sharedSession.myBaseMeta.applyEdit(mapping, buildTimes);
		bool saved = false;
		Session.sharedSession.saveMyBaseMetaData((session, error) => saved = null == error);
		Assert.True(world.RunUntil(() => saved));
	}

	static void DownloadBase(GameWorld world)
	{
		bool loaded = false;
		Session.sharedSession.requestMyBaseMetaData((session, error) => loaded = true);
		Assert.True(world.RunUntil(() => loaded));
	}

	/// HudMap2's my-base button: the base downloaded, the editor built behind the fade, its HUD started.
	static LevelEditor EnterBase(GameWorld world)
	{
		Press(GameWorld.Field<Button>(HudMap2.sharedHudMap, "m_myBaseButton"));
		Assert.True(world.RunUntil(() => LevelEditor.sharedLevelEditor && HudLevelEditor2.sharedHudLevelEditor
			&& !FadeTransition.sharedTransition.isRunning));
		world.RunFrames(1);
		Assert.False(HudMap2.sharedHudMap.gameObject.activeSelf);
		return LevelEditor.sharedLevelEditor;
	}

	static void PickBrickInBuildMode(GameWorld world)
	{
		Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_buildModeButton"));
		world.RunFrames(1);
		var cell = GameWorld.Field<SelectBrickCell2[]>(PopupLevelEditorBuildMode2.sharedPopup, "m_brickCells")[0];
		Assert.Equal("brick", cell.brickMeta.name);
		Press(GameWorld.Field<Button>(cell, "m_selectButton"));
		world.RunFrames(1);
	}

	/// The hint of that type shows and the player taps it.
	static void AssertTutorialTapped(GameWorld world, Tutorial.Type type)
	{
		Assert.True(world.RunUntil(() => Tutorial.State.Running == TutorialManager.sharedManager.findTutorialWithType(type).state), type + " never showed");
		world.RunFrames(60);
		Driver.Tap(world);
	}

	static T[] Cells<T>() where T : UITableViewCellNative
	{
		return PopupUpgrades2.sharedPopup.GetComponentsInChildren<T>();
	}

	static void AssertCannotManipulate(GameWorld world, PopupCannotManipulateBrick2.Mode mode)
	{
		var popup = PopupCannotManipulateBrick2.sharedPopup;
		Assert.True(popup);
		Assert.Equal(mode, GameWorld.Field<PopupCannotManipulateBrick2.Mode>(popup, "m_mode"));
		world.RunFrames(1);
		popup.onBack();
		Assert.True(world.RunUntil(() => !PopupCannotManipulateBrick2.sharedPopup));
	}

	/// A tap on the button: only an interactable one takes it.
	static void Press(Button button)
	{
		Assert.True(button.interactable, button.name + " is not interactable");
		button.onClick.Invoke();
	}

	static void Press(UIButtonNative button) { Press(button.button); }

	/// The brick sold while the server is down: the change waits on the device, then the server is up again.
	static void SellOffline(GameWorld world, Brick brick)
	{
		GameWorld.Server.Stop();
		try
		{
			Tap(world, brick);
			Press(GameWorld.Field<Button>(HudLevelEditor2.sharedHudLevelEditor, "m_sellBrickButton"));
			world.RunFrames(1);
			Press(GameWorld.Field<Button>(PopupSellBrick2.sharedPopup, "m_sellButton"));
			Assert.True(world.RunUntil(() => Session.sharedSession.myBaseMeta.needsCommitFromLocal));
		}
		finally
		{
			GameWorld.RestartServer();
		}
	}

	static void Touch(GameWorld world, params Vector3[] path)
	{
		foreach (var point in path)
		{
			PlayerLoopHost.SetPointer(true, GameWorld.ToScreen(point));
			world.RunFrames(1);
		}
		PlayerLoopHost.SetPointer(false, GameWorld.ToScreen(path[path.Length - 1]));
		world.RunFrames(2);
	}

	static void Tap(GameWorld world, Brick brick) { Touch(world, brick.transform.position); }

	/// A finger drag from the brick: the brick is drawn one unit above the finger, so the finger ends one unit
	/// below the target.
	static void Drag(GameWorld world, Brick brick, Vector3 target)
	{
		Vector3 from = brick.transform.position, to = target - new Vector3(0, 1, 0);
		Touch(world, from, Vector3.Lerp(from, to, 0.5f), to);
	}

	static void Drag(GameWorld world, Brick brick, GridChunk cell) { Drag(world, brick, cell.transform.position); }
}
