/*
 * Shows a single shared upgrades popup as a native table view whose layout depends on whether the
 * player's base is unlocked. When it is unlocked there are four sections: a core-brick cell, one
 * paddle row, one row per ball and one row per skill. Otherwise there are three: paddle, balls,
 * skills. The popup is the table's delegate and redraws the silver label on each session sync.
 * Building the paddle cell in the locked layout starts a chain of tutorials that ends by opening
 * the shop.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupUpgrades2 : Popup2, UITableViewNative.IDelegate {
	
	[SerializeField] Text m_silverLabel;
	[SerializeField] UITableViewNative m_tableView;
	[SerializeField] GameObject m_mainTitle;
	protected bool m_isMyBaseUnlocked;
	
	public static PopupUpgrades2 sharedPopup = null;
	/// <summary>
	/// The flag is set only when a new instance is created. If a popup is already shared, the
	/// argument is ignored.
	/// </summary>
	public static PopupUpgrades2 openSharedPopup(bool myBaseUnlocked) {
		if (null== sharedPopup) {
			var popup = Helper.loadNativeUIElement("PopupUpdate2").GetComponent<PopupUpgrades2>();
			popup.m_isMyBaseUnlocked = myBaseUnlocked;
			sharedPopup = popup;
		}
		return sharedPopup;
	}
	
	protected override string metricsTrackerGroup() {
		return "Popup Upgrades";
	}
	
	protected override void init() {
		base.init();
		
		// The observer checks this captured GameObject and skips the label update once the popup
		// has been destroyed.
		var weakSelf = gameObject;
		NotificationCenter.defaultCenter.addObserver(this, "kSessionWillSyncUserStatusNotification", (aNotification) => {
			if (weakSelf) {
				writeAvailableCoinsInfo();
			}
		});
		writeAvailableCoinsInfo();
		
		m_tableView.Delegate = this;
	}
	
	protected override void update() {
		m_tableView.reloadDataIfMust();
	}
	
	void writeAvailableCoinsInfo() {
		var userStatus = Session.sharedSession.userStatus;
		m_silverLabel.text = Helper.formatNumber(userStatus.silver);
	}
	
	protected override void destroy() {
		// Removes the sync observer added in init.
		NotificationCenter.defaultCenter.removeObserver(this);
		
		if (this == sharedPopup) {
			sharedPopup = null;
		}
		
		base.destroy();
	}
	
	public override void onBack() {
		HudMap2.refreshSharedHudMap();
		base.onBack();
	}
	
	#region TableView Delegate
	public int tableView_numberOfSections(UITableViewNative tableView) {
		return m_isMyBaseUnlocked ? 4 : 3;
	}
	
	/// <summary>
	/// In the unlocked layout sections 0 and 1 have one row and section 2 has one per ball. In the
	/// locked layout section 0 has one row. Other cases fall through: section 1 gets the ball count
	/// and any other section the skill count, so unlocked section 3 and locked section 2 list
	/// skills.
	/// </summary>
	public int tableView_numberOfRowsInSection(UITableViewNative tableView, int section) {
		if (m_isMyBaseUnlocked) {
			if (0 == section || 1==section)
				return 1;
			if (2 == section)
				return Session.sharedSession.allBallsMeta.Length;
		} else {
			if (0 == section) {
				return 1;
			}
		}
		
		if (1 == section) {
			return Session.sharedSession.allBallsMeta.Length;
		} else {
			return Session.sharedSession.allSkilsMeta.Length;
		}
	}
	
	public float tableView_sizeForRow(UITableViewNative tableView, int section, int row) {
		return iPhoneXSupport.isActive ? 260f : 230f;
	}
	
	public UITableViewCellNative tableView_cellForRow(UITableViewNative tableView, int section, int row) {
		// Unlocked section 0 uses the "cell_core" prototype. Every other row uses "cell" with an
		// upgradable picked by section and indexed by row, except the paddle row, which always
		// wraps the first paddle.
		if (m_isMyBaseUnlocked && 0 == section) {
			return (UpgradeCoreBrickCell2)tableView.dequeReusableCellWithReuseIdentifier("cell_core", section, row);
		} else {
			var cell = (UpgradeCell2)tableView.dequeReusableCellWithReuseIdentifier("cell", section, row);
			if (m_isMyBaseUnlocked)
			{
				if (1 == section) {
					cell.upgradable = new PaddleUpgradable(Session.sharedSession.allPaddlesMeta[0]);
				} else if (2 == section) {
					cell.upgradable = new BallUpgradable(Session.sharedSession.allBallsMeta[row]);
				} else {
					cell.upgradable = new SkillUpgradable(Session.sharedSession.allSkilsMeta[row]);
				}
			} 
			else 
			{
				if (0 == section)
				{
					cell.upgradable = new PaddleUpgradable(Session.sharedSession.allPaddlesMeta[0]);
					// Only the locked layout starts the paddle tutorial, and it does so from
					// inside cell creation.
					spawnTutorial(cell);
				}
				else if (1 == section) {
					cell.upgradable = new BallUpgradable(Session.sharedSession.allBallsMeta[row]);
				} else
				{
					cell.upgradable = new SkillUpgradable(Session.sharedSession.allSkilsMeta[row]);
				}
			}
			
			return cell;
		}
	}
	
	public void tableView_didStartScroll(UITableViewNative tableView) {
		
	}
	
	public void tableView_didEndScroll(UITableViewNative tableView) {
		
	}
	#endregion
	
	#region Tutorial
	
	public void spawnTutorial(UpgradeCell2 cell)
	{		
		// Each tutorial step is nested in the end callback of the one before. The order is: paddle
		// hint, forced upgrade, confirm through PopupConfirmUpgrade2, congratulations, closing
		// this popup and enabling the shop button, then a shop step that opens PopupShop2 and
		// releases the cascade.
		var tutorial = TutorialManager.sharedManager.showTutorial(Tutorial.Type.UpgradePaddle,
			(TutorialRunner sender) => {
						
				sender.end(true, (_paddleUpgrade) => {
						
					cell.startUpgradeForcedByTutorial();
						
					TutorialManager.sharedManager.showTutorial(Tutorial.Type.UpgradePaddleNow,
						(TutorialRunner now) => {
						
						// Do upgrade
						PopupConfirmUpgrade2.sharedPopup.doUpgradeForcedByTutorial();
						
						
						now.end(true, (dummy) => {
							
							TutorialManager.sharedManager.showTutorial(Tutorial.Type.UpgradePaddleCongrats,
								(TutorialRunner runner) => {
									runner.end(true, (_sender) => {
									
										// Closes through the static instance, not the captured
										// cell's popup.
										sharedPopup.onBack();
										
										HudMap2.sharedHudMap.enableShopButton();
										
										TutorialManager.sharedManager.showTutorial(Tutorial.Type.UnlockShop,
											(TutorialRunner _runner) => {
												_runner.end(true,(__sender)=>{
													PopupShop2.openSharedPopup();
													TutorialManager.sharedManager.cascadeRelease();
												});
											},
											null,
											Vector3.zero
										);
										
									});
								},
								null,
								Vector3.zero
							);	
							
						});
						
					},
					null,
					Vector3.zero
					);
						
				});				
			},
			
			(TutorialRunner sender) => {
			},
			
			Vector3.zero
		);
		
		// A cascade retain is taken only when showTutorial returns non-null, to pair with the
		// cascadeRelease at the end of the chain. The main title is hidden meanwhile.
		if (null != tutorial) {
			TutorialManager.sharedManager.cascadeRetain();
			m_mainTitle.SetActive(false);
		}
	}
	
	#endregion
}
