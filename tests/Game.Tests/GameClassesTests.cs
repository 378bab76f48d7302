using System;
using System.Collections.Generic;
using System.Reflection;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// The game's own classes the jobs start in: touch delivery and focus (InputManager, HybridInput,
/// UIButton), the ball selector's choice, and the attack preview of a victim's base.
public class GameClassesTests
{
	public GameClassesTests()
	{
		PlayerLoopHost.Reset();
		PlayerLoopHost.PlayerPrefsPath = null;
	}

	class RecordingInput : HybridInput
	{
		public readonly List<string> log = new List<string>();

		public override void onTouchBegan(Vector2 pos) { log.Add("began"); }
		public override void onTouchStay(Vector2 pos) { log.Add("stay"); }
		public override void onTouchMoved(Vector2 pos) { log.Add("moved"); }
		public override void onTouchMovedNoFocus(Vector2 pos) { log.Add("movedNoFocus"); }
		public override void onTouchEnded(Vector2 pos) { log.Add(isFocused ? "ended over" : "ended outside"); }
		public override void onTouchCancelled() { log.Add("cancelled"); }
		public override void onGainFocus() { base.onGainFocus(); log.Add("focus"); }
		public override void onLooseFocus() { base.onLooseFocus(); log.Add("unfocus"); }

		public string[] take()
		{
			string[] result = log.ToArray();
			log.Clear();
			return result;
		}
	}

	static T makeInput<T>(Vector3 position) where T : HybridInput
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.position = position;
		go.AddComponent<BoxCollider2D>().size = new Vector2(2, 2);
		return go.AddComponent<T>();
	}

	// No camera: screen positions are world positions.
	static void pointer(bool pressed, float x, float y)
	{
		PlayerLoopHost.SetPointer(pressed, new Vector2(x, y));
		PlayerLoopHost.RunFrame(0.02f);
	}

	static void setField(object target, string name, object value)
	{
		for (Type type = target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (null != field)
			{
				field.SetValue(target, value);
				return;
			}
		}
		throw new MissingFieldException(target.GetType().Name, name);
	}

	[Fact]
	public void InputManagerDeliversTouchesFocusAndReleaseToTheInputHit()
	{
		InputManager manager = new GameObject("input").AddComponent<InputManager>();
		RecordingInput input = makeInput<RecordingInput>(Vector3.zero);
		RecordingInput behind = makeInput<RecordingInput>(new Vector3(10, 0, 0));
		RecordingInput front = makeInput<RecordingInput>(new Vector3(10, 0, -1));

		// A focusable input gets focus at touch-down, holds it while the pointer is over it and loses
		// it outside, where moves reach it only if it asks for them.
		input.isReceivingTouchMoveOnLosedFocus = false;
		pointer(true, 0, 0);
		Assert.Equal(new[] { "focus", "began" }, input.take());
		pointer(true, 0, 0);
		Assert.Equal(new[] { "stay" }, input.take());
		pointer(true, 0.5f, 0);
		Assert.Equal(new[] { "moved" }, input.take());
		pointer(true, 5, 5);
		Assert.Equal(new[] { "unfocus" }, input.take());
		pointer(true, 0.2f, 0);
		Assert.Equal(new[] { "focus", "moved" }, input.take());
		pointer(true, 5, 5);
		pointer(false, 5, 5);
		// The release still reaches the input that took the touch, unfocused.
		Assert.Equal(new[] { "unfocus", "ended outside" }, input.take());

		pointer(true, 0, 0);
		pointer(false, 0.5f, 0);
		Assert.Equal(new[] { "focus", "began", "ended over", "unfocus" }, input.take());
		Assert.False(input.isFocused);

		// A non-focusable input that follows moves outside it.
		input.isFocusable = false;
		input.isReceivingTouchMoveOnLosedFocus = true;
		pointer(true, 0, 0);
		pointer(true, 4, 0);
		pointer(false, 4, 0);
		Assert.Equal(new[] { "began", "movedNoFocus", "ended outside" }, input.take());

		// Overlapping inputs: the one nearest the camera takes the touch.
		pointer(true, 10, 0);
		pointer(false, 10, 0);
		Assert.Equal(new[] { "focus", "began", "ended over", "unfocus" }, front.take());
		Assert.Empty(behind.take());

		// Locking cancels the touch in progress and blocks new ones until unlocked.
		input.isFocusable = true;
		pointer(true, 0, 0);
		manager.lockInput(true);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.Equal(new[] { "focus", "began", "unfocus", "cancelled" }, input.take());
		pointer(false, 0, 0);
		pointer(true, 0, 0);
		pointer(false, 0, 0);
		Assert.Empty(input.take());
		manager.lockInput(false);
		pointer(true, 0, 0);
		Assert.Equal(new[] { "focus", "began" }, input.take());

		// cancelFocusForInput drops the focus and the touch of that input.
		manager.cancelFocusForInput(input);
		pointer(false, 0, 0);
		Assert.Equal(new[] { "unfocus", "cancelled" }, input.take());
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void UIButtonTriggersWhenReleasedOverItOrAnywhereWhenNotFocusable()
	{
		new GameObject("input").AddComponent<InputManager>();
		UIButton button = makeInput<UIButton>(Vector3.zero);
		int triggered = 0;
		button.trigger = delegate(UIButton sender) { triggered++; };

		pointer(true, 0, 0);
		Assert.True(button.isFocused);
		pointer(false, 0, 0);
		Assert.Equal(1, triggered);

		// Sliding off cancels the press.
		pointer(true, 0, 0);
		pointer(true, 5, 0);
		Assert.False(button.isFocused);
		pointer(false, 5, 0);
		Assert.Equal(1, triggered);

		// Sliding back on restores it.
		pointer(true, 0, 0);
		pointer(true, 5, 0);
		pointer(true, 0.5f, 0);
		pointer(false, 0.5f, 0);
		Assert.Equal(2, triggered);

		// A disabled button takes no touches.
		button.isEnabled = false;
		pointer(true, 0, 0);
		pointer(false, 0, 0);
		Assert.Equal(2, triggered);
		button.isEnabled = true;

		// Not focusable: touch-down shows the hover look and any release triggers.
		button.isFocusable = false;
		pointer(true, 0, 0);
		Assert.True(button.isFocused);
		pointer(true, 5, 0);
		pointer(false, 5, 0);
		Assert.Equal(3, triggered);
		Assert.False(button.isFocused);
		Assert.Empty(PlayerLoopHost.Exceptions);
	}

	[Fact]
	public void BallSelectorHandsTheChosenBallToTheLevelAndClosesWhenOneIsPlaced()
	{
		GameObject selectorGo = new GameObject("ball_selector");
		HudBallSelector2 selector = selectorGo.AddComponent<HudBallSelector2>();
		GameObject cellGo = new GameObject("cell");
		cellGo.transform.SetParent(selectorGo.transform, false);
		cellGo.AddComponent<Image>();
		Button prototype = cellGo.AddComponent<Button>();
		GameObject labelGo = new GameObject("count");
		labelGo.transform.SetParent(cellGo.transform, false);
		labelGo.AddComponent<Text>();
		cellGo.SetActive(false);
		setField(selector, "m_cellPrototype", prototype);

		BallMeta standard = new BallMeta();
		standard.deserialize(json("{'id':4}"));
		BallMeta bomb = new BallMeta();
		bomb.deserialize(json("{'id':6}"));
		List<Level.BallSetNode> set = new List<Level.BallSetNode>();
		Level.BallSetNode.addBallToSet(new PrefabManager.BallResource(), standard, null, 2, set);
		Level.BallSetNode.addBallToSet(new PrefabManager.BallResource(), bomb, null, 0, set);

		List<BallMeta> selected = new List<BallMeta>();
		int closed = 0;
		selector.selectBalls(set.ToArray(), delegate(BallMeta meta) { selected.Add(meta); }, delegate() { closed++; });

		Button[] cells = selectorGo.GetComponentsInChildren<Button>();
		Assert.Equal(2, cells.Length);
		Assert.Equal("2", cells[0].GetComponentInChildren<Text>().text);
		Assert.Equal("0", cells[1].GetComponentInChildren<Text>().text);

		// A type with none left goes to the level (which offers a video) and the choice stays open.
		cells[1].onClick.Invoke();
		Assert.Equal(new[] { bomb }, selected);
		Assert.Equal(0, closed);

		// The reward merges into the level's node; the selector shows it and the type can be placed.
		Level.BallSetNode.addBallToSet(new PrefabManager.BallResource(), bomb, null, 3, set);
		selector.ballAddedViaReward(bomb, 3);
		Assert.Equal("3", cells[1].GetComponentInChildren<Text>().text);
		cells[1].onClick.Invoke();
		Assert.Equal(new[] { bomb, bomb }, selected);
		Assert.Equal(1, closed);
		PlayerLoopHost.RunFrame(0.02f);
		Assert.Empty(selectorGo.GetComponentsInChildren<Button>());

		// Tutorial mode: counts are not spent, so any choice places a ball and closes.
		selector.hasInfiniteBalls = true;
		selector.selectBalls(new[] { set[1] }, delegate(BallMeta meta) { selected.Add(meta); }, delegate() { closed++; });
		set[1].numberOfBalls = 0;
		selectorGo.GetComponentsInChildren<Button>()[0].onClick.Invoke();
		Assert.Equal(2, closed);
	}

	static Dictionary<string, object> json(string text)
	{
		return (Dictionary<string, object>)Json.Deserialize(text.Replace('\'', '"'));
	}

	[Fact]
	public void PreviewBuildsTheVictimsBricksOrTheDefaultBaseWithTheGridSize()
	{
		GameObject root = new GameObject("root");
		Session session = root.AddComponent<Session>();
		PrefabManager prefabManager = root.AddComponent<PrefabManager>();
		LevelBuilder builder = root.AddComponent<LevelBuilder>();

		BrickMeta brickMeta = new BrickMeta();
		brickMeta.deserialize(json("{'id':5,'name':'wood','f_levels':1,'l_levels':2,"
			+ "'upgrade_levels':{'1':{'health':10},'2':{'health':20}}}"));
		setField(session, "m_bricksMeta", new[] { brickMeta });
		GlobalSettingsMeta globalSettings = new GlobalSettingsMeta();
		globalSettings.deserialize(json("{'general':{}}"));
		setField(session, "m_globalSettingsMeta", globalSettings);
		LevelMeta defaultBase = new LevelMeta();
		defaultBase.deserialize(json("{'pos':{'1':{'1':'5_1'}}}"));
		setField(session, "m_defaultBaseMeta", defaultBase);

		GameObject brickPrefab = new GameObject("brick");
		brickPrefab.AddComponent<Brick>();
		PrefabManager.BrickResource brickResource = new PrefabManager.BrickResource();
		brickResource.brickMetaId = 5;
		brickResource.brickPrefab = brickPrefab;
		setField(prefabManager, "m_brickResources", new[] { brickResource });

		UserMeta victim = new UserMeta();
		victim.deserialize(json("{'id':9,'level':{'pos':{'2':{'3':'5_2','4':'7_1'},'4':{'1':'5_1'}}}}"));

		List<Brick> flattened = new List<Brick>();
		Vector2 levelSize;
		GameObject preview = builder.buildPreviewLevelWithVictimUserMetaData(victim, delegate(Brick brick) { flattened.Add(brick); }, out levelSize);

		// Known bricks only (id 7 has no meta), in preview mode, under the returned container.
		Assert.Equal(2, flattened.Count);
		Assert.Equal(new[] { (1, 2, 1), (3, 0, 0) },
			flattened.ConvertAll(b => (b.y, b.x, b.brickUpgradeLevelMeta.index)).ToArray());
		Assert.All(flattened, b => Assert.True(b.isInPreviewMode));
		Assert.All(flattened, b => Assert.Same(preview.transform, b.transform.parent));

		// The grid in world units: serialized pixel cells (109x88, spacing 10) scaled so kLinesNum
		// cells fill the width of 8.
		float factor = 8f / LevelMeta.kLinesNum * iPhoneXSupport.brickAdjustScaleFactor;
		Assert.Equal((LevelMeta.kRowsNum * 119 - 10) * factor / 100, levelSize.x, 3);
		Assert.Equal((LevelMeta.kLinesNum * 98 - 10) * factor / 100, levelSize.y, 3);
		Vector3 position = flattened[0].transform.localPosition;
		Assert.Equal((-415 + iPhoneXSupport.brickOriginOffsetX + 2 * 119 * factor) / 100, position.x, 3);
		Assert.Equal((700 - 98 * factor) / 100, position.y, 3);

		// A victim without a base is previewed with the default base.
		flattened.Clear();
		builder.buildPreviewLevelWithVictimUserMetaData(new UserMeta(), delegate(Brick brick) { flattened.Add(brick); }, out levelSize);
		Assert.Single(flattened);
		Assert.Equal((0, 0), (flattened[0].y, flattened[0].x));
	}
}
