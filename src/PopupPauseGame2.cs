/*
 * Pause menu for a running level. It opens only when no pause, victory or fail popup is up and no
 * tutorial is running. Opening pauses the level and hides its object, back shows it again, and
 * destroy unpauses. Quitting costs a life once WonFirstMatchInSp is complete, and before UnlockMap
 * it also reopens the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPauseGame2 : Popup2 {
	
	public static PopupPauseGame2 sharedPopup = null;
		
	[SerializeField]
	private GameObject m_rewardAdTitle;
	
	[SerializeField]
	private GameObject m_rewardAdButton;
		
	[SerializeField]
	private RectTransform m_settingsButtonTr;
		
	[SerializeField]
	private RectTransform m_quitButtonTr;
	
	/// <summary>
	/// When blocked, returns the current shared pause popup, which may be null, without pausing
	/// anything.
	/// </summary>
	public static PopupPauseGame2 openSharedPopup(){
		if(null == sharedPopup &&
			null == PopupGameOverVictory2.sharedPopup && 
			null == PopupGameOverFail2.sharedPopup && 
			!TutorialManager.sharedManager.isHavingRunningTutorialExt
		){
			PopupPauseGame2 popup = Helper.loadNativeUIElement("PopupPauseGame2").GetComponent<PopupPauseGame2>();
			sharedPopup = popup;
		} else {
			return sharedPopup;
		}
		
		Level.pauseCurrentLevel(true);
		Level.currentLevel.gameObject.SetActive(false);
		
		return sharedPopup;
	}

	protected override void init(){
		base.init();
		
		bool haveRewardAd = AdManager.sharedManager.haveRewardVideo("aob_rewardGems");
		if(!haveRewardAd){
			m_rewardAdTitle.SetActive(false);
			m_rewardAdButton.SetActive(false);
			// With the ad row hidden, settings and quit move up 280 units to close the gap.
			m_settingsButtonTr.anchoredPosition += new Vector2(0f, 280f);
			m_quitButtonTr.anchoredPosition += new Vector2(0f, 280f);
		}
	}
		
	protected override void onNativeBackButtonPressed(){
		this.onBack();
	}

	
	protected override string metricsTrackerGroup(){
		return "Popup Pause Game";
	}

	public override void onBack(){
		base.onBack();
		
		Level.currentLevel.gameObject.SetActive(true);

	}
	
	protected override void destroy(){
		// Only the registered instance unpauses the level, so a stray copy can't resume play.
		if(sharedPopup == this){
			sharedPopup = null;
			Level.pauseCurrentLevel(false);
		}
		
		base.destroy();
		
	}

	public void onSettingsButton(){
		this.trackEvent("settings");
		PopupSettings2.openSharedPopup();
	}

	public void onWatchVideoButton(){		
		this.trackEvent("watchVideoAd");
		AdManager.sharedManager.showRewardVideo("aob_rewardGems");
	}
				
	public void onQuitButton(){
		this.trackEvent("quit");
			
		// Before UnlockMap is complete, quitting costs no life and returns to the main menu as
		// well as the map.
		if (!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockMap)){
			FadeTransition.begin( delegate {
				Level.destroyCurrentLevel();
				Destroy(this.gameObject);
				MainMenu2.openSharedMenu(false);
				Map.openSharedMap();
			});
			return;
		}
		
		// The life is charged only after the first single-player win tutorial is done.
		if (TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WonFirstMatchInSp)) {
			UserStatusMeta userStatusMeta = new UserStatusMeta();
			userStatusMeta.lifesNum = -1;
			Session.sharedSession.commitUserStatusMeta(userStatusMeta);
		}
		
		FadeTransition.begin( delegate {
			Destroy(this.gameObject);
			Level.destroyCurrentLevel();
			Map.openSharedMap();
		});
	}
}
