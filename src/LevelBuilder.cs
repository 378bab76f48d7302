/*
 * Turns LevelMeta data into scene objects under this singleton: a playable Level with bricks,
 * balls, paddle and background; a preview container of bricks only; or a LevelEditor with bricks,
 * a grid of GridChunks and placement delegates. All of these share the serialized layout vectors,
 * which legacyNormalizeIfMust scales in place once, on the first brick or grid build. Positions
 * are worked out in layout units and divided by 100 when assigned to localPosition. Awake must run
 * before sharedLevelBuilder is used.
 */
using UnityEngine;

public class LevelBuilder : MonoBehaviour {

	//------------------------------------------------------------------------
	// public vars
	//------------------------------------------------------------------------
	public delegate void FLATTEN_MAP(Brick brick);
	/// <summary>
	/// Set by the first instance in Awake and cleared in OnDestroy only by that same instance.
	/// </summary>
	public static LevelBuilder sharedLevelBuilder = null;
	
	//------------------------------------------------------------------------
	// private vars
	//------------------------------------------------------------------------
	
	[SerializeField]
	private Vector2 m_brickOriginPos = new Vector3(-415,700);
	
	[SerializeField]
	private Vector2 m_brickSize = new Vector2(109,88);		
	
	[SerializeField]
	private Vector2 m_brickSpacing = new Vector2(10,10);
	
	[SerializeField]
	private Vector2 m_gridOriginPos = new Vector3(-415,700);
	
	[SerializeField]
	private Vector2 m_gridChunkSize = new Vector2(109,88);		
	
	[SerializeField]
	private Vector2 m_gridChunkSpacing = new Vector2(10,10);
	
	/// <summary>
	/// Keeps the scaling to one pass per instance. The factor is also used to scale the prefab
	/// localScale of bricks and chunks.
	/// </summary>
	bool m_needsLegacyNormalization = true;
	float m_legacyNormalizationFactor = 1f;
	
	void Awake() {
		// A second instance logs an error and destroys its own GameObject. The first instance
		// claims the static and survives scene loads.
		if (null != sharedLevelBuilder && this != sharedLevelBuilder) {
			Debug.LogError("Multiple LevelBuilder instance detected on "+gameObject.name+", gameObject will be destroyed");
			Destroy(gameObject);
			return;
		} else if (null == sharedLevelBuilder) {
			sharedLevelBuilder = this;
			DontDestroyOnLoad(gameObject);
		}
	}
	
	void OnDestroy() {
		NotificationCenter.defaultCenter.removeObserver(this);
		// The check stops a destroyed duplicate from clearing the live singleton.
		if (sharedLevelBuilder == this) {
			sharedLevelBuilder = null;
		}
	}
	
	private void legacyNormalizeIfMust() {
		
		if (m_needsLegacyNormalization) {
			// The flag is cleared first, so repeated calls never scale twice.
			m_needsLegacyNormalization = false;
			
			float ipadW = m_brickSize.x * 8f;
			// ipadW / nRows works out to 8 / kLinesNum, because the brick width cancels. For
			// example, if kLinesNum were 16 and brickAdjustScaleFactor 1, the factor would be 0.5,
			// which turns a 109x88 brick into 54.5x44.
			float nRows = m_brickSize.x * LevelMeta.kLinesNum;
			float normFactorX = (ipadW / nRows) * iPhoneXSupport.brickAdjustScaleFactor;
			
			m_brickSize *= normFactorX;
			m_brickSpacing *= normFactorX;
			m_gridChunkSize *= normFactorX;
			m_gridChunkSpacing *= normFactorX;
			
			m_brickOriginPos.x += iPhoneXSupport.brickOriginOffsetX;
			m_gridOriginPos.x += iPhoneXSupport.gridOriginOffsetX;
						
			m_legacyNormalizationFactor = normFactorX;
		}
	}
	
	/// <summary>
	/// The setter ignores its value, so the factor can change only through legacyNormalizeIfMust.
	/// </summary>
	private float legacyNormalizationFactor {
		get {
			return m_legacyNormalizationFactor;
		} set {
			// no-op
		}
	}
	
	/// <summary>
	/// Returns null for a null meta. Otherwise it returns a [kLinesNum, kRowsNum] array indexed [y,
	/// x], in which cells without a usable mapping or resource stay null. preview is passed on to
	/// each Brick.
	/// </summary>
	private Brick[,] buildBricksForLevelMeta(LevelMeta levelMeta, GameObject where, bool preview = false) {
		if (null == levelMeta) {
			return null;
		}
		
		legacyNormalizeIfMust();
		
		Brick[,] bricks = new Brick[LevelMeta.kLinesNum,LevelMeta.kRowsNum];
		LevelMeta.BrickMappingNode[,] mapping = levelMeta.bricksMapping;
		
		// The green core resource is requested only when the level asks for it. It then replaces
		// the normal resource for every core brick.
		PrefabManager.BrickResource customCoreBrickRes = levelMeta.usesGreenCoreBrick ? PrefabManager.sharedManager.coreBrickResourceForCoreBrickId(-1)  : null;
		
		Vector2 brickPos = m_brickOriginPos;
		
		bool coreBrickAdded = false;
		
		int _y = 0;
		while (_y < LevelMeta.kLinesNum) {
			// brickPos.x advances in the loop iterator, which also runs on continue. Skipped cells
			// therefore still keep the following columns aligned.
			for (int _x = 0; _x < LevelMeta.kRowsNum; brickPos.x += (m_brickSize.x + m_brickSpacing.x), _x++) {
				bricks[_y,_x] = null;
				LevelMeta.BrickMappingNode brickMapNode = mapping[_y, _x];
				if (null != brickMapNode) {
					BrickMeta brickMeta = Session.sharedSession.brickMetaWithBrickId(brickMapNode.usedBrickId);
					if (null != brickMeta) {
						// An upgrade index at or past the end of upgradeLevels falls back to the
						// first level.
						int levelIndex = (brickMapNode.usedBrickUpgradeLevelIndex >= brickMeta.upgradeLevels.Length) ? 0 : brickMapNode.usedBrickUpgradeLevelIndex;
						BrickUpgradeLevelMeta upgradeLevelMeta = brickMeta.upgradeLevels[levelIndex];
						PrefabManager.BrickResource brickRes = (brickMeta.core && null != customCoreBrickRes) ? customCoreBrickRes : PrefabManager.sharedManager.brickResourceForBrickMeta(brickMeta);
					    if (brickMeta.core) {
							// Only the first core brick in row-major order is placed. Any later
							// core cell stays null.
							if (coreBrickAdded) {
								continue;
							}
							if (null != customCoreBrickRes) {
								brickRes = customCoreBrickRes;
							}
							// Falls back to core brick resource 0 when neither the green nor the
							// meta resource exists. Non-core bricks fall back to brick resource 0.
							if (null == brickRes) {
								brickRes = PrefabManager.sharedManager.coreBrickResourceForCoreBrickId(0);
							}
							coreBrickAdded = true;
						} else if (null == brickRes) {
							brickRes = PrefabManager.sharedManager.brickResourceForBrickId(0);
						}
						if (null != brickRes) {
					    	GameObject brick = Instantiate(brickRes.brickPrefab) as GameObject;
					    	brick.name = brickRes.brickPrefab.name + "[" + _y+" , " + _x + "]";
					    	brick.transform.parent = where.transform;
							brick.transform.localScale = brickRes.brickPrefab.transform.localScale * legacyNormalizationFactor;
					    	// Core bricks are shifted right by half a column step and down by
					    	// about one line step from their cell corner. With unscaled defaults
					    	// the x shift is 0.5 * (109 + 10) = 59.5 layout units, which becomes
					    	// 0.595 local units.
					    	float normalRect = brickMeta.core ? 0.5f *(m_brickSize.x + m_brickSpacing.x) : 0.0f;
							float normalRect2 = brickMeta.core ? -1f * (m_brickSize.y + m_brickSpacing.x) : 0.0f;
							brick.transform.localPosition = new Vector3((normalRect+brickPos.x)/100,(normalRect2+brickPos.y)/100,-80);						
							Helper.setGameObjectLayer(brick,"Bricks",true);
							Brick brickCompo = brick.GetComponent<Brick>();
							brickCompo.brickMeta = brickMeta;
							brickCompo.brickUpgradeLevelMeta = upgradeLevelMeta;
							brickCompo.brickAppereance = brickRes.getBrickAppereance(brickMeta, upgradeLevelMeta, Session.sharedSession.globalSettings.stdBrickAppereance);
							brickCompo.isInPreviewMode = preview;
							brickCompo.x = _x;
							brickCompo.y = _y;
							bricks[_y,_x] = brickCompo;
						}
					}
				}
			}
			brickPos.x = m_brickOriginPos.x;
			brickPos.y -= (m_brickSize.y + m_brickSpacing.y);
			_y++;
		}
	    
		return bricks;
	}
	
	
	private GameObject buildGameBackground(string backgroundName, GameObject where) {
		// A null or empty name loads the default background. The background is placed at the local
		// origin with z -60.
		GameObject background = Helper.loadGameElement(string.IsNullOrEmpty(backgroundName) ? "default_game_background" : backgroundName, where, 0.0f);
		background.transform.localPosition = new Vector3(0f,0f,-60f);
		Helper.setGameObjectLayer(background,"Level",true);
		return background;
	}
	
	public Level buildLevelWithVictimUserMetaData(UserMeta userMeta, int paddleId = -1) {
		// A victim without a base level uses the session default meta. The victim is passed on as
		// the level's online victim.
		LevelMeta levelMeta = (null != userMeta.baseLevelMeta) ? userMeta.baseLevelMeta : Session.sharedSession.defaultBaseMeta;
		return buildLevelWithMetaData(levelMeta, paddleId, userMeta);
	}
	
	/// <summary>
	/// Builds only the victim's bricks (preview mode) under a new container and hands each to
	/// flattenMap; levelSize is the brick grid's size in world units. The caller destroys the
	/// returned container.
	/// </summary>
	public GameObject buildPreviewLevelWithVictimUserMetaData(UserMeta userMeta, FLATTEN_MAP flattenMap, out Vector2 levelSize) {
		LevelMeta levelMeta = (null != userMeta.baseLevelMeta) ? userMeta.baseLevelMeta : Session.sharedSession.defaultBaseMeta;
		
		GameObject previewGo = new GameObject("preview_level");
		previewGo.transform.parent = transform;
		previewGo.transform.localScale = Vector3.one;
		previewGo.transform.localPosition = Vector3.zero;
		
		Brick[,] bricks = buildBricksForLevelMeta(levelMeta, previewGo, true);
		// foreach walks the 2D array in row-major order and skips empty cells.
		foreach (Brick brick in bricks) {
			if (null != brick) {
				flattenMap(brick);
			}
		}
		
		// Pixels to world units, as the brick positions: columns along x, lines along y.
		levelSize = new Vector2(LevelMeta.kRowsNum * (m_brickSize.x + m_brickSpacing.x) - m_brickSpacing.x,
		                        LevelMeta.kLinesNum * (m_brickSize.y + m_brickSpacing.y) - m_brickSpacing.y) / 100;
		return previewGo;
	}
	
	public Level buildLevelWithMetaData(LevelMeta levelMeta, int paddleId = -1, UserMeta onlineVictimUserMeta = null) {
		
		// levelMeta is dereferenced here, before buildBricksForLevelMeta's null check could
		// return.
		GameObject levelGo = new GameObject("Chapter: " + levelMeta.idChapter + " level: " + levelMeta.level + " name: " + levelMeta.name);
		
		Level level = levelGo.AddComponent<Level>();
		levelGo.transform.parent = transform;
		levelGo.transform.localScale = Vector3.one;
		levelGo.transform.localPosition = Vector3.zero;
		
		Brick[,] bricks = buildBricksForLevelMeta(levelMeta, levelGo);
		
		level.levelMeta = levelMeta;
		
		LevelMeta.BallToUseNode[] ballsToUse = levelMeta.ballsToUse;
		if (null != ballsToUse) {
			foreach (LevelMeta.BallToUseNode ballToUse in ballsToUse) {
				
				BallMeta ball = Session.sharedSession.ballMetaWithBallId(ballToUse.usedBallId);
				if (null != ball) {
					PrefabManager.BallResource ballRes = PrefabManager.sharedManager.ballResourceForBallMeta(ball);
					// Ball entries with no available balls are skipped. Missing save data is
					// created, and the upgrade index is clamped to the last defined level.
					if (ballToUse.availableBallsNum > 0) {
						SaveGame.ball_t ballData = Session.sharedSession.saveGame.ballData(ball.id);
						if (null == ballData) {
							ballData = Session.sharedSession.saveGame.newBallData(ball.id);
						}
						level.addBallToSet(ballRes, ball, ball.upgradeLevels[Mathf.Min(ballData.upgradeLevelIndex,ball.upgradeLevels.Length-1)] , ballToUse.availableBallsNum);
					}
				}
			}
		}
		// The victim is set before the bricks, whose setter counts the star maximum with it.
		level.onlineVictimUserMeta = onlineVictimUserMeta;
		level.bricks = bricks;
		
		
		// paddleId is passed through unchanged, including the default -1.
		PrefabManager.PaddleResource paddleRes = PrefabManager.sharedManager.paddleResourceForPaddleId(paddleId);
		GameObject paddle = Instantiate(paddleRes.paddlePrefab) as GameObject;
		
		paddle.transform.parent = levelGo.transform;
		paddle.transform.localScale = paddleRes.paddlePrefab.transform.localScale;		
		
		PaddleMeta paddleMeta = Session.sharedSession.paddleMetaWithPaddleId(paddleRes.paddleMetaId);
		SaveGame.paddle_t paddleData = Session.sharedSession.saveGame.paddleData(paddleMeta.id);
		if (null == paddleData) {
			// Creates paddle save data when none exists yet. The upgrade index is then clamped
			// like the balls' index.
			paddleData = Session.sharedSession.saveGame.newPaddleData(paddleMeta.id);
		}
		Paddle paddleCompo = paddle.GetComponent<Paddle>();
		paddleCompo.paddleMeta = paddleMeta;
		paddleCompo.paddleUpgradeLevelMeta = paddleMeta.upgradeLevels[Mathf.Min(paddleData.upgradeLevelIndex,paddleMeta.upgradeLevels.Length-1)];
		level.paddle = paddleCompo;
		
		Helper.setGameObjectLayer(paddle,"Paddles",true);
		
		buildGameBackground(levelMeta.backgroundName, levelGo);
		// Marks the save as dirty, since ball or paddle entries may have been created above.
		Session.sharedSession.saveGame.isDirty = true;
		return level;
	}
	
	private GridChunk[,] buildGrid(int height, int width, GameObject where) {
		
		legacyNormalizeIfMust();
		
		GridChunk[,] chunks = new GridChunk[LevelMeta.kLinesNum,LevelMeta.kRowsNum];
		GameObject gridContainer = new GameObject("bricks_grid");
		gridContainer.transform.parent = where.transform;
		gridContainer.transform.localScale = Vector3.one;
		gridContainer.transform.localPosition = Vector3.zero;
		
		GameObject chunkPrefab = PrefabManager.sharedManager.gridChunkPrefab;
		Vector2 chunkPos = m_gridOriginPos;
		
		int _y = 0;
		while (_y < LevelMeta.kLinesNum) {
			int _x = 0;
			while (_x < LevelMeta.kRowsNum) {
				chunks[_y,_x] = null;
				GameObject chunk = Instantiate(chunkPrefab) as GameObject;
				chunk.name = "grid[" + _y+" , " + _x + "]";
				chunk.transform.parent = gridContainer.transform;
				chunk.transform.localScale = chunkPrefab.transform.localScale * legacyNormalizationFactor;
				chunk.transform.localPosition = new Vector3(chunkPos.x/100,chunkPos.y/100,-70f);
				GridChunk chunkCompo = chunk.GetComponent<GridChunk>();
				chunkCompo.x = _x;
				chunkCompo.y = _y;
				chunkCompo.size = m_gridChunkSize;
				chunkCompo.isLocked = _y >= height;
				chunkCompo.isFilled = false;
				chunks[_y,_x] = chunkCompo;
				chunkPos.x += (m_gridChunkSize.x + m_gridChunkSpacing.x);
		    	_x++;
			}
			chunkPos.x = m_gridOriginPos.x;
			chunkPos.y -= (m_gridChunkSize.y + m_gridChunkSpacing.y);
			_y++;
		}
		return chunks;
	}
	
	private void computeGridSize(Brick[,] bricks, out int height, out int width) {
		// height starts at 4 and only ever grows, and width is always kRowsNum.
		height = 4; width = LevelMeta.kRowsNum;
		
		for (int _y=0; _y < LevelMeta.kLinesNum; ++_y) {
			for (int _x=0; _x < LevelMeta.kRowsNum; ++_x) {
				Brick brick = bricks[_y,_x];
				if (null != brick && brick.brickMeta.core) {
					height = Mathf.Max(height, brick.brickUpgradeLevelMeta.gridHeight);
					// break exits only the inner loop, so every line is scanned. Since at most one
					// core brick is placed, at most one brick can raise the height.
					break;
				}
			}
		}
	}
	
	public LevelEditor buildLevelEditorWithMetaData(LevelMeta levelMeta) {
		
		// Changes the caller's meta, so every core brick in the editor uses the green resource.
		levelMeta.usesGreenCoreBrick = true;
		
		GameObject levelEditorGo = new GameObject("level_editor");
		
		LevelEditor editor = levelEditorGo.AddComponent<LevelEditor>();
		levelEditorGo.transform.parent = transform;
		levelEditorGo.transform.localScale = Vector3.one;
		levelEditorGo.transform.localPosition = Vector3.zero;
		
		Brick[,] bricks = buildBricksForLevelMeta(levelMeta, levelEditorGo);
		
	
		int height, width;
		// The grid height depends on the core brick's upgrade level, so the bricks must be built
		// before the grid.
		computeGridSize(bricks, out height, out width);
		GridChunk[,] grid = buildGrid(height, width, levelEditorGo);
		
		if (iPhoneXSupport.isActive) {
			buildGameBackground("default_game_background_level_editor_aX", levelEditorGo);
		} else {
			buildGameBackground(levelMeta.backgroundName, levelEditorGo);
		}
		//Editor methods
		editor.positionForBrickDelegate = delegate(Brick brick, int _y, int _x) {
			Vector2 brickPos = m_brickOriginPos;
			for (int y = 0; y < LevelMeta.kLinesNum; ++y) {
				for (int x = 0; x < LevelMeta.kRowsNum; ++x) {
					if (y == _y && x == _x) {
						float normalRect = brick.brickMeta.core ? 0.5f * (m_brickSize.x + m_brickSpacing.x) : 0.0f;
						float normalRect2 = brick.brickMeta.core ? -1f * (m_brickSize.y + m_brickSpacing.x) : 0.0f;
						return new Vector3((normalRect+brickPos.x)/100f,(normalRect2+brickPos.y)/100f, brick.brickMeta.core ? -100f : -80f);
					}
					brickPos.x += (m_brickSize.x + m_brickSpacing.x);
				}
				brickPos.x = m_brickOriginPos.x;
				brickPos.y -= (m_brickSize.y + m_brickSpacing.y);
			}
			return brick.transform.localPosition;
		};
					
		// Returns the existing BrickBuildTime child. A new one is created only when required is
		// true, so the result may be null.
		editor.brickBuildTimeForBrickDelegate = delegate(Brick brick, bool required) {
			BrickBuildTime brickTimeCompo = brick.GetComponentInChildren<BrickBuildTime>();
			if (null == brickTimeCompo && required) {
				GameObject brickTime = Instantiate(PrefabManager.sharedManager.brickBuildTimePrefab) as GameObject;
				brickTime.transform.SetParent(brick.transform);
				// For core bricks the timer is raised by half a brick height, converted to local
				// units.
				brickTime.transform.localPosition = new Vector3(0,brick.brickMeta.core ? 0.5f*m_brickSize.y/100 : 0.0f,-5);
				brickTime.transform.localScale = new Vector3(0.01f,0.01f,1);
				brickTimeCompo = brickTime.GetComponent<BrickBuildTime>();
				brickTimeCompo.brick = brick;				
			}
			return brickTimeCompo;
		};
		
		editor.coreBrickValidationGridDelegate = delegate(Brick brick) {
			GameObject vMap = new GameObject("core_validation_grid");
			vMap.transform.parent = brick.transform;
			// The brick's own scale already includes the normalization factor. Dividing by it here
			// cancels that, and the chunks below apply the factor again.
			vMap.transform.localScale = Vector3.one / legacyNormalizationFactor;
			vMap.transform.localPosition = new Vector3(0,0,2);
			GridChunk[,] vChunk = new GridChunk[2,2];
			GameObject chunkPrefab = PrefabManager.sharedManager.gridChunkPrefab;
						
			for (int _y=0; _y < 2; ++_y) {
				for (int _x=0; _x < 2; ++_x) {
					GameObject chunk = Instantiate(chunkPrefab) as GameObject;
					chunk.name = "vGrid["+_y+" , " + _x + "]";
					chunk.transform.parent = vMap.transform;
					chunk.transform.localScale = chunkPrefab.transform.localScale * legacyNormalizationFactor;
					// Traced per index: x0 sits at -0.5 * width, x1 at 0.5 * width + spacing.x; y0
					// sits one chunk height up, y1 at -spacing.y. All values are in layout units /
					// 100.
					chunk.transform.localPosition = new Vector3(((_x-0.5f)*m_gridChunkSize.x+_x*m_gridChunkSpacing.x)/100,((1-_y)*m_gridChunkSize.y-_y*m_gridChunkSpacing.y)/100,0);
					GridChunk chunkCompo = chunk.GetComponent<GridChunk>();
					chunkCompo.x = _x;
					chunkCompo.y = _y;
					chunkCompo.size = m_gridChunkSize;
					// Every validation chunk starts filled and keeps its default position in the
					// grid.
					chunkCompo.isFilled = true;
					vChunk[_y,_x] = chunkCompo;
				}
			}
			return vChunk;
		};
		
		editor.brickArrowsMoveDelegate = (brick) => {
			GameObject brickArrows = brick.moveArrows;
			// Existing arrows are reused. Otherwise core bricks get the core arrow prefab raised
			// 0.81 on y, and other bricks get the normal prefab at their origin, both on the
			// "Camera Depth 2" layer.
			if (!brickArrows) {
				if (brick.brickMeta.core) {
					GameObject arrows = Instantiate(PrefabManager.sharedManager.coreBrickMoveArrowsPrefab) as GameObject;
					arrows.transform.parent = brick.transform;
					arrows.transform.localPosition = new Vector3(0,0.81f,0);
					brick.moveArrows = arrows;
					Helper.setGameObjectLayer(arrows,"Camera Depth 2",true);
					return arrows;
				} else {
					GameObject arrows = Instantiate(PrefabManager.sharedManager.brickMoveArrowsPrefab) as GameObject;
					arrows.transform.parent = brick.transform;
					arrows.transform.localPosition = Vector3.zero;
					brick.moveArrows = arrows;
					Helper.setGameObjectLayer(arrows,"Camera Depth 2",true);
					return arrows;
				}
			}
			return brickArrows;
		};
		
		// The editor receives bricks and grid only after all delegates are set.
		editor.bricks = bricks;
		editor.grid = grid;
		
		return editor;
	}
	
}
