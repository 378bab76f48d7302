/*
 * Shows the core brick of the player's base as an upgrade cell and runs the build timers of every
 * base brick while the cell lives. init snapshots each placed brick from the session's base into a
 * grid of BrickStatus entries, remembers the core one and builds a BrickUpgradable from it. The
 * upgrade button then either finishes a running build with gold or starts the next level's build
 * after an XP check. update counts the timers down, and when the core finishes it refreshes the
 * cell, writes the grid back through applyEdit, saves and posts kBrickUpgradedNotification for
 * other cells.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCoreBrickCell2 : UITableViewCellNative {
	/// <summary>
	/// Posted with this cell as sender whenever the core's level or build state changes.
	/// </summary>
	public const string kBrickUpgradedNotification = "UpgradeCoreBrickCell2.kBrickUpgradedNotification";
	
	[SerializeField] GameObject m_iconGO;
	[SerializeField] Text m_upgradeLabel;
	[SerializeField] Text m_toLevelLabel;
	[SerializeField] Text m_diffLabel;
	[SerializeField] Text m_diffSubtitleLabel;
	[SerializeField] Text m_costLabel;
	[SerializeField] Text m_buildTimeLabel;
	[SerializeField] UIButtonNative m_upgradeButton;
	[SerializeField] Text m_maxUpgradedLabel;
	[SerializeField] UIButtonNative m_watchAdButton;
	
	[SerializeField] RectTransform m_mainTextpannelRT;
	[SerializeField] GameObject m_silverIcon;
	[SerializeField] GameObject m_goldIcon;
	
	BrickUpgradable m_upgradable;
	
	/// <summary>
	/// Holds the icon made by the last assignment so the next one destroys it; otherwise each
	/// refresh would stack another icon under m_iconGO.
	/// </summary>
	GameObject m_iconGOLastChild;
	
#region Accessors
	BrickUpgradable upgradable {
		get { return m_upgradable; }
		set {
			m_upgradable = value;
			
			// delete old icon child
			if (m_iconGOLastChild) {
				Destroy(m_iconGOLastChild);
				m_iconGOLastChild = null;
			}
			
			// create new icon
			m_iconGO.SetActive(true);
			var iconGO = value.iconGameObject(UpgradableIconType.Prev);
			// SetParent with false keeps local values, and scale and position are reset so the
			// icon sits at the holder's origin.
			iconGO.transform.SetParent(m_iconGO.transform, false);
			iconGO.transform.localScale = Vector3.one;
			iconGO.transform.localPosition = Vector3.zero;
			
			Helper.setGameObjectLayer(m_iconGO, "UI");
			
			m_iconGOLastChild = iconGO;
			
			writeInformation();
		}
	}
#endregion
	
#region Private
	/// <summary>
	/// Stores the real time of pausing so update can subtract the whole pause at once after resume;
	/// while m_isPaused is set, update does nothing.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (paused) {
			m_appPauseTime = Time.realtimeSinceStartup;
		}
		
		m_isPaused = paused;
	}
#endregion
	
#region Inherited
	protected override void init() {
		
		// The grid is built only when no upgradable exists yet, so a later init keeps the running
		// snapshot.
		if (null == upgradable) {
			var myBaseMeta = Session.sharedSession.myBaseMeta;
			var brickBuildTime = myBaseMeta.brickBuildTime;
			var bricksMapping = myBaseMeta.editableLevelMeta.bricksMapping;
			
			m_brickStatus = new BrickStatus[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
			for (int i = 0; i < LevelMeta.kLinesNum; ++ i) {
				for (int j = 0; j < LevelMeta.kRowsNum; ++ j) {
					var brickMapping = bricksMapping[i, j];
					if (null == brickMapping) {
						continue;
					}
					
					var brickStatus = new BrickStatus();
					brickStatus.brickMapping = brickMapping;
					brickStatus.brickMeta = Session.sharedSession.brickMetaWithBrickId(brickMapping.usedBrickId);
					brickStatus.brickUpgradeLevelMeta = brickStatus.brickMeta.upgradeLevels[brickMapping.usedBrickUpgradeLevelIndex];
					
					// A running build starts with prevBrickBuildTime at -1, so the first countdown
					// step differs by at least a second and writes the time label; idle bricks get
					// 0 for both.
					if (0f != brickBuildTime[i,j]) {
						brickStatus.brickBuildTime = brickBuildTime[i,j];
						brickStatus.prevBrickBuildTime = -1f;
					} else {
						brickStatus.brickBuildTime = brickStatus.prevBrickBuildTime = 0f;
					}
					
					m_brickStatus[i,j] = brickStatus;
					
					// If several bricks are marked core, the last one in row-major order is kept.
					if (brickStatus.brickMeta.core) {
						m_coreBrickStatus = brickStatus;
					}
				}
			}
			
			// A core brick must be present in the grid, or m_coreBrickStatus is still null here.
			upgradable = new BrickUpgradable(m_coreBrickStatus.brickMeta, m_coreBrickStatus.brickUpgradeLevelMeta.index);
		}
		
		m_upgradeButton.trigger = (sender) => {
			var curBrickUpgradeLevelMeta = m_coreBrickStatus.brickUpgradeLevelMeta;
			
			if (m_coreBrickStatus.needsFinish) {
				// * don't check if maxxed out because finishing doesn't have to do with XP.
				
				// open popup finish build
				PopupFinishBrickBuild2.openSharedPopupInUpgrades(curBrickUpgradeLevelMeta, (brick, spentGold) => {
					// deduct gold here to avoid withdraw failure
					m_coreBrickStatus.brickBuildTime = 0f;
					// Gold is committed as a negative delta of the amount the popup reports as
					// spent.
					Session.sharedSession.commitUserStatusMeta(new UserStatusMeta() { gold = -spentGold }, true);
					
					// synchronize and fire event
					Session.sharedSession.myBaseMeta.applyEdit(brickStatusToBrickMapping(), brickStatusToBuildTime());
					Session.sharedSession.saveMyBaseMetaData(null, true);
					Session.sharedSession.syncMyBaseBuildTimeExternal(0f);
					
					// update UI
					upgradable = new BrickUpgradable(m_coreBrickStatus.brickMeta, curBrickUpgradeLevelMeta.index);
					
				});
			} else {
				// Reads the level after the current one; writeInformation hides this button when
				// maxed with no build running, so this branch is reached only below the last
				// level.
				var nextBrickUpgradeLevelMeta = m_coreBrickStatus.brickMeta.upgradeLevels[curBrickUpgradeLevelMeta.index + 1];
				
				// verify cause not maxed out because finish
				if (Session.sharedSession.playerXpLevelReached < (int) nextBrickUpgradeLevelMeta.xpNeeded) {
					PopupCannotManipulateBrick2.open(PopupCannotManipulateBrick2.Mode.UpgradeCore, (int) nextBrickUpgradeLevelMeta.xpNeeded);
					return;
				}
				
				// open popup confirm upgrade
				PopupConfirmUpgrade2.openSharedPopup(upgradable, (sender2, upgradable2, didUpgrade) => {
					if (didUpgrade) {
						// A positive build time makes needsFinish true, so the button turns into
						// "Finish Build" and update starts counting down.
						m_coreBrickStatus.brickUpgradeLevelMeta = nextBrickUpgradeLevelMeta;
						m_coreBrickStatus.brickBuildTime = nextBrickUpgradeLevelMeta.buildTime;
						upgradable = new BrickUpgradable(m_coreBrickStatus.brickMeta, nextBrickUpgradeLevelMeta.index);
						
						Session.sharedSession.syncMyBaseBuildTimeExternal(nextBrickUpgradeLevelMeta.buildTime);
						
						// increment base upgrade level (the HUD shows it)
						Session.sharedSession.myBaseUpgradeLevel = nextBrickUpgradeLevelMeta.index + 1;
						
						Session.sharedSession.myBaseMeta.applyEdit(brickStatusToBrickMapping(), brickStatusToBuildTime());
						Session.sharedSession.saveMyBaseMetaData(null, true);
						
						NotificationCenter.defaultCenter.postNotification(kBrickUpgradedNotification, this);
					}
				});
			}
		};
		
		// The ad button is always hidden by this cell.
		m_watchAdButton.gameObject.SetActive(false);
	}
	
	bool m_isPaused;
	
	/// <summary>
	/// Sums frame time until it reaches one second of countdown.
	/// </summary>
	[System.NonSerialized] float m_oneSecond;
	[System.NonSerialized] float m_appPauseTime = -1f;
	
	protected override void update() {
		if (m_isPaused) {
			return;
		}
		
		if (null == m_brickStatus) {
			return;
		}
		
		var deltaTime = 0f;
		
		// After resume, the paused span is applied in one step: paused at 100 s and updated at 160
		// s subtracts 60 s from every running timer.
		if (m_appPauseTime > 0f) {
			deltaTime = Mathf.Abs(Time.realtimeSinceStartup - m_appPauseTime);
			m_appPauseTime = -1f;
			m_oneSecond = 0f;
			
		} else if ((m_oneSecond += TimeManager.deltaTime) >= 1f) {
			// Otherwise timers move in whole seconds: once summed frame time reaches 1, every
			// running timer drops by exactly 1 and the leftover fraction is dropped.
			m_oneSecond = 0f;
			deltaTime = 1f;
		}
		
		for (int i = 0; i < LevelMeta.kLinesNum; ++ i) {
			for (int j = 0; j < LevelMeta.kRowsNum; ++ j) {
				var brickStatus = m_brickStatus[i,j];
				// Empty cells and bricks with no running build are skipped.
				if (null == brickStatus || 0f >= brickStatus.brickBuildTime) {
					continue;
				}
				
				brickStatus.brickBuildTime -= deltaTime;
				if (0f >= brickStatus.brickBuildTime) {
					// This brick is done with the upgrade process
					brickStatus.brickBuildTime = 0f;
					
					// Only the core's completion refreshes, saves and notifies; other bricks just
					// clamp to zero and are saved with the next write.
					if (brickStatus == m_coreBrickStatus) {
						// Core brick finished; synchronize; show "Upgrade" button.
						upgradable = new BrickUpgradable(m_coreBrickStatus.brickMeta, m_coreBrickStatus.brickUpgradeLevelMeta.index);
						
						// synchronize build time
						Session.sharedSession.syncMyBaseBuildTimeExternal(0f);
						
						// save bricks
						Session.sharedSession.myBaseMeta.applyEdit(brickStatusToBrickMapping(), brickStatusToBuildTime());
						Session.sharedSession.saveMyBaseMetaData(null, true);
						
						// telll above
						NotificationCenter.defaultCenter.postNotification(kBrickUpgradedNotification, this);
					}
				} else {
					// verify core
					if (brickStatus == m_coreBrickStatus && Mathf.Abs(brickStatus.brickBuildTime - brickStatus.prevBrickBuildTime) >= 1f) {
						// The label changes only when the time has moved a full second since the
						// last write, e.g. from 59 to 58.
						m_buildTimeLabel.text = Helper.formatTime(brickStatus.brickBuildTime, false);
						brickStatus.prevBrickBuildTime = brickStatus.brickBuildTime;
						
						
					}
				}
			}
		}
	}
	
	protected override void destroy() {
		NotificationCenter.defaultCenter.removeObserver(this);
	}
#endregion
	
	
	/// <summary>
	/// One placed brick in the snapshot: its mapping, brick meta, current level meta and remaining
	/// build time, with prevBrickBuildTime as the value last shown on the label.
	/// </summary>
	class BrickStatus {
		public LevelMeta.BrickMappingNode brickMapping;
		
		public BrickMeta brickMeta;
		public BrickUpgradeLevelMeta brickUpgradeLevelMeta;
		
		public float brickBuildTime;
		public float prevBrickBuildTime;
		
		/// <summary>
		/// True while the build time is above zero.
		/// </summary>
		public bool needsFinish { get { return 0f < brickBuildTime; } set { } }
	}
	
	BrickStatus[,] m_brickStatus;
	BrickStatus m_coreBrickStatus;
	
	void writeInformation() {
		// Maxed out
		
		var didMax = upgradable.level < 0;
		var needsFinish = m_coreBrickStatus.needsFinish;
		
		// A maxed core still shows the button while its last build runs, so that build can be
		// finished.
		if (didMax && !needsFinish) {
			m_upgradeLabel.gameObject.SetActive(false);
			m_toLevelLabel.gameObject.SetActive(false);
			m_upgradeButton.gameObject.SetActive(false);
			
			m_diffLabel.gameObject.SetActive(false);
			m_maxUpgradedLabel.gameObject.SetActive(true);
		} else {
			m_upgradeLabel.gameObject.SetActive(true);
			m_toLevelLabel.gameObject.SetActive(true);
			
			m_maxUpgradedLabel.gameObject.SetActive(false);
			
			m_upgradeButton.gameObject.SetActive(true);
			m_upgradeLabel.text = needsFinish ? "Finish Build" : "Upgrade to";
		}
		
		m_costLabel.gameObject.SetActive(m_upgradeButton.gameObject.activeSelf);
		m_diffSubtitleLabel.gameObject.SetActive(m_diffLabel.gameObject.activeSelf);
		m_diffSubtitleLabel.transform.parent.parent.gameObject.SetActive(m_diffLabel.gameObject.activeSelf);
		
		// Picks the level to describe: the last one when maxed, otherwise upgradable.level, or one
		// below it while a build runs, so level 4 with a running build reads upgradeLevels[3].
		var levelMeta = m_coreBrickStatus.brickMeta.upgradeLevels[didMax ? m_coreBrickStatus.brickMeta.upgradeLevels.Length - 1 : (needsFinish ? upgradable.level - 1 : upgradable.level)];
		if (!didMax) {
			m_toLevelLabel.text = string.Format("Level {0}", levelMeta.index + 1);
			// Shows the change from level 0 to the chosen level, rounded up, with an X suffix.
			m_diffLabel.text = string.Format("{0}X", Helper.roundUp(m_coreBrickStatus.brickMeta.diffBetweenUpgradeLevels(0, levelMeta.index, false)));
			m_diffSubtitleLabel.text = upgradable.promptSubtitle;
			m_costLabel.text = Helper.formatNumber((long)Helper.roundUp(levelMeta.cost));
		}
		
		// Places the text panel at y -93 while a build runs and -115 otherwise.
		m_mainTextpannelRT.anchoredPosition = new Vector2(405f, needsFinish ? -93f : -115f);
		
		// While building, the time label and gold icon show; otherwise the silver icon shows.
		m_buildTimeLabel.gameObject.SetActive(needsFinish);
		m_silverIcon.SetActive(!needsFinish);
		m_goldIcon.SetActive(needsFinish);
	}
	
	/// <summary>
	/// Rebuilds the base mapping from the grid with each brick's id and current level index; empty
	/// cells stay null.
	/// </summary>
	private LevelMeta.BrickMappingNode[,] brickStatusToBrickMapping() {
		var bricksMapping = new LevelMeta.BrickMappingNode[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		
		for (int i = 0; i < LevelMeta.kLinesNum; ++ i) {
			for (int j = 0; j < LevelMeta.kRowsNum; ++ j) {
				var brickStatus = m_brickStatus[i,j];
				if (null != brickStatus) {
					bricksMapping[i,j] = new LevelMeta.BrickMappingNode(brickStatus.brickMeta.id, brickStatus.brickUpgradeLevelMeta.index);
				}
			}
		}
		
		return bricksMapping;
	}
	
	/// <summary>
	/// Collects each brick's remaining build time, with 0 for empty cells, in the same grid shape
	/// as the mapping.
	/// </summary>
	private float[,] brickStatusToBuildTime() {
		var buildTime = new float[LevelMeta.kLinesNum, LevelMeta.kRowsNum];
		
		for (int i = 0; i < LevelMeta.kLinesNum; ++ i) {
			for (int j = 0; j < LevelMeta.kRowsNum; ++ j) {
				var brickStatus = m_brickStatus[i,j];
				if (null != brickStatus) {
					buildTime[i,j] = brickStatus.brickBuildTime;
				} else {
					buildTime[i,j] = 0;
				}
			}
		}
		
		return buildTime;
	}
	
	
	#region Tutorial
	// Upgrade by tutorial
	internal void startUpgradeForcedByTutorial() {
		// The next level is read before the popup opens, so the callback applies the level after
		// the one current at that moment.
		var nextBrickUpgradeLevelMeta = m_coreBrickStatus.brickMeta.upgradeLevels[m_coreBrickStatus.brickUpgradeLevelMeta.index + 1];
		PopupConfirmUpgrade2.openSharedPopup(upgradable, (sender2, upgradable2, didUpgrade) => {
			if (didUpgrade) {
				// The brick upgradable only previews, so the core's level, build time and base level
				// are advanced and saved here, as the upgrade button does.
				m_coreBrickStatus.brickUpgradeLevelMeta = nextBrickUpgradeLevelMeta;
				m_coreBrickStatus.brickBuildTime = nextBrickUpgradeLevelMeta.buildTime;
				upgradable = new BrickUpgradable(m_coreBrickStatus.brickMeta, nextBrickUpgradeLevelMeta.index);
				
				Session.sharedSession.syncMyBaseBuildTimeExternal(nextBrickUpgradeLevelMeta.buildTime);
				Session.sharedSession.myBaseUpgradeLevel = nextBrickUpgradeLevelMeta.index + 1;
				
				Session.sharedSession.myBaseMeta.applyEdit(brickStatusToBrickMapping(), brickStatusToBuildTime());
				Session.sharedSession.saveMyBaseMetaData(null, true);
				
				NotificationCenter.defaultCenter.postNotification(kBrickUpgradedNotification, this);
			}
		}).hideMainTitle();
	}
	#endregion
}
