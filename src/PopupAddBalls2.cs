/*
 * Builds the ball-selection step that comes before a multiplayer attack: init gives each
 * AddBallCell2 child a ball from the session's list and a per-ball cap taken from the core brick's
 * current upgrade level. Cells report changes through kCostsChangedNotification, which re-tallies
 * their silver costs and enables play only when the sum is positive. startGame checks that at
 * least one ball was added, charges silver or opens the not-enough-silver popup, then reports each
 * chosen ball to insertBallObserver and calls completionBlock with true. Backing out calls
 * completionBlock with false instead. One instance is kept in sharedPopup until it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PopupAddBalls2 : Popup2
{
	public static PopupAddBalls2	sharedPopup							= null;
	public		 COMPLETION_BLOCK	completionBlock						{ get { return m_completionBlock;					} set { m_completionBlock = value;					} }
	public		 INSERT_BALL_OBSERVER	insertBallObserver				{ get { return m_insertBallObserver;				} set { m_insertBallObserver = value;				} }
	
	
	public delegate void COMPLETION_BLOCK(PopupAddBalls2 sender, bool accepted);
	public delegate void INSERT_BALL_OBSERVER(PopupAddBalls2 sender, PrefabManager.BallResource ballResource, BallMeta ballMeta, BallUpgradeLevelMeta ballUpgradeLevelMeta, int count);
	
	
	private COMPLETION_BLOCK			m_completionBlock					= null;
	private INSERT_BALL_OBSERVER		m_insertBallObserver				= null;
	
	[SerializeField()] private UIButtonNative		m_playButton			= null;
	[SerializeField()] private Text					m_silverLabel			= null;
	[SerializeField()] private Text					m_gemsLabel				= null;
	
	[SerializeField()] private RectTransform		m_ballsParentT			= null;
	private AddBallCell2[]							m_visibleCells			= null;
	
	
	public static PopupAddBalls2 openSharedPopup(UserMeta userMeta)
	{
		if(null == sharedPopup)
		{
			PopupAddBalls2 popup	= Helper.loadNativeUIElement("PopupAddBalls2").GetComponent<PopupAddBalls2>();
			sharedPopup = popup;
		}

		return sharedPopup;
	}

	
	protected override string metricsTrackerGroup()
	{
		return "Popup Add Balls Multiplayer";
	}
	
	protected override void init()
	{
		base.init();

		// Base levels count from 1; the index is capped at the last defined level, so base level 7
		// with 5 defined levels gives index min(6, 4) = 4.
		int upgradeLevelIndex = Session.sharedSession.myBaseUpgradeLevel - 1;
		BrickMeta brickMeta = Session.sharedSession.coreBrickMeta;
		BrickUpgradeLevelMeta brickUpgradeLevelMeta = brickMeta.upgradeLevels[Mathf.Min(upgradeLevelIndex, brickMeta.upgradeLevels.Length - 1)];

		Dictionary maxBallsCountForEachBallId = brickUpgradeLevelMeta.allowedMultiplayerBallsNum;

		m_playButton.trigger = delegate(UIButtonNative sender) { startGame(); };

		m_visibleCells = m_ballsParentT.GetComponentsInChildren<AddBallCell2>();
		// Only as many cells are filled as both lists allow; extra cells keep their prefab state
		// and extra balls get no cell.
		for(int i=0; i<Mathf.Min(Session.sharedSession.allBallsMeta.Length, m_visibleCells.Length); ++i)
		{
			AddBallCell2 cell		= m_visibleCells[i];
			BallMeta ballMeta		= Session.sharedSession.allBallsMeta[i];

			if(null != maxBallsCountForEachBallId)
			{
				// A ball id missing from the dictionary gets a cap of 0; a level with no
				// dictionary at all falls back to 2 of each ball.
				cell.maxBallsCount		= maxBallsCountForEachBallId.intValueForKey(ballMeta.id.ToString(), 0);
			}
			else
			{
				cell.maxBallsCount		= 2;
			}
			cell.ballMeta			= ballMeta;
		}

		// Captured so the observer callbacks do nothing once the popup's GameObject is destroyed;
		// destroy also removes the observers.
		GameObject weakSelf = gameObject;

		NotificationCenter.defaultCenter.addObserver(this, "kSessionWillSyncUserStatusNotification", delegate(Notification aNotification)
		                                             {
			if (weakSelf) {
				this.writeAvailableCoinsInfo(true);
			}
		});

		NotificationCenter.defaultCenter.addObserver(this, "kCostsChangedNotification", delegate(Notification aNotification)
		                                             {
			if (weakSelf) {
				AddBallCell2 cell = (AddBallCell2)aNotification.sender;
				// The cell sends itself as sender and uses "added" to tell an addition from a
				// removal for tracking.
				bool added = aNotification.userInfo.boolValueForKey("added", false);
				if (added) {
					this.trackEvent("ballAdded", cell.ballMeta.name);
				} else {
					this.trackEvent("ballRemoved", cell.ballMeta.name);
				}

				this.writeAvailableCoinsInfo(true);
			}
		});

		// Called without totals, so play stays disabled until a cell reports a cost change.
		writeAvailableCoinsInfo();
	}

	private void writeAvailableCoinsInfo(bool includeTotalCosts = false)
	{
		UserStatusMeta status		= Session.sharedSession.userStatus;

		m_silverLabel.text			= Helper.formatNumber(status.silver);
		m_gemsLabel.text			= Helper.formatNumber(status.gold);

		m_silverLabel.color			= Color.white;
		m_gemsLabel.color			= Color.white;

		float totalCost				= 0;

		if(includeTotalCosts && null != m_visibleCells && m_visibleCells.Length > 0)
		{
			for(int i=0; i<m_visibleCells.Length; ++i)
			{
				AddBallCell2 cell	= m_visibleCells[i];
				totalCost			+= cell.totalSilverCost;
			}
		}

		// A selection that costs nothing keeps play disabled, for example every cell totalling 0
		// silver.
		m_playButton.userInteractionEnabled = totalCost > 0;
	}
	
	public void startGame()
	{
		if(null == m_visibleCells)
		{
			return;
		}

		// Determine if the player added at least 1 ball

		bool addedAtLeast1Ball = false;
		for(int i=0; i<m_visibleCells.Length; ++i)
		{
			AddBallCell2 cell = m_visibleCells[i];
			if(cell.ballsCount > 0)
			{
				addedAtLeast1Ball = true;
				break;
			}
		}

		if(!addedAtLeast1Ball)
		{
			return;
		}

		float costSilver			= 0;
		
		for(int i=0; i<m_visibleCells.Length; ++i)
		{
			AddBallCell2 cell	= m_visibleCells[i];
			costSilver			+= cell.totalSilverCost;
		}
		
		float ownedSilver = Session.sharedSession.userStatus.silver;
		// When silver runs short, the other popup covers the gap with gems; its callback charges
		// all owned silver plus the spentGold it reports. For example, a cost of 500 with 300
		// owned spends 300 silver and that gold amount, then starts.
		if(costSilver > ownedSilver)
		{
			PopupNotEnoughSilverToUpgrade2.openSharedPopup(costSilver, "totalBallsCostInMultiplayer", delegate(float spentGold) 
			{
				spendResources(ownedSilver, spentGold);

				startGame(m_visibleCells);
			});

			return;
		}

		spendResources(costSilver, 0.0f);

		startGame(m_visibleCells);
	}
	
	public override void onBack()
	{
		// Reports a cancelled selection; once startGame has set completionBlock to null, this call
		// is skipped.
		if(null != completionBlock)
		{
			completionBlock(this, false);
		}
		
		base.onBack();
	}

	protected override void destroy()
	{
		NotificationCenter.defaultCenter.removeObserver(this);

		if(this == sharedPopup)
		{
			sharedPopup = null;
		}
		base.destroy();
	}

	private void startGame(AddBallCell2[] cells)
	{
		// Without both callbacks nothing is reported and the popup stays open, since the close
		// below is never reached.
		if(null == insertBallObserver || null == completionBlock)
		{
			return;
		}

		for(int i=0; i<cells.Length; ++i)
		{
			AddBallCell2 cell		= cells[i];
			if(cell.ballsCount <= 0)
			{
				continue;
			}

			insertBallObserver(this, cell.ballResource, cell.ballMeta, cell.ballUpgradeLevelMeta, cell.ballsCount);
		}

		// Called after every ball is inserted so the receiver sees the full set; cleared so a back
		// press while the popup hides does not report the accepted attack as cancelled.
		completionBlock(this, true);
		completionBlock = null;

		this.trackEvent("play");

		// Calls base.onBack directly, bypassing this class's onBack override.
		base.onBack();
	}

	private void spendResources(float silver, float gems)
	{
		// Built as a change rather than a full status, with the amounts negated: spending 120
		// silver and no gems commits silver -120 and gold 0.
		UserStatusMeta status = new UserStatusMeta();
		status.gold			= -gems;
		status.silver		= -silver;

		Session.sharedSession.commitUserStatusMeta(status, true);
	}
}
