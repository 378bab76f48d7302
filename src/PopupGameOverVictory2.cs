/*
 * Shows the end-of-level win screen and applies the level's results. It uses the retry layout only
 * when the match had no online victim and both the WelcomeLevel1 and WonFirstMatchInSp tutorials
 * are done. init freezes time and credits the player: a single-player win adds star gains as xp
 * and the level's silver, and updates the save. A multiplayer win adds the silver looted from the
 * victim to the displayed amount and saves the match. If a reward video is ready, its notification
 * doubles the shown silver. saveProgress leaves the popup only once, and retry rebuilds the same
 * level behind a fade.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System;

public class PopupGameOverVictory2 : Popup2 {
	
	/// <summary>
	/// Cleared in destroy only while it still refers to that popup, so a second instance can't
	/// clear the first one's slot.
	/// </summary>
	public static PopupGameOverVictory2 sharedPopup = null;
	
	[SerializeField]
	private StarPoint2[] m_starPoints = new StarPoint2[3];

	[SerializeField]
	private Text m_silverLabel;

	[SerializeField]
	private GameObject m_mainTitle;
		
	[SerializeField]
	private UIButtonNative m_retryButton;

	[SerializeField]
	private UIButtonNative m_rewardAdButton;
	
	/// <summary>
	/// Both this and m_nextLevelInfo are set only by the single-player branch of init; saveProgress
	/// compares their ids.
	/// </summary>
	private LevelMeta m_currentLevelMeta = null;
	private MapInfo.LevelInfo m_nextLevelInfo = null;
	/// <summary>
	/// Makes saveProgress run once, even when both the back button and the tutorial completion
	/// reach it.
	/// </summary>
	private bool m_didExit = false;
	private string m_metricsTrackerGroup = null;
	private string m_adPlaceToShow = null;
	/// <summary>
	/// The displayed win; the rewarded-ad handler shows twice this value and commits it once more
	/// as extra silver.
	/// </summary>
	private float m_wonSilverValue = 0f;
	
	/// <summary>
	/// Lives at the time init ran, used by fixPossibleLifeLoss as the floor to restore to.
	/// </summary>
	private int m_lifesAtStartOfLevel = 0;
	
	/// <summary>
	/// Returns the already open popup if there is one, so repeated calls never stack victory
	/// screens.
	/// </summary>
	public static PopupGameOverVictory2 openSharedPopup(){
		if(null == sharedPopup){
			PopupGameOverVictory2 popup = null;
			if(null == Level.currentLevel.onlineVictimUserMeta &&
				TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WelcomeLevel1) &&
				TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WonFirstMatchInSp)
			){
				popup = Helper.loadNativeUIElement("PopupGameOverVictoryRetry2").GetComponent<PopupGameOverVictory2>();
			} else {
				popup = Helper.loadNativeUIElement("PopupGameOverVictory2").GetComponent<PopupGameOverVictory2>();
			}
			sharedPopup = popup;
		}
		return sharedPopup;
	}
	
	private UserMeta onlineVictimUserMeta {
		get {return Level.currentLevel.onlineVictimUserMeta;}
		set {}
	}
	
	private RectTransform silverNodeTr {
		get {
			return m_silverLabel.transform.parent.GetComponent<RectTransform>();
		}
		set {}
	}
	
	/// <summary>
	/// The getter reports the button's active state; the setter shows it only if the EditBricks
	/// tutorial is also complete.
	/// </summary>
	private bool rewardAdButtonEnabled {
		get {
			return m_rewardAdButton.gameObject.activeSelf;
		}
		set {
			bool showAdButton = value && TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.EditBricks);
			
			m_rewardAdButton.gameObject.SetActive(showAdButton);
			
			// reposition the silver tag if we don't have the rewardAd button
			RectTransform tr = this.silverNodeTr;
			// Shown button puts the silver tag at x = -258 beside it; a hidden one centres it at
			// 0, keeping y.
			tr.anchoredPosition = new Vector2(showAdButton ? -258f : 0f, tr.anchoredPosition.y);
		}
	}
	
	/// <summary>
	/// Commits the shortfall when lives dropped since init, e.g. 5 at start and 4 now commits
	/// lifesNum 1; nothing is done when lives held or rose.
	/// </summary>
	private void fixPossibleLifeLoss(){
		if(Session.sharedSession.userStatus.lifesNum < m_lifesAtStartOfLevel){
			UserStatusMeta userStatusMeta = new UserStatusMeta();
			userStatusMeta.lifesNum = m_lifesAtStartOfLevel - Session.sharedSession.userStatus.lifesNum;
			Session.sharedSession.commitUserStatusMeta(userStatusMeta);
		}
	}
	
	/// <summary>
	/// Cached after the first call, so the group chosen then is kept for the popup's lifetime.
	/// </summary>
	protected override string metricsTrackerGroup(){
		
		if(m_metricsTrackerGroup != null){
			return m_metricsTrackerGroup;
		}
		
		if(null != Level.currentLevel && null != Level.currentLevel.onlineVictimUserMeta){
			 return (m_metricsTrackerGroup = "Popup Game Over Victory Multiplayer");
		}
		return (m_metricsTrackerGroup = "Popup Game Over Victory");	
	}
	
	protected override void init(){
		base.init();
		
		// Taken before any status commit below, so fixPossibleLifeLoss compares against the count
		// on arrival.
		m_lifesAtStartOfLevel = Session.sharedSession.userStatus.lifesNum;
		
		TimeManager.unityTimeScale = 0;

		// Passing true only checks whether the WonFirstMatchInSp tutorial is due; the title hides
		// while it is.
		m_mainTitle.SetActive(!this.showTutorial(true));
			
		int stars = Level.currentLevel.totalStarsSafeForVictory;
		for(int i=0; i < 3; i++){
			// Multiplayer wins show non-star points; all start unfilled so starsGainEffect can
			// animate them.
			m_starPoints[i].isStar = (null == Level.currentLevel.onlineVictimUserMeta);
			m_starPoints[i].filled = false;
		}
		
		if(Level.currentLevel.onlineVictimUserMeta == null){
			m_silverLabel.text = Helper.formatNumber(m_wonSilverValue = Level.currentLevel.totalSilver);
			
			SaveGame saveGame = Session.sharedSession.saveGame;
			SaveGame.level_t lvlData = Session.sharedSession.saveGame.levelData(Level.currentLevel.levelMeta.id);
			// Only stars above the saved best earn xp: best 1 and now 3 gives 2; best 3 and now 2
			// gives -1, clamped to 0 below, and the record keeps the maximum.
			int diffStars = 0;
			if(null != lvlData){
				diffStars = stars - lvlData.stars;
				lvlData.stars = Mathf.Max(lvlData.stars, stars);
			} else {
				diffStars = stars;
			}
			
			m_currentLevelMeta = Level.currentLevel.levelMeta;
			// The refreshed next level decides which chapter is selected and, in saveProgress,
			// whether there is a level to advance to.
			m_nextLevelInfo = MapInfo.sharedMapInfo.refresh();
			
			saveGame.selectedChapterId = m_nextLevelInfo.chapterInfoRef.chapterMeta.id;
			
			UserStatusMeta userStatusMeta = new UserStatusMeta();
			userStatusMeta.xp = (diffStars > 0 ? diffStars : 0);
			userStatusMeta.silver = Level.currentLevel.totalSilver;
			Session.sharedSession.commitUserStatusMeta(userStatusMeta);
			
			this.fixPossibleLifeLoss();
			
			saveGame.isDirty = true;
			
			m_adPlaceToShow = "aob_winSinglePlayerGame";
			
		} else {
			
			float minSilverToLootCurrentUser = 0f;
		
			// The out value is the minimum silver taken from the victim; it is added only to the
			// display, while saveMultiplayerGame gets the level's own silver.
			Session.sharedSession.computeMinimumStealsForVictimUserMeta(Level.currentLevel.onlineVictimUserMeta, out minSilverToLootCurrentUser);			
			
			m_silverLabel.text = Helper.formatNumber(m_wonSilverValue = (minSilverToLootCurrentUser + Level.currentLevel.totalSilver));
			
			Session.sharedSession.saveMultiplayerGame(Level.currentLevel.onlineVictimUserMeta, true, 0, stars, Level.currentLevel.totalSilver);
			
			m_adPlaceToShow = "aob_winMultiPlayerGame";
			
		}
		
		StartCoroutine(StarPoint2.starsGainEffect(m_starPoints, stars, false));

		// Only the retry layout has this button, so it may be null.
		if(null != m_retryButton){
			m_retryButton.trigger = (sender) => {
				// reload the game and skip this popup.
				retry();
			};
		}
		
		// The reward button and its observer are wired only when a video is available; otherwise
		// the button is hidden.
		if(AdManager.sharedManager.haveRewardVideo("aob_rewardDoubleResources")){
			m_rewardAdButton.trigger = (sender) => {
				AdManager.sharedManager.showRewardVideo("aob_rewardDoubleResources");
				
			};
			
			PopupGameOverVictory2 weakSelf = this;
			// The place check ignores rewards meant for other buttons, and the weakSelf test skips
			// the update once the popup's object is destroyed.
			NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", (Notification aNotification) => {
				Dictionary userInfo = aNotification.userInfo;
				string place = userInfo.stringValueForKey("place", null);
				
				if(weakSelf && "aob_rewardDoubleResources".Equals(place)){
					weakSelf.rewardAdButtonEnabled = false;
					// E.g. a 150 silver win shows 300 and commits 150 more, since the first 150
					// was already credited in init.
					weakSelf.m_silverLabel.text = Helper.formatNumber(2f * m_wonSilverValue);
					
					UserStatusMeta userStatusMeta = new UserStatusMeta();
					userStatusMeta.silver = m_wonSilverValue;
					Session.sharedSession.commitUserStatusMeta(userStatusMeta);					
					
					UIAlertView.showAlertWithTitle("Reward", "You have just doubled the silver!", "OK", null);
				}
			});
			
			rewardAdButtonEnabled = true;
			
		} else {
			rewardAdButtonEnabled = false;
		}
		

	}
	
	
	/// <summary>
	/// The shared slot is released before base teardown so openSharedPopup can build a new one.
	/// </summary>
	protected override void destroy(){
		if(this == sharedPopup){
			sharedPopup = null;
		}
		
		base.destroy();
	}
	
	/// <summary>
	/// Leaves the screen with gotoMap set, then shows an interstitial for the single- or
	/// multiplayer win place.
	/// </summary>
	public override void onBack(){
		
		this.saveProgress(true);
		
		if(m_adPlaceToShow != null){
			AdManager.sharedManager.showSmartAd(m_adPlaceToShow, 1);
		}
	}
	
	public void saveProgress(bool gotoMap){
		
		if(m_didExit){
			return;
		}
		m_didExit = true;

		bool really_goto_map = gotoMap;
		
		if(Level.currentLevel.onlineVictimUserMeta == null){
		
			// When the refreshed next level is the one just played there is nothing to advance to,
			// so the map is used regardless of gotoMap.
			if(m_nextLevelInfo.levelMeta.id == m_currentLevelMeta.id){
				really_goto_map = true;
			}
		
		} else {
			
			// Multiplayer always returns to the player's own base: the button shows loading until
			// the base data arrives, then the editor is built, the level torn down and the map and
			// HUD deactivated before closing.
			m_backButton.loading = true;
			
			Session.sharedSession.requestMyBaseMetaData(delegate (Session session, Error error) {
				
				LevelBuilder.sharedLevelBuilder.buildLevelEditorWithMetaData(session.myBaseMeta.editableLevelMeta);
				Level.destroyCurrentLevel();
				HudMap2.activateSharedHudMap(false);
				Map.activateSharedMap(false);
				base.onBack();
			});
			
			// Returning here skips the map tutorial scheduling, which applies only to
			// single-player exits.
			return;
		}
		
		if(really_goto_map){
			// Level back to map.
			Map.openSharedMap();
			Level.destroyCurrentLevel();
		} else {
			// The finished level is destroyed before the next one is built.
			Level.destroyCurrentLevel();
			LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData(m_nextLevelInfo.levelMeta);
		}

		base.onBack();
		
		
		// The map tutorial is set up half a second later.
		Engine.sharedEngine.dispatchAfter(0.5f, delegate{
			Map.sharedMap.setupTutorial();
		});

	}

	/// <summary>
	/// With test true it only reports whether the WonFirstMatchInSp tutorial is due; with false it
	/// shows it, and finishing it ends the tutorial and exits to the map.
	/// </summary>
	private bool showTutorial(bool test) {
		
		if (TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WelcomeLevel1) &&
			!TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.WonFirstMatchInSp)
		) {
			if (test) return true;
			return null != TutorialManager.sharedManager.showTutorial(Tutorial.Type.WonFirstMatchInSp, (sender2) => {
				sender2.end(true);
				this.saveProgress(true);
			});
		}
		return false;
	}
	
	protected override void didOpenAnimated() {
		// The tutorial starts only after the open animation, while init only tested for it.
		this.showTutorial(false);
		base.didOpenAnimated();
	}
	
	private void retry(){
		FadeTransition.begin(delegate {
			// The new level is built before the old is destroyed because the builder reads the
			// victim, ball set snapshot or level meta from Level.currentLevel; destroying the
			// popup directly skips saveProgress.
			Level level = null;
			
			if (Level.currentLevel.onlineVictimUserMeta != null) {
				level = LevelBuilder.sharedLevelBuilder.buildLevelWithVictimUserMetaData(Level.currentLevel.onlineVictimUserMeta);
				level.usetBallsFromSet(Level.currentLevel.ballSetSnapshoot);
			} else {
				level = LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData(Level.currentLevel.levelMeta);
			}
			Level.destroyCurrentLevel();
			Level.currentLevel = level;
			Destroy(this.gameObject);
		});
	}
}
