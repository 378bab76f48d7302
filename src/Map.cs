/*
 * Shows the chapter map as a scrolling one-section table of chapter pages and keeps one static
 * instance, which the static helpers create, rebuild, hide or destroy together with the shared map
 * HUD. Start refreshes progress from MapInfo, sets the table's scroll limits and first row, and
 * registers this object as the table's delegate. Taps arrive two ways: as a notification from the
 * player marker, or through the table's cell-selection callback. Both check the input blockers,
 * the HUD loading state, the blocked-level popup and the lives popup, then fade into the level
 * builder and destroy the map. Scrolling picks a main theme track from the current offset.
 */
using System;
using UnityEngine;

public class Map : MonoBehaviour, ITableViewDelegate, ITableViewCellSelectionDelegate, ITableViewScrollDelegate
{
	/// <summary>
	/// The one live map, set by openSharedMap or reopenSharedMap. It is cleared by
	/// destroySharedMap, or by OnDestroy when that instance is destroyed.
	/// </summary>
	public static Map				sharedMap					= null;

    [SerializeField] private GameObject m_mapLevelRes       = null;
	[SerializeField] private GameObject m_mapLevelResFuture	= null;
    [SerializeField] private GameObject	m_mapUserRes	    = null;
    [SerializeField] private GameObject m_mapBlockerRes     = null;

    /// <summary>
    /// Circular areas where taps are ignored, tested by canTapAtPos.
    /// </summary>
    [SerializeField] private CircleCollider2D[]     m_inputBlockers     = new CircleCollider2D[0];
    
    private UITableView		    m_tableView		    = null;

	/// <summary>
	/// Caps the row count: the table shows at most this many chapters, even when MapInfo holds
	/// more.
	/// </summary>
	private const int		    kMinimumPagesNum	= 9;

    public static Map openSharedMap() 
    {
        // The prefab is loaded only on the first call, at 1/100 scale. Later calls reactivate the
        // same object.
        if( null == sharedMap )
        {
			sharedMap = Helper.loadGameObject( "Map/map", null, Vector3.zero, Vector3.one / 100f ).GetComponent< Map >();
        }    

        HudMap2.openSharedHudMap();
        // The HUD opens hidden here; Start and Update show it whenever MainMenu2.sharedMenu is
        // null.
        HudMap2.activateSharedHudMap( false );

        sharedMap.gameObject.SetActive( true );

        PopupChallengeFriends2.activateSharedPopup( true );

        return sharedMap;
    }

    public static void reopenSharedMap()
    {
        // Does nothing when no map is open. Otherwise it replaces the map with a fresh copy, so
        // Start runs again and rebuilds the pages from refreshed progress.
        if ( null != sharedMap )
        {
            // Destroy takes effect later in the frame, so the old object's OnDestroy runs after
            // sharedMap already points to the new map. The identity check in OnDestroy keeps that
            // new reference intact.
            Destroy( sharedMap.gameObject );

            sharedMap                   = null;

            sharedMap = Helper.loadGameObject("Map/map", null, Vector3.zero, Vector3.one / 100f).GetComponent<Map>();

            HudMap2.refreshSharedHudMapExt();
        }
    }

    public static void activateSharedMap( bool flag )
    {
		if ( null != sharedMap )
        {
			sharedMap.gameObject.SetActive( flag );
        }        
    }

    public static void destroySharedMap()
    {
        if ( null != sharedMap )
        {
            HudMap2.destroySharedHudMap();

            Destroy( sharedMap.gameObject );

            sharedMap                   = null;
        }
    }

    //*********************************************************************************************
    //
    // MonoBehaviour callbacks
    //
    //*********************************************************************************************

	// Use this for initialization
	void Start ()
    {
        // The templates are hidden so they never show on their own. MapPage enables each clone it
        // makes from them.
        m_mapLevelRes.SetActive( false );
		m_mapLevelResFuture.SetActive ( false );
        m_mapUserRes.SetActive( false );
        m_mapBlockerRes.SetActive(false);

        // Must run before the table is queried: numberOfRowsInSection reads chaptersInfo, which
        // refresh builds on its first call.
        MapInfo.LevelInfo       lastPlayableLevelInfo  = MapInfo.sharedMapInfo.refresh();

        UITableView tableView = GetComponentInChildren< UITableView >();
        if ( iPhoneXSupport.isActive )
        {
            tableView.transform.localScale = new Vector3( 0.86f, 0.86f, 1f );
            // Dividing by the 0.86 scale keeps the visible size in the table's local units, e.g.
            // 10 becomes about 11.63.
            tableView.tableViewVisibileSize /= tableView.transform.localScale.y;
        }

        tableView.contentOffsetMinLimith   = 0f;
        // Maximum offset is total content height minus the visible size. With 9 rows of 2048 each,
        // that is 18432 minus the visible size.
        tableView.contentOffsetMaxLimith   = numberOfRowsInSection( tableView, 0 ) * heightOrWidthForRow( tableView, 0, 0 ) - tableView.tableViewVisibileSize;
        
        // Rows run in reverse chapter order, as createCell maps them, so chapter position c sits
        // at row rows - c - 1. For example, 9 rows and index 2 gives row 6.
        tableView.initialPath       = new int[2] { 0, (numberOfRowsInSection( tableView, 0 ) - lastPlayableLevelInfo.chapterInfoRef.chapterMeta.index - 1) };
        tableView.tableViewDelegate = this;
        tableView.tableViewScrollDelegate = this;
        tableView.tableViewCellSelectionDelegate = this;

        m_tableView = tableView;

        HudMap2.activateSharedHudMap(MainMenu2.sharedMenu == null);

        // The sender is the tapped MapUser. OnDestroy removes this observer.
        NotificationCenter.defaultCenter.addObserver( this, "MapUser.kTappedNotification", delegate (Notification aNotification) {
            if (  HudMap2.sharedHudMap && HudMap2.sharedHudMap.isLoadingMyBase )
            {
                return;
            }

            MapUser         user        = (MapUser)aNotification.sender;

            Vector2         localpos    = user.transform.position;

            // The marker's world position is tested against the input blockers.
            if (!canTapAtPos(localpos))
            {
                return;
            }

            MapLevel        mapLevel    = user.indicatedLevel;
            if ( !mapLevel )
            {
                return;
            }

            // A blocked level opens the popup with the XP it needs instead of starting.
            if (mapLevel.levelInfo.needsBlockIndicator)
            {
                PopupNotEnoughStarsToPlayLevel2.open( (int)mapLevel.levelInfo.levelMeta.xpNeeded );
                return;
            }   

            // Returns true when it opened the lives popup, in which case the level does not start.
            if ( PopupBuyLifes2.openSharedPopupIfMust() )
            {
                return;
            }

            // The level is built inside the fade callback, and the map is destroyed right after.
            FadeTransition.begin(delegate 
                {
                    LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData( mapLevel.levelInfo.levelMeta, -1 );
                    destroySharedMap();
                },
                null);

        });

    }
	
    /// <summary>
    /// Compares squared world distance against the collider radius divided by 100, the factor the
    /// map prefab is scaled by in openSharedMap. For example, radius 50 blocks taps with distSq up
    /// to 0.25. Returns true when there are no blockers.
    /// </summary>
    private bool    canTapAtPos( Vector2 pos )
    {
        foreach( CircleCollider2D inputBlocker in m_inputBlockers )
        {
            float   distSq  = ( ((Vector2)inputBlocker.transform.position) - pos ).sqrMagnitude;
            float   radius  = inputBlocker.radius / 100f;

            if ( distSq <= radius * radius )
            {
                return false;
            }
        }

        return true;
    }

    
	// Update is called once per frame
	void Update () 
    {
        // HUD visibility is re-evaluated every frame, so closing the main menu shows it.
        HudMap2.activateSharedHudMap(MainMenu2.sharedMenu == null);

        if ( null == MainMenu2.sharedMenu 
             && !FadeTransition.sharedTransition.isRunning 
             && !TutorialManager.sharedManager.isHavingRunningTutorial )
        {
            // The back key works only with no menu, fade or running tutorial. It sends the Android
            // activity to the background through UnityPlayer.currentActivity.moveTaskToBack(true).
            if ( Input.GetKeyUp( KeyCode.Escape ) )
            {
                AndroidJavaClass    unity    = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject   activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                activity.Call<bool>("moveTaskToBack", true);
            }
        }
	}

    protected void OnDestroy()
    {
        NotificationCenter.defaultCenter.removeObserver( this );
        // Clears the static only if it still refers to this instance; see reopenSharedMap.
        if ( (this as Map) == sharedMap )
        {
            sharedMap = null;
        }
    }

    private int     mainSoundIndex()
    {
        if ( null != m_tableView )
        {
            // Whole pages scrolled, offset / (rowHeight - 100) truncated, are grouped by 3 and
            // counted back from the last song. For example, 3 songs, row height 2048 and offset
            // 6000 give 6000 / 1948 = 3, then 3 / 3 = 1, so song 2 - 1 = 1. The method returns 0
            // in every case.
            int songIndex = ( Music.sharedInstance.mainThemeSongsNum - 1 ) - ( (int)( (float)m_tableView.contentOffset / (-100 + heightOrWidthForRow(m_tableView, 0, 0) ) ) / 3 );
            Music.sharedInstance.playMainThemeSound( songIndex  );
        }

        return 0;
    }

    //*********************************************************************************************
    //
    // TableView callbacks
    //
    //*********************************************************************************************

    public void tableViewDidStartScroll(UITableView tableView)
    {

    }

    public void tableViewDidOffsetScroll(UITableView tableView, float offset)
    {
		// Each offset change re-selects the main theme track.
		mainSoundIndex ();
    }

    public void tableViewDidEndScroll(UITableView tableView)
    {
    }

    public int numberOfSections(UITableView tableView)
    {
        return 1;
    }
    
    public int numberOfRowsInSection(UITableView tableView, int section)
    {
        // Reads chaptersInfo, so MapInfo.refresh must have run first.
        int             num     = Mathf.Min( kMinimumPagesNum, MapInfo.sharedMapInfo.chaptersInfo.Length );

        return num;
    }

    public float heightOrWidthForRow(UITableView tableView, int section, int row)
	{
		
		// Every row has the same height: 1024 * 2 = 2048.
		float			result	= MapPage.kPageSize.y * MapPage.kCorectureScale.y;

		return result;
    }

    public UITableViewCell createCell(UITableView tableView, int section, int row)
    {
		MapCell			cell	= (MapCell)tableView.dequeReusableCellWithReuseIdentifier( "map_cell_prototype", section, row );

		// Row 0 is the last chapter shown. With 9 rows, row 0 gives index 9 (chaptersInfo[8]) and
		// row 8 gives index 1. The index also picks the page prefab.
		int				index	= numberOfRowsInSection( tableView, section ) - row;

		bool			available = cell.setup( MapInfo.sharedMapInfo.chaptersInfo[ index - 1 ], index, m_mapLevelRes, m_mapLevelResFuture, m_mapUserRes, m_mapBlockerRes );
		if ( available )
		{
			// When the page holds the player marker, the minimum offset becomes 768 * 2.5 * row,
			// e.g. 11520 for row 6, and never less than 0.
			tableView.contentOffsetMin = Mathf.Max(MapPage.kPageSize.x*2.5f * row,0);
		}

		return cell;
    }

    public void didSelectCell(UITableView tableView, UITableViewCell cell, int section, int row, Vector2 pos)
    {
        MapPage     page    = ((MapCell)cell).mapPage;
        if ( !page )
        {
            return;
        }

        // Taps are ignored while the base is loading or a tutorial runs.
        if ( (HudMap2.sharedHudMap && HudMap2.sharedHudMap.isLoadingMyBase ) || TutorialManager.sharedManager.isHavingRunningTutorialExt )
        {
            return;
        }

        if ( !canTapAtPos( pos ) )
        {
            return; 
        }

        MapLevel[]  mapLevels       = ((MapCell)cell).mapPage.mapLevels;

        // Finds the level nearest the tap by squared world distance; on a tie, the first level
        // found wins.
        float       closestDistSq   = float.MaxValue;
        MapLevel    closestMapLevel = null;
        foreach ( MapLevel mapLevel in mapLevels )
        {
            float   distSq  = ( ((Vector2)mapLevel.transform.position) - pos ).sqrMagnitude;

            if ( distSq < closestDistSq )
            {
                closestDistSq   = distSq;
                closestMapLevel = mapLevel;

            }
        }

        if ( closestMapLevel )
        {
            // The tap can clear the block flag if the level is playable and the session no longer
            // blocks it.
            MapInfo.sharedMapInfo.unblockLevelIfIsPlayableAndIsPossible( closestMapLevel.levelInfo );
        }

        if ( closestMapLevel && ( closestMapLevel.levelInfo.isPlayable || closestMapLevel.levelInfo.needsBlockIndicator ) )
        {
            // The tap must land within 1.8 world units of the level, since 1.8² = 3.24.
            if ( closestDistSq < 3.24f )
            {
                if ( closestMapLevel.levelInfo.needsBlockIndicator )
                {
                    PopupNotEnoughStarsToPlayLevel2.open( (int)closestMapLevel.levelInfo.levelMeta.xpNeeded );
                    return;
                }

                if ( PopupBuyLifes2.openSharedPopupIfMust() )
                {
                    return;
                }

                FadeTransition.begin(delegate 
                    {
                        LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData( closestMapLevel.levelInfo.levelMeta );
                        destroySharedMap();
                    },
                    null);
            }
        }
    }

    //*********************************************************************************************
    //
    // Tutorial
    //
    //*********************************************************************************************

    public void setupTutorial()
    {
        // A true result means the UnlockMap tutorial is showing, so nothing else starts. Its end
        // opens the upgrades popup.
        if (TutorialManager.sharedManager.showTutorial(Tutorial.Type.UnlockMap, 

            delegate ( TutorialRunner sender ) {

                sender.end( true, delegate ( TutorialRunner dummy) {
                    
                    PopupUpgrades2.openSharedPopup( myBaseUnlocked: false );

                });

        }, null, default(Vector3)))
        {
            return;
        }

        // The UnlockMyBase tutorial runs only if it is not completed and the base is unlocked. Its
        // end sends the HUD to the base.
        if ( TutorialManager.sharedManager.isTutorialCompleted( Tutorial.Type.UnlockMyBase ) )
        {
            return;
        }

        if ( !Session.sharedSession.isMyBaseUnlocked() )
        {
            return;
        }

        TutorialManager.sharedManager.showTutorial(Tutorial.Type.UnlockMyBase, 
            
            delegate ( TutorialRunner sender ) {
                
                sender.end( true, delegate ( TutorialRunner dummy) {

                    HudMap2.sharedHudMap.gotoMyBase();

                } );

        }, null, default(Vector3));
    }

}
