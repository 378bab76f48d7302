/*
 * Runs the base-layout editor: bricks sit on a grid of chunks, and the player drags, swaps,
 * builds, upgrades, speeds up and sells them. Whoever creates the editor supplies the layout
 * arrays and four delegates, which give brick positions, build-time components, move arrows and
 * the core brick's 2x2 validation overlay. Each brick gets a BrickInput component that follows the
 * touch and then calls dropBrick or putBrickBack. lockGrid rebuilds the chunk attachments from
 * m_bricks, or with rearranging does the reverse, and moves every brick onto its chunk. HUD events
 * change bricks and then persist the layout through Session.applyEdit and saveMyBaseMetaData. The
 * brickBuildTimeForBrickDelegate must be set before the bricks property, because the bricks setter
 * calls it.
 */
using UnityEngine;

public class LevelEditor : MonoBehaviour
{
	//
	// Properties
	//
	public static LevelEditor sharedLevelEditor = null;
	/// <summary>
	/// Brick layout indexed [line, row], that is [y, x], with kLinesNum by kRowsNum cells; null
	/// cells are empty, and this array is what gets saved.
	/// </summary>
	protected Brick[,] m_bricks;
	/// <summary>
	/// Chunks with the same indexing as m_bricks; entries may be null, and their attachedBrick and
	/// isEmpty fields are rebuilt by lockGrid.
	/// </summary>
	protected GridChunk[,] m_grid;
	/// <summary>
	/// 2x2 overlay for the core brick, created once from m_coreBrickValidationGridDelegate; its
	/// cells turn green where the core may be placed and red where it may not.
	/// </summary>
	protected GridChunk[,] m_coreBrickValidationGrid;
	public delegate GridChunk[,] CORE_BRICK_VALIDATION_GRID_DELEGATE(Brick brick);
	public delegate Vector3 POSITION_FOR_BRICK_DELEGATE(Brick brick, int y, int x);
	/// <summary>
	/// Callers pass required=true where they use the result directly and false where they check it
	/// for null.
	/// </summary>
	public delegate BrickBuildTime BRICK_BUILD_TIME_FOR_BRICK_DELEGATE(Brick brick, bool required);
	public delegate GameObject BRICK_ARROWS_MOVE_DELEGATE(Brick brick);
	public delegate LevelEditor REOPEN_SHARED_LEVEL_EDITOR_FUNC();
	//
	LevelEditor.CORE_BRICK_VALIDATION_GRID_DELEGATE m_coreBrickValidationGridDelegate;
	LevelEditor.POSITION_FOR_BRICK_DELEGATE m_positionForBrickDelegate;
	LevelEditor.BRICK_BUILD_TIME_FOR_BRICK_DELEGATE m_brickBuildTimeForBrickDelegate;
	LevelEditor.BRICK_ARROWS_MOVE_DELEGATE m_brickArrowsMoveDelegate;
	/// <summary>
	/// Set by the HUD BuildModeOn/BuildModeOff events; dropSelectedBrickInBuildMode places a brick
	/// only while it is true.
	/// </summary>
	bool m_isInbuildMode = false;
	
	//
	// Static Methods
	//
	public static void destroySharedLevelEditor()
	{
		// Tears down the editor, its HUD and the build-mode popup together; does nothing when no
		// editor exists.
		if (null != sharedLevelEditor)
		{
			GameObject.Destroy(sharedLevelEditor.gameObject);
			HudLevelEditor2.destroySharedHudLevelEditor();
			PopupLevelEditorBuildMode2.destroySharedPopup();
			sharedLevelEditor = null;
		}
	}
	/// <summary>
	/// Keeps the HUD alive, unlike destroySharedLevelEditor. func is expected to create the new
	/// editor and runs only if an editor existed. Because the static is cleared first, the old
	/// instance's OnDestroy no longer matches sharedLevelEditor and leaves the HUD for the new one.
	/// </summary>
	public static void reopenSharedLevelEditor(REOPEN_SHARED_LEVEL_EDITOR_FUNC func)
	{
		if (null != sharedLevelEditor)
		{
			GameObject.Destroy(sharedLevelEditor.gameObject);
			PopupLevelEditorBuildMode2.destroySharedPopup();
			sharedLevelEditor = null;
			func();
			HudLevelEditor2.refreshSharedHudLevelEditorExt();
		}
	}
	/// <summary>
	/// Shows or hides the editor and its HUD together.
	/// </summary>
	public static void activateSharedLevelEditor(bool flag)
	{
		if (null != sharedLevelEditor)
		{
			sharedLevelEditor.gameObject.SetActive(flag);
			HudLevelEditor2.activateSharedHudLevelEditor(flag);
		}
	}
	
	//
	// Facilities
	//
	protected class BrickInput : HybridInput 
	{
		/// <summary>
		/// The touch must move more than 0.05 units from its first position (squared: 0.0025)
		/// before the brick starts to follow.
		/// </summary>
		private const float kDragThreshold = 0.05f;
		/// <summary>
		/// Added to every touch position, so the dragged brick sits one unit above the touch point.
		/// </summary>
		private static Vector2 kFingerOffset = new Vector2(0.0f, 1.0f);
		LevelEditor m_levelEditor;
		/// <summary>
		/// Passed on to dropBrick to decide whether dropping onto an occupied chunk swaps the two
		/// bricks.
		/// </summary>
		bool m_swapsOnDrop;
		/// <summary>
		/// Set on the first updatePosition of a touch and reset by drop, so each touch measures its
		/// drag from its own start point.
		/// </summary>
		bool m_initialTouchPosCached = false;
		Vector2 m_initialTouchPos = Vector2.zero;
		bool m_wasDragged = false;
		Brick m_brick = null;
		
		/// <summary>
		/// Must be called right after AddComponent; it takes the Brick from the same GameObject.
		/// </summary>
		internal void setup(LevelEditor levelEditor, bool swapsOnDrop)
		{
			m_levelEditor = levelEditor;
			//
			m_swapsOnDrop = swapsOnDrop;
			//
			m_brick = GetComponent<Brick>();
			//
			isFocusable = true;
			// Move events keep arriving after focus is lost and are handled by
			// onTouchMovedNoFocus, so a drag does not stop when focus changes.
			isReceivingTouchMoveOnLosedFocus = true;
			//
			Helper.setGameObjectLayer(gameObject, "Default", true);
		}
				
		private Vector2 idealPos(Vector2 pos)
		{
			return pos + kFingerOffset;
		}
		/// <summary>
		/// The first call of a touch only records the start, unanchors all bricks and anchors this
		/// one; it never counts as a drag because of the else-if. Later calls switch to dragging
		/// once the threshold is passed. Example: start (0,0), then (0.04,0.03) gives 0.0025, not
		/// more than 0.0025, so no drag; (0.05,0.01) gives 0.0026, so a drag.
		/// </summary>
		private void updatePosition(Vector2 pos)
		{
			if (!m_initialTouchPosCached)
			{
				m_initialTouchPosCached = true;
				m_initialTouchPos = pos;
				m_levelEditor.unanchorAllBricks();
				m_levelEditor.anchorBrick(m_brick, true);
			}
			else if (!m_wasDragged)
			{
				if ((pos - m_initialTouchPos).sqrMagnitude > kDragThreshold*kDragThreshold)
				{
					m_wasDragged = true;
				}
			}
			if (m_wasDragged)
			{
				// Only x and y follow the touch; z is kept so the brick stays at its depth.
				transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
				if (m_brick.brickMeta.core)
				{
					// Keeps the red/green overlay under the core brick while it moves.
					m_levelEditor.updateCoreBrickValidationGrid();
				}
				
				// Clears the HUD focus while dragging; drop sets it again.
				m_levelEditor.focusBrickControl = null;
			}
		}
		/// <summary>
		/// Returns whether the touch was a drag. A drag goes through dropBrick; a tap goes through
		/// putBrickBack, which snaps the brick back into place. In both cases the touch state is
		/// reset and the brick is focused.
		/// </summary>
		private bool drop(Vector2 pos, bool updatePos)
		{
			bool ret = m_wasDragged;
			
			if (updatePos)
			{
				updatePosition(pos);
			}
			if (m_wasDragged)
			{
				m_levelEditor.dropBrick(m_brick, m_swapsOnDrop);
			}
			else
			{
				m_levelEditor.putBrickBack(m_brick);
			}
			m_initialTouchPosCached = false;
			m_wasDragged = false;
			
			m_levelEditor.focusBrickControl = m_brick;
			
			return ret;
		}
		
		public override void onTouchBegan(Vector2 pos)
		{			
			// A touch begin only records the start position and anchors the brick; it does not
			// move the brick.
			updatePosition(idealPos(pos));
		}

		public override void onTouchStay(Vector2 pos)
		{
		}

		public override void onTouchMoved(Vector2 pos)
		{
			updatePosition(idealPos(pos));
		}

		public override void onTouchMovedNoFocus(Vector2 pos)
		{
			updatePosition(idealPos(pos));
		}
		
		public override void onTouchEnded(Vector2 pos)
		{
			if (!drop(idealPos(pos), true))
			{
				m_levelEditor.focusBrickControl = m_brick;
			}
		}

		public override void onTouchCancelled()
		{
			// No position is given, so the brick is dropped, or put back, from wherever the last
			// move left it.
			drop(Vector2.zero, false);
		}
		
		public override void onGainFocus()
		{
			base.onGainFocus();
			
		}

		public override void onLooseFocus()
		{
			base.onLooseFocus();
		}
	}
	
	/// <summary>
	/// Registers the singleton, opens the HUD and wires its event handler and quota delegate, shows
	/// the base level, and builds the chunk state from the current layout without moving bricks. It
	/// also subscribes to popup notifications. lockGrid does nothing here if grid or bricks are
	/// still unset.
	/// </summary>
	void Start() 
	{
		sharedLevelEditor = this;
		
		HudLevelEditor2.openSharedHudLevelEditor().eventListenerDelegate = delegate(HudLevelEditor2 sender, HudLevelEditor2.EventType eventType, System.Object arg) {
			switch (eventType)
			{
			// Leaves the editor for the map; the HUD is destroyed here, because OnDestroy runs
			// later and finds the HUD already gone.
			case HudLevelEditor2.EventType.Back:
			{
				GameObject.Destroy(gameObject);
				HudLevelEditor2.destroySharedHudLevelEditor();
				Map.openSharedMap();
			}
			break;
			// Stores the current layout and build times in the session's base meta and saves it;
			// the save callback ignores the result.
			case HudLevelEditor2.EventType.Save:
			{
				Session.sharedSession.myBaseMeta.applyEdit(bricksToBrickMapping(), bricksToBuildTime());
				//
				Session.sharedSession.saveMyBaseMetaData(delegate(Session session, Error error) {
				}, true);
			}
			break;
			case HudLevelEditor2.EventType.BuildModeOn:
			{
				m_isInbuildMode = true;
			}
			break;
			case HudLevelEditor2.EventType.BuildModeOff:
			{
				m_isInbuildMode = false;
			}
			break;
			case HudLevelEditor2.EventType.SelectedBrickForBuild:
			{
				GridChunk gridChunkForSelectedBrick = null;
				for (int i = LevelMeta.kLinesNum - 1; i >= 0 ; --i) 
				{
					for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
					{
						if (null != m_grid[i, j] && m_grid[i,j].isEmpty)
						{
							gridChunkForSelectedBrick = m_grid[i,j];
							break;
						}
					}
				}
				// Build mode is switched off only when the drop reports true; a false result keeps
				// the HUD in build mode.
				if ((null != gridChunkForSelectedBrick) && dropSelectedBrickInBuildMode(gridChunkForSelectedBrick))
				{
					HudLevelEditor2.sharedHudLevelEditor.setBuildMode(false);
				}
			}
			break;
			// arg is the brick to upgrade, and upgradeTo is the level one index above its current
			// one. A core brick is limited by the player's XP level and other bricks by the base
			// upgrade level. If the check fails, an explanatory popup opens and the handler
			// returns.
			case HudLevelEditor2.EventType.UpgradeBrick:
			{
				Brick brick = (Brick)arg;
				BrickUpgradeLevelMeta next = brick.brickUpgradeLevelMeta;
				BrickUpgradeLevelMeta upgradeTo = brick.brickMeta.upgradeLevels[next.index + 1];
				//
				if (brick.brickMeta.core)
				{
					if (Session.sharedSession.playerXpLevelReached < (int)upgradeTo.xpNeeded)
					{
						PopupCannotManipulateBrick2.open(PopupCannotManipulateBrick2.Mode.UpgradeCore, (int)upgradeTo.xpNeeded);
						return;
					}
				}
				else
				{
					if (Session.sharedSession.myBaseUpgradeLevel < upgradeTo.coreLevelNeeded)
					{
						PopupCannotManipulateBrick2.open(PopupCannotManipulateBrick2.Mode.UpgradeBrick, upgradeTo.coreLevelNeeded);
						return;
					}
				}
				//
				BrickUpgradable buildUpgradable = new BrickUpgradable(brick.brickMeta, next.index);
				// After a confirmed upgrade the brick gets the new level, a new appearance and the
				// new build time. A core upgrade also syncs the base build time and sets the base
				// level. Focus and the save run whether or not the upgrade happened.
				PopupConfirmUpgrade2.openSharedPopup(buildUpgradable, delegate(PopupConfirmUpgrade2 sender2, IUpgradable upgradable2, bool didUpgrade) {
					if (didUpgrade)
					{
						PrefabManager.BrickResource brickResource = PrefabManager.sharedManager.brickResourceForBrickMeta(brick.brickMeta);
						brick.brickUpgradeLevelMeta = upgradeTo;
						
						brick.brickAppereance = brickResource.getBrickAppereance(brick.brickMeta, upgradeTo, Session.sharedSession.globalSettings.stdBrickAppereance);
						brick.showShape();
						//
						this.m_brickBuildTimeForBrickDelegate(brick, true).buildTime = upgradeTo.buildTime;
						//
						if (brick.brickMeta.core)
						{
							Session.sharedSession.syncMyBaseBuildTimeExternal(upgradeTo.buildTime);
							//
							Session.sharedSession.myBaseUpgradeLevel = upgradeTo.index + 1;
						}
						//
						writeCoreUpgradeLevel();
					}
					this.focusBrickControl = brick;
					//
					Session.sharedSession.myBaseMeta.applyEdit(this.bricksToBrickMapping(), this.bricksToBuildTime());
					//
					Session.sharedSession.saveMyBaseMetaData(null, true);
				});
			}
			break;
			// The popup finishes the brick's build for gold. The callback sets the remaining build
			// time to 0 if a timer exists, deducts the gold, saves the layout and refreshes the
			// shown base level.
			case HudLevelEditor2.EventType.SpeedupUpgradeBrick:
			{
				Brick brick = (Brick)arg;
				BrickBuildTime buildTimeLeft = this.m_brickBuildTimeForBrickDelegate(brick, true);
				PopupFinishBrickBuild2.openSharedPopup(brick, buildTimeLeft, delegate(Brick brick2, float spentGold) {
					BrickBuildTime brickBuildTime = this.m_brickBuildTimeForBrickDelegate(brick2, false);
					if (null != brickBuildTime)
					{
						brickBuildTime.buildTime = 0.0f;
					}
					this.focusBrickControl = null;
					//
					UserStatusMeta userStatusMeta = new UserStatusMeta();
					// Committed as a delta, so a negative value subtracts the spent gold.
					userStatusMeta.gold = -spentGold;
					Session.sharedSession.commitUserStatusMeta(userStatusMeta, true);
					//
					Session.sharedSession.myBaseMeta.applyEdit(this.bricksToBrickMapping(), this.bricksToBuildTime());
					//
					Session.sharedSession.saveMyBaseMetaData(null, true);
					//
					this.writeCoreUpgradeLevel();
				});
			}
			break;
			// Sells the brick: it is removed from the layout, the silver is credited as a delta,
			// and the reduced layout is saved.
			case HudLevelEditor2.EventType.SellBrick:
			{
				Brick brick = (Brick)arg;
				PopupSellBrick2 popupSellBrick = PopupSellBrick2.openSharedPopup(brick, delegate(Brick brickz, float silver) {
					//
					this.removeBrick(brickz);
					this.focusBrickControl = null;
					//
					UserStatusMeta userStatusMeta = new UserStatusMeta();
					userStatusMeta.silver = silver;
					Session.sharedSession.commitUserStatusMeta(userStatusMeta, true);
					//
					Session.sharedSession.myBaseMeta.applyEdit(this.bricksToBrickMapping(), this.bricksToBuildTime());
					//
					Session.sharedSession.saveMyBaseMetaData(null, true);
				});
			}
			break;
			}
		};
		//
		HudLevelEditor2.sharedHudLevelEditor.buildNumForBrickMetaDelegate = delegate(BrickMeta brickMeta, out int num, out int max){
			num = this.bricksNumWithBrickMeta(brickMeta);
			max = Mathf.Max(num, coreBrick.brickUpgradeLevelMeta.allowedBuildBricksNum.intValueForKey(brickMeta.id.ToString()));
		};
		//
		writeCoreUpgradeLevel();
		//
		lockGrid(false);
		
		// When any popup is about to appear, the focused brick loses its arrows and raised layer,
		// and the focus is cleared.
		NotificationCenter.defaultCenter.addObserver(this, "kPopupWillAppearNotification", delegate(Notification aNotification) {
			if (focusBrickControl)
			{
				anchorBrick(focusBrickControl, false);
				focusBrickControl = null;
			}
		});
	}
	
	/// <summary>
	/// Only the current singleton clears the static and the HUD, so an editor replaced through
	/// reopenSharedLevelEditor leaves the new editor's HUD alone.
	/// </summary>
	void OnDestroy() 
	{
		NotificationCenter.defaultCenter.removeObserver(this);
		//
		if (this == sharedLevelEditor)
		{
			sharedLevelEditor = null;
			HudLevelEditor2.destroySharedHudLevelEditor();
		}
	}
	
	/// <summary>
	/// Escape, the Android back key, moves the Android activity to the background instead of
	/// closing the editor. It is ignored while a fade transition or a tutorial runs.
	/// </summary>
	void Update()
	{
		//
		// check for Android back key
		if (!FadeTransition.sharedTransition.isRunning 
			&& !TutorialManager.sharedManager.isHavingRunningTutorial)
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				AndroidJavaClass jc= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic <AndroidJavaObject> ("currentActivity");           
				jo.Call<bool>("moveTaskToBack",true);
			}
		}
	}
	
	/// <summary>
	/// Needs both grid and bricks; otherwise it returns without changes. With arangeBricks,
	/// m_bricks is first rebuilt from the chunk attachments and bricks are moved onto their chunks.
	/// Then every chunk is cleared and reattached from m_bricks, so no stale attachment survives.
	/// Finally the core overlay is refreshed.
	/// </summary>
	private void lockGrid(bool arangeBricks = false)
	{
		if (null == m_grid || null == m_bricks)
		{
			return;
		}
		//
		if (arangeBricks)
		{
			rearangeBricks();
		}
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				if (null != m_grid[i, j]) 
				{
					m_grid[i, j].attachedBrick = null;
					m_grid[i,j].isEmpty = true;
				}
			}
		}
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				if (null != m_grid[i, j] && null != m_bricks[i, j]) 
				{
					m_grid[i, j].attachedBrick = m_bricks[i, j];
					lockGridForCore(m_grid[i, j]);
				}
			}
		}
		//
		updateCoreBrickValidationGrid();
	}
	
	/// <summary>
	/// Marks the core's 2x2 footprint as occupied, starting at the chunk and extending one line and
	/// one row further, clipped to the grid. A core at (3,4) marks (3,4), (3,5), (4,4) and (4,5).
	/// </summary>
	private void lockGridForCore(GridChunk gridChunk)
	{
		if (null != gridChunk && null != gridChunk.attachedBrick && gridChunk.attachedBrick.brickMeta.core)
		{
			for (int i = gridChunk.y; i < gridChunk.y + 2; ++i) 
			{
				for (int j = gridChunk.x; j < gridChunk.x + 2; ++j) 
				{
					if (i < LevelMeta.kLinesNum && j < LevelMeta.kRowsNum && null != m_grid[i, j]) 
					{
						m_grid[i, j].isEmpty = false;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Makes m_bricks follow the chunks: every brick is taken out, then put back at the index of
	/// the chunk it is attached to and moved there through positionForBrickDelegate. A brick that
	/// no chunk references ends up in no cell of m_bricks, and its GameObject is left as it is.
	/// </summary>
	private void rearangeBricks()
	{
		Brick[] bricks = new Brick[(LevelMeta.kLinesNum * LevelMeta.kRowsNum)];
		//
		for (int i = 0, ind = -1; i < LevelMeta.kLinesNum; ++i)
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j)
			{
				// ind starts at -1, so the pre-increment fills slots 0, 1, 2 and so on in
				// line-by-line order.
				bricks[++ind] = m_bricks[i, j];
				//
				m_bricks[i, j] = null;
			}
		}
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i)
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j)
			{
				if (null != m_grid[i, j] && null != m_grid[i, j].attachedBrick)
				{
					for (int k = 0; k < bricks.Length; ++k)
					{
						if (bricks[k] == m_grid[i, j].attachedBrick)
						{
							m_bricks[i, j] = bricks[k];
							//
							if (null != m_positionForBrickDelegate)
							{
								m_bricks[i, j].transform.localPosition = m_positionForBrickDelegate(m_bricks[i, j], i, j);
							}
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Snaps each overlay cell to its closest real chunk. A cell is green when a chunk is found and
	/// that chunk is not locked. The checks that follow can turn cells red when two overlay cells
	/// snap to the same chunk.
	/// </summary>
	private void updateCoreBrickValidationGrid()
	{
		Brick coreBrick = this.coreBrick;
		//
		if (null == m_coreBrickValidationGrid && null != m_coreBrickValidationGridDelegate)
		{
			m_coreBrickValidationGrid = m_coreBrickValidationGridDelegate(coreBrick);
		}
		//
		if (null == m_coreBrickValidationGrid)
		{
			return;
		}
		//
		GridChunk[,] closeGrids = new GridChunk[2, 2];
		float unusedDist = 0.0f;
		//
		for (int i = 0; i < 2; ++i) 
		{
			for (int j = 0; j < 2; ++j) 
			{
				closeGrids[i, j] = findClosestGridChunkForPos(m_coreBrickValidationGrid[i, j].transform.position, out unusedDist);
			}
		}
		//
		for (int i = 0; i < 2; ++i) 
		{
			for (int j = 0; j < 2; ++j) 
			{
				bool empty = false;
				//
				if (null != closeGrids[i, j] && !closeGrids[i, j].isLocked)
				{
					empty = true;
				}
				//
				m_coreBrickValidationGrid[i, j].isEmpty = empty;
				//
				m_coreBrickValidationGrid[i, j].color = empty ? Color.green : Color.red;
			}
		}
		//
		float minSqDist = m_coreBrickValidationGrid[0, 0].size.sqrMagnitude / 10000.0f;
		//
		if ((closeGrids[0, 0] == closeGrids[1, 0]))
		{
			if (closeGrids[0, 0].y == 0)
			{
				if (((Vector2)(closeGrids[0, 0].transform.position - m_coreBrickValidationGrid[0, 0].transform.position)).sqrMagnitude > minSqDist * 2.0f)
				{
					for (int i = 0; i < 2; ++i) 
					{
						for (int j = 0; j < 2; ++j) 
						{
							m_coreBrickValidationGrid[i, j].isEmpty = false;
							//
							m_coreBrickValidationGrid[i, j].color = Color.red;
						}
					}
					return;
				}
				//
				for (int j = 0; j < 2; ++j) 
				{
					m_coreBrickValidationGrid[0, j].isEmpty = false;
					//
					m_coreBrickValidationGrid[0, j].color = Color.red;
				}
			}
			else
			{
				if (((Vector2)(closeGrids[0, 0].transform.position - m_coreBrickValidationGrid[0, 0].transform.position)).sqrMagnitude > minSqDist/2.0f)
				{
					for (int i = 0; i < 2; ++i) 
					{
						for (int j = 0; j < 2; ++j) 
						{
							m_coreBrickValidationGrid[i, j].isEmpty = false;
							//
							m_coreBrickValidationGrid[i, j].color = Color.red;
						}
					}
					return;
				}
				//
				for (int j = 0; j < 2; ++j) 
				{
					m_coreBrickValidationGrid[1, j].isEmpty = false;
					//
					m_coreBrickValidationGrid[1, j].color = Color.red;
				}
			}
		}
		//
		if ((closeGrids[0, 0] == closeGrids[0, 1]))
		{
			if (closeGrids[0, 0].x == 0)
			{
				if (((Vector2)(closeGrids[0, 0].transform.position - m_coreBrickValidationGrid[0, 0].transform.position)).sqrMagnitude > minSqDist * 2.0f)
				{
					for (int i = 0; i < 2; ++i) 
					{
						for (int j = 0; j < 2; ++j) 
						{
							m_coreBrickValidationGrid[i, j].isEmpty = false;
							//
							m_coreBrickValidationGrid[i, j].color = Color.red;
						}
					}
					return;
				}
				//
				for (int i = 0; i < 2; ++i) 
				{
					m_coreBrickValidationGrid[i, 0].isEmpty = false;
					//
					m_coreBrickValidationGrid[i, 0].color = Color.red;
				}
			}
			else
			{
				if (((Vector2)(closeGrids[0, 0].transform.position - m_coreBrickValidationGrid[0, 0].transform.position)).sqrMagnitude > minSqDist/2.0f)
				{
					for (int i = 0; i < 2; ++i) 
					{
						for (int j = 0; j < 2; ++j) 
						{
							m_coreBrickValidationGrid[i, j].isEmpty = false;
							//
							m_coreBrickValidationGrid[i, j].color = Color.red;
						}
					}
					return;
				}
				//
				for (int i = 0; i < 2; ++i) 
				{
					m_coreBrickValidationGrid[i, 1].isEmpty = false;
					//
					m_coreBrickValidationGrid[i, 1].color = Color.red;
				}
			}
		}
	}
	
	/// <summary>
	/// Valid only after updateCoreBrickValidationGrid has built and coloured the overlay. Returns
	/// null if any overlay cell is locked or red; otherwise returns the chunk under overlay cell
	/// [0,0], which becomes the core's new top-left chunk.
	/// </summary>
	private GridChunk validateCoreGrid()
	{
		for (int i = 0; i < 2; ++i) 
		{
			for (int j = 0; j < 2; ++j) 
			{
				if (m_coreBrickValidationGrid[i, j].isLocked || !m_coreBrickValidationGrid[i, j].isEmpty)
				{
					return null;
				}
			}
		}
		//
		float unusedDist = 0.0f;
		return findClosestGridChunkForPos(m_coreBrickValidationGrid[0, 0].transform.position, out unusedDist);
	}
	
	/// <summary>
	/// Linear scan by 2D distance, since z is dropped by the Vector2 conversion. Strict &lt; keeps
	/// the first chunk on ties. With no chunks it returns null and distSq stays float.MaxValue.
	/// </summary>
	private GridChunk findClosestGridChunkForPos(Vector2 pos, out float distSq)
	{
		GridChunk result = null;
		distSq = float.MaxValue;
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				if (null != m_grid[i, j])
				{
					float dist = (((Vector2)m_grid[i, j].transform.position) - pos).sqrMagnitude;
					
					if (dist < distSq)
					{
						distSq = dist;
						result = m_grid[i, j];
					}
				}
			}
		}
		//
		return result;
	}
	private GridChunk findClosestGridChunkForBrick(Brick brick, out float distSq)
	{
		return findClosestGridChunkForPos(brick.transform.position, out distSq);
	}
	/// <summary>
	/// Finds the chunk that currently references the brick by identity, which is where the brick
	/// came from before a drag; null if none does.
	/// </summary>
	private GridChunk findGridChunkForAttachedBrick(Brick brick)
	{
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				if (null != m_grid[i, j] && m_grid[i, j].attachedBrick == brick)
				{
					return m_grid[i, j];
				}
			}
		}
		//
		return null;
	}
	
	/// <summary>
	/// A drop counts only if the brick's centre is within the snap radius of the nearest chunk: for
	/// a 100x100 chunk, 20000 / 10000 = 2, about 1.41 units. Otherwise, with swapsOnDrop, the brick
	/// is put back; without it, nothing is moved.
	/// </summary>
	protected void dropBrick(Brick brick, bool swapsOnDrop)
	{
		float brickSideSq = 10000.0f;
		float closestGridChunkDistSq;
		GridChunk closestGridChunk = findClosestGridChunkForBrick(brick, out closestGridChunkDistSq);
		//
		if (closestGridChunkDistSq <= closestGridChunk.size.sqrMagnitude/brickSideSq)
		{
			// The source chunk is freed first, so the brick can land back on it or have a swapped
			// brick placed there.
			GridChunk brickLastGrid = findGridChunkForAttachedBrick(brick);
			//
			// drop action applied successfully
			if (null != brickLastGrid)
			{
				brickLastGrid.attachedBrick = null;
				brickLastGrid.isEmpty = true;
			}
			//
			if (brick.brickMeta.core)
			{
				// If the overlay validates, the core's old 2x2 cells become candidate slots. Up to
				// four other bricks whose nearest chunk lies inside the new footprint are evicted.
				// Footprint cells met during the search are dropped from the candidates. Evicted
				// bricks fill the remaining candidates in order, and the core attaches to the new
				// top-left chunk. If validation fails, the core goes back to its old chunk.
				GridChunk coreValidatedGrid = validateCoreGrid();
				if (null != coreValidatedGrid)
				{
					GridChunk[,] possOccups = new GridChunk[2, 2];
					for (int i = brickLastGrid.y; i < brickLastGrid.y + 2; ++i) 
					{
						int m = i - brickLastGrid.y;
						//
						for (int j = brickLastGrid.x; j < brickLastGrid.x + 2; ++j) 
						{
							int n = j - brickLastGrid.x;
							possOccups[m, n] = null;
							//
							if (i < LevelMeta.kLinesNum && j < LevelMeta.kRowsNum && null != m_grid[i, j]) 
							{
								possOccups[m, n] = m_grid[i, j];
								possOccups[m, n].isEmpty = false;
								possOccups[m, n].attachedBrick = null;
							}
						}
					}
					//
					Brick[] bricksOccups = new Brick[4];
					int z = 0;
					for (int i = 0; i < LevelMeta.kLinesNum && z < 4; ++i) 
					{
						for (int j = 0; j < LevelMeta.kRowsNum && z < 4; ++j) 
						{
							Brick brickOnGrid = m_bricks[i, j];
							//
							if (brickOnGrid && brickOnGrid != brick)
							{
								float unusedDist = 0.0f;
								GridChunk gridForBrickOnGrid = findClosestGridChunkForBrick(brickOnGrid, out unusedDist);
								//
								if (null == gridForBrickOnGrid)
								{
									continue;
								}
								bool occups = false;
								for (int m = coreValidatedGrid.y; m < coreValidatedGrid.y + 2; ++m) 
								{
									for (int n = coreValidatedGrid.x; n < coreValidatedGrid.x + 2; ++n) 
									{
										if (m < LevelMeta.kLinesNum && n < LevelMeta.kRowsNum && null != m_grid[m, n] && gridForBrickOnGrid == m_grid[m, n]) 
										{
											gridForBrickOnGrid.attachedBrick = null;
											gridForBrickOnGrid.isEmpty = true;
											occups = true;
											break;
										}
										for (int p = 0; p < 2; ++p) 
										{
											for (int d = 0; d < 2; ++d) 
											{
												if (m_grid[m, n] == possOccups[p, d])
												{
													possOccups[p, d] = null;
												}
											}
										}
									}
									if (occups)
									{
										break;
									}
								}
								//
								if (occups)
								{
									bricksOccups[z] = brickOnGrid;
									//
									++z;
								}
							}
						}
					}
					//
					for (int m = 0; m < 2; ++m) 
					{
						for (int n = 0; n < 2; ++n) 
						{
							if (null != possOccups[m, n])
							{
								for (int b = 0; b < z; ++b) 
								{
									if (bricksOccups[b])
									{
										Brick occupant = bricksOccups[b];
										//
										bricksOccups[b] = null;
										//
										possOccups[m, n].isEmpty = false;
										possOccups[m, n].attachedBrick = occupant;
										//
										break;;
									}
								}
							}
						}
					}
					//
					coreValidatedGrid.attachedBrick = brick;
				}
				else
				{
					brickLastGrid.attachedBrick = brick;
				}
				//
				lockGrid(true);
			}
			else
			{
				// A non-core brick takes an empty chunk. On an occupied chunk it swaps with a
				// non-core occupant: A dragged from (1,1) onto B at (2,2) ends with A at (2,2) and
				// B at (1,1). A core occupant, or a chunk with no brick, sends it back.
				if (closestGridChunk.isEmpty)
				{
					closestGridChunk.attachedBrick = brick;
				}
				else if (swapsOnDrop)
				{
					Brick occupantBrick = closestGridChunk.attachedBrick;
					if (null != occupantBrick)
					{
						if (occupantBrick.brickMeta.core)
						{
							brickLastGrid.attachedBrick = brick;
						}
						else
						{
							closestGridChunk.attachedBrick = brick;
							brickLastGrid.attachedBrick = occupantBrick;
						}
					}
					else
					{
						brickLastGrid.attachedBrick = brick;
					}
				}
				//
				lockGrid(true);
			}
		}
		else
		{
			if (swapsOnDrop)
			{
				putBrickBack(brick);
			}
		}
	}
	/// <summary>
	/// A drag moves only the transform, so reattaching the brick to its recorded chunk and
	/// rearranging is what snaps it back to that chunk's position.
	/// </summary>
	protected void putBrickBack(Brick brick)
	{
		GridChunk brickLastGrid = findGridChunkForAttachedBrick(brick);
		if (brickLastGrid != null)
		{
			brickLastGrid.attachedBrick = brick;
		}
		//
		lockGrid(true);
	}
	
	/// <summary>
	/// Anchoring shows the arrows returned by brickArrowsMoveDelegate and moves the brick to the
	/// "Camera Depth 1" layer. Unanchoring hides any existing arrows and restores the "Default"
	/// layer.
	/// </summary>
	protected void anchorBrick(Brick brick, bool anchored)
	{
		if (anchored)
		{
			brickArrowsMoveDelegate(brick).SetActive(true);
			Helper.setGameObjectLayer(brick.gameObject, "Camera Depth 1", true);
		}
		else
		{
			if (brick.moveArrows)
			{
				brick.moveArrows.SetActive(false);
			}
			Helper.setGameObjectLayer(brick.gameObject, "Default", true);
		}
	}
	protected void unanchorAllBricks()
	{
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				Brick brick = m_bricks[i, j];
				if (brick)
				{
					anchorBrick(brick, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Finds the chunk's [line, row] by identity; if it is not found, it returns false with both
	/// outputs set to -1.
	/// </summary>
	private bool yxForGridChunk(GridChunk gridChunk, out int _y, out int _x)
	{
		_y = _x = -1;
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				if (gridChunk == m_grid[i, j])
				{
					_y = i;
					_x = j;
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Takes the HUD's selected brick and adds it to the layout. Its parent is the editor, its
	/// scale is 0.8 times the iPhoneX factor, it is placed by the delegate, and it starts with a
	/// full build timer and a BrickInput. It is registered at m_bricks[y,x] and attached to the
	/// chunk. If the HUD has no brick, it returns null and changes nothing.
	/// </summary>
	private Brick doConsumeBrick_bm(GridChunk gridChunk, int y, int x)
	{
		Brick brick = HudLevelEditor2.sharedHudLevelEditor.consumeSelectedBrick_bm();
		//
		if (null == brick)
		{
			return null;
		}
		//
		brick.transform.parent = transform;
		brick.transform.localScale = Vector3.one * 0.8f * iPhoneXSupport.brickAdjustScaleFactor;
		brick.transform.localPosition = m_positionForBrickDelegate(brick, y, x);
		//
		m_brickBuildTimeForBrickDelegate(brick, true).buildTime = brick.brickUpgradeLevelMeta.buildTime;
		//
		brick.gameObject.AddComponent<BrickInput>().setup(this, true);
		brick.isInPreviewMode = true;
		//
		m_bricks[y, x] = brick;
		//
		gridChunk.attachedBrick = brick;
		//
		return brick;
	}
	
	/// <summary>
	/// Returns false when the chunk is occupied, not found in the grid, or no brick meta is
	/// selected. It returns true otherwise, including when build mode is off or no position
	/// delegate is set, where nothing is placed. On placement the layout is saved, and only the new
	/// brick shows its arrows.
	/// </summary>
	private bool dropSelectedBrickInBuildMode(GridChunk gridChunk)
	{
		focusBrickControl = null;
		//
		if (m_isInbuildMode && null != m_positionForBrickDelegate)
		{
			if (!gridChunk.isEmpty)
			{
				return false;
			}
			int x, y;
			if (!yxForGridChunk(gridChunk, out y, out x))
			{
				return false;
			}
			BrickMeta brickMeta = HudLevelEditor2.sharedHudLevelEditor.selectedBrickMetaToConsume_bm();
			if (null == brickMeta)
			{
				return false;
			}
			//
			Brick brick = doConsumeBrick_bm(gridChunk, y, x);
			if (null != brick)
			{
				Session.sharedSession.myBaseMeta.applyEdit(bricksToBrickMapping(), bricksToBuildTime());
				Session.sharedSession.saveMyBaseMetaData(null, true);
				unanchorAllBricks();
				brickArrowsMoveDelegate(brick).SetActive(true);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Detaches the brick from the chunk nearest its position, destroys it, clears its cell and
	/// rebuilds the grid. A brick not found in m_bricks is still destroyed.
	/// </summary>
	private void removeBrick(Brick _brick)
	{
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum ; ++j) 
			{
				Brick brick = m_bricks[i, j];
				if (brick == _brick)
				{
					float unusedDist = 0.0f;
					GridChunk gridChunk = findClosestGridChunkForBrick(brick, out unusedDist);
					//
					if (null != gridChunk)
					{
						gridChunk.attachedBrick = null;
					}
					//
					GameObject.Destroy(_brick.gameObject);
					//
					m_bricks[i, j] = null;
					//
					lockGrid(true);
					//
					return;
				}
			}
		}
		GameObject.Destroy(_brick.gameObject);
	}
	
	/// <summary>
	/// Empty cells stay null in the mapping; occupied cells store the brick meta id and the upgrade
	/// level index.
	/// </summary>
	private LevelMeta.BrickMappingNode[,] bricksToBrickMapping()
	{
		LevelMeta.BrickMappingNode[,] brickMapping = new LevelMeta.BrickMappingNode[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				Brick brick = m_bricks[i, j];
				if (null != brick)
				{
					brickMapping[i, j] = new LevelMeta.BrickMappingNode(brick.brickMeta.id, brick.brickUpgradeLevelMeta.index);
				}
			}
		}
		//
		return brickMapping;
	}
	/// <summary>
	/// Empty cells, and bricks without a build-time component, store 0.
	/// </summary>
	private float[,] bricksToBuildTime()
	{
		float[,] buildTime = new float[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				Brick brick = m_bricks[i, j];
				if (null != brick)
				{
					BrickBuildTime brickBuildTime = m_brickBuildTimeForBrickDelegate(brick, false);
					buildTime[i, j] = (brickBuildTime) ? brickBuildTime.buildTime : 0.0f;
				}
			}
		}
		//
		return buildTime;
	}
	
	/// <summary>
	/// The first core brick in a line-by-line scan, or null if none is placed; the setter ignores
	/// its value.
	/// </summary>
	private Brick coreBrick
	{
		set
		{
		}
		get
		{
			for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
			{
				for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
				{
					if (null != m_bricks[i, j] && m_bricks[i, j].brickMeta.core)
					{
						return m_bricks[i, j];
					}
				}
			}
			return null;
		}
	}
	
	/// <summary>
	/// Counts placed bricks by meta id, not by reference, so different BrickMeta objects with the
	/// same id are counted together.
	/// </summary>
	private int bricksNumWithBrickMeta(BrickMeta brickMeta)
	{
		int result = 0;
		//
		for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
		{
			for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
			{
				Brick brick = m_bricks[i, j];
				if (null != brick && brick.brickMeta.id == brickMeta.id)
				{
					++result;
				}
			}
		}
		//
		return result;
	}
	
	/// <summary>
	/// Shown only while a core brick is placed; the text is the session's base upgrade level, not
	/// the brick's level index.
	/// </summary>
	private void writeCoreUpgradeLevel()
	{
		Brick coreBrick = this.coreBrick;
		if (coreBrick)
		{
			HudLevelEditor2.sharedHudLevelEditor.baseLevelText = Session.sharedSession.myBaseUpgradeLevel.ToString();
		}
	}
	
	//
	protected Brick focusBrickControl
	{
		// Focus is stored in the HUD, not in the editor; a null value also clears the HUD's
		// build-time display.
		set
		{
			HudLevelEditor2.sharedHudLevelEditor.focusedBrick = value;
			HudLevelEditor2.sharedHudLevelEditor.focusedBrickBuildTime = (value) ? m_brickBuildTimeForBrickDelegate(value, false) : null;
		}
		get
		{
			return HudLevelEditor2.sharedHudLevelEditor.focusedBrick;
		}
	}
	public Brick[,] bricks
	{
		// Takes the layout and, for each brick, restores a positive saved build time from the
		// session's base meta at the same indices. A core brick gets a circle collider radius of
		// 1.31. Each brick gets a BrickInput, preview mode and sort order 0. The build-time
		// delegate must already be set.
		set
		{
			m_bricks = value;
			
			float[,] buildTime = Session.sharedSession.myBaseMeta.brickBuildTime;
			
			for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
			{
				for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
				{
					if (null != m_bricks[i, j])
					{
						if (buildTime[i, j] > 0.0f)
						{
							m_brickBuildTimeForBrickDelegate(m_bricks[i, j], true).buildTime = buildTime[i, j];
						}
						
						if (m_bricks[i, j].brickMeta.core)
						{
							CircleCollider2D cirlceCollider2D = m_bricks[i, j].GetComponent<CircleCollider2D>();
							if (null != cirlceCollider2D)
							{
								cirlceCollider2D.radius = 1.31f; // nasty solution
								
							}
						}
						m_bricks[i, j].gameObject.AddComponent<BrickInput>().setup(this, true);
						m_bricks[i, j].isInPreviewMode = true;
						
						Helper.setGameObjectSortOrder(m_bricks[i, j].gameObject, 0, true);
					}
				}
			}
		}
		get
		{
			return m_bricks;
		}
	}
	public GridChunk[,] grid
	{
		// Puts the parent of the chunks on the Default layer. The scan keeps the parent of the
		// last non-null chunk.
		set
		{
			m_grid = value;
			//
			GameObject gridParentGo = null;
			for (int i = 0; i < LevelMeta.kLinesNum; ++i) 
			{
				for (int j = 0; j < LevelMeta.kRowsNum; ++j) 
				{
					if (null != m_grid[i, j])
					{
						gridParentGo = m_grid[i, j].transform.parent.gameObject;
					}
				}
			}
			Helper.setGameObjectLayer(gridParentGo, "Default", true);
		}
		get
		{
			return m_grid;
		}
	}
	public POSITION_FOR_BRICK_DELEGATE positionForBrickDelegate
	{
		get
		{
			return m_positionForBrickDelegate;
		}
		set
		{
			m_positionForBrickDelegate = value;
		}
	}
	public CORE_BRICK_VALIDATION_GRID_DELEGATE coreBrickValidationGridDelegate
	{
		get
		{
			return m_coreBrickValidationGridDelegate;
		}
		set
		{
			m_coreBrickValidationGridDelegate = value;
		}
	}
	public int gridHeight
	{
		// Comes from the core brick's current upgrade level; the setter ignores its value.
		get
		{
			return coreBrick.brickUpgradeLevelMeta.gridHeight;
		}
		set
		{
		}
	}
	public BRICK_BUILD_TIME_FOR_BRICK_DELEGATE brickBuildTimeForBrickDelegate
	{
		get
		{
			return m_brickBuildTimeForBrickDelegate;
		}
		set
		{
			m_brickBuildTimeForBrickDelegate = value;
		}
	}
	public BRICK_ARROWS_MOVE_DELEGATE brickArrowsMoveDelegate
	{
		get
		{
			return m_brickArrowsMoveDelegate;
		}
		set
		{
			m_brickArrowsMoveDelegate = value;
		}
	}
	
	/// <summary>
	/// If the welcome tutorial is shown, the cascade is retained and the method returns. That
	/// tutorial's end callback turns on build mode, hides the popup title, starts the HUD tutorial
	/// and releases the cascade. Otherwise the same steps, without the cascade, run only while the
	/// EditBricks tutorial is incomplete.
	/// </summary>
	public void spawnTutorial()
	{
		if (TutorialManager.sharedManager.showTutorial(Tutorial.Type.WelcomeToMyBase, delegate(TutorialRunner sender) {
			//
			sender.end(true, delegate(TutorialRunner _sender) {
				HudLevelEditor2.sharedHudLevelEditor.setBuildMode(true);
				PopupLevelEditorBuildMode2.sharedPopup.hideMainTitle();
				
				//
				HudLevelEditor2.sharedHudLevelEditor.showTutorial();
				//
				TutorialManager.sharedManager.cascadeRelease();
			});
		}, null))
		{
			TutorialManager.sharedManager.cascadeRetain();
			return;
		}
		//
		if (!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.EditBricks))
		{
			HudLevelEditor2.sharedHudLevelEditor.setBuildMode(true);
			PopupLevelEditorBuildMode2.sharedPopup.hideMainTitle();
			
			//
			HudLevelEditor2.sharedHudLevelEditor.showTutorial();
		}
	}
	
	/// <summary>
	/// Build mode is forced on just long enough to place the selected brick at chunk [2,3], then
	/// forced off whatever it was before. The marker position is that chunk's x and y scaled by
	/// 100: a chunk at (1.5, -0.8) gives (150, -80, 0).
	/// </summary>
	public void dropBrickWithTutorial()
	{
		//
		GridChunk gridChunk = m_grid[2, 3];
		//
		m_isInbuildMode = true;
		dropSelectedBrickInBuildMode(gridChunk);
		Vector3 brickPos = (Vector2)(gridChunk.transform.position) * 100.0f;
		
		//
		TutorialManager.sharedManager.showTutorial(Tutorial.Type.BrickControl, delegate(TutorialRunner sender) {
			sender.end(false);
			//
			TutorialManager.sharedManager.findTutorialWithType(Tutorial.Type.EditBricks).state = Tutorial.State.Completed;
		}, delegate(TutorialRunner sender) {
			// From brief index 2 on, the marker's extra offset is reset to zero.
			if (sender.briefIndex >= 2)
			{
				sender.markerAditionalOffset = Vector3.zero;
			}
		}, brickPos);
		//
		m_isInbuildMode = false;
	}
}
