/*
 * Ends a lost level. init reports a lost multiplayer game when there is an online victim, shows
 * trophies or stars, picks the ad placement, commits lifesNum -1, wires retry and plays the lose
 * sounds. onBack runs once: for multiplayer it reloads the player's base meta and builds the level
 * editor, for single player it reopens the map; both show the chosen ad just before base.onBack.
 * retry rebuilds the same level inside a fade and destroys this popup.
 */
using UnityEngine;

using Ad;
using Metrics;
using static Engine;

public class PopupGameOverFail2 : Popup2 
{
	public static PopupGameOverFail2 sharedPopup = null;
	
	#pragma warning disable 0414, 0649
	
	[SerializeField]
	private GameObject m_trophysNode;
	
	[SerializeField]
	private GameObject m_starsNode;
	
	[SerializeField]
	private UIButtonNative m_retryButton;
	
	#pragma warning restore 0414, 0649
	
	/// <summary>
	/// Reads Level.currentLevel on every access; nothing is stored here.
	/// </summary>
	private UserMeta onlineVictimUserMeta
	{
		get
		{
			return Level.currentLevel.onlineVictimUserMeta;
		}
		set
		{
			
		}
	}
	private bool m_didExit;

	private string m_metricsTrackerGroup;
	
	private string m_adPlaceToShow;

	public static PopupGameOverFail2 openSharedPopup()
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupGameOverFail2").GetComponent<PopupGameOverFail2>();
			
			sharedPopup = newSharedPopup;
		}
		
		return sharedPopup;
	}

	

    /// <summary>
    /// Caches the group on first call, so a multiplayer loss keeps "Popup Game Over Fail
    /// Multiplayer" even after the level is destroyed.
    /// </summary>
    protected override string metricsTrackerGroup() 
    {
        if (m_metricsTrackerGroup != null)
        {
            return m_metricsTrackerGroup;
        }
        else if (Level.currentLevel != null && Level.currentLevel.onlineVictimUserMeta != null)
        {
            return (m_metricsTrackerGroup = "Popup Game Over Fail Multiplayer");
        }
        else
        {
            return (m_metricsTrackerGroup = "Popup Game Over Fail");
        }
    }
	
	protected override void init()
	{
		base.init();
		
		if (null != Level.currentLevel.onlineVictimUserMeta)
		{
			// Saves the game against the victim with the fixed arguments false, 0, 0 and the
			// level's totalSilver.
			Session.sharedSession.saveMultiplayerGame(Level.currentLevel.onlineVictimUserMeta, false, 0, 0, Level.currentLevel.totalSilver);
			
			m_trophysNode.SetActive(true);
			m_starsNode.SetActive(false);

			m_adPlaceToShow = "aob_looseMultiPlayerGame";
		}
		else
		{
			m_trophysNode.SetActive(false);
			m_starsNode.SetActive(true);

			m_adPlaceToShow = "aob_looseSinglePlayerGame";
		}
        
		var userStatusMeta = new UserStatusMeta();
		userStatusMeta.lifesNum = -1;
		// Commits a fresh UserStatusMeta whose only set field is lifesNum -1.
		Session.sharedSession.commitUserStatusMeta(userStatusMeta, true);
		
		m_retryButton.trigger = delegate (UIButtonNative sender)
								{
                    				// When the buy-lives popup opens, its callback marks the
                    				// button loading and waits for the next user status sync, then
                    				// removes the observer, commits lifesNum 0 and clears loading;
                    				// it does not retry itself.
                    				var willOpenPurchaseLifeDialog = PopupBuyLifes2.openSharedPopupIfMust(delegate (int lifesNum)
			                        {
			                            if (sender.loading == false)
			                            {
			                                sender.loading = true;
			                                NotificationCenter.defaultCenter.addObserver(gameObject, "kSessionDidSyncUserStatusNotification",
			                                 	delegate (Notification aNotification)
			                                 	{
			                                     	NotificationCenter.defaultCenter.removeObserver(gameObject);
			                                     	var newUserStatusMeta = new UserStatusMeta();
			                                     	newUserStatusMeta.lifesNum = 0;
			                                     	Session.sharedSession.commitUserStatusMeta(newUserStatusMeta, true);
			                                     	sender.loading = false;
			                                 	}
			                                );
			                            }
			                        }, true);
									
									// Retries at once only when no purchase dialog was opened.
									if (false == willOpenPurchaseLifeDialog)
									{
										retry();
									}
            };
		
		SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.GameOverLoose, false));
		
		// The boo sound is deferred through dispatchMedium so it follows the lose sound.
		Engine.sharedEngine.dispatchMedium(delegate()
		{
			SoundManager.sharedManager.playSound(PrefabManagerSound.sharedManager.audioClipForSoundType(PrefabManagerSound.SoundType.Boo, true));
		});
	}

	public override void onBack()
	{
		// m_didExit makes repeat presses no-ops while the async exit is still running, and the
		// back button shows loading.
		if (m_didExit == true)
		{
			return;
		}
		
		m_didExit = true;
		m_backButton.loading = true;
		
		if (null != Level.currentLevel.onlineVictimUserMeta)
		{
            Session.sharedSession.requestMyBaseMetaData( delegate(Session session, Error error) 
            {   
                // The editor is built from the player's own base before the lost level is
                // destroyed and the map and HUD are deactivated.
                LevelBuilder.sharedLevelBuilder.buildLevelEditorWithMetaData(session.myBaseMeta.editableLevelMeta);
				
				Level.destroyCurrentLevel();
				
				HudMap2.activateSharedHudMap(false);
                Map.activateSharedMap(false);
				
				if(m_adPlaceToShow != null)
				{
					AdManager.sharedManager.showSmartAd(m_adPlaceToShow);
				}
				
				base.onBack();
            });
		}
		else
		{
			Level.destroyCurrentLevel();
			
            Map.openSharedMap();

			// Closing waits 0.1 seconds after the map is opened; the ad then shows before
			// base.onBack.
			Engine.sharedEngine.dispatchAfter(0.1f,
				delegate()
				{
					if(m_adPlaceToShow != null)
					{
						AdManager.sharedManager.showSmartAd(m_adPlaceToShow);
					}
					
					base.onBack();
				}
			);
		}
	}
	
	private void retry()
	{
		FadeTransition.begin(
			delegate()
			{
				Level newLevel = null;
				
				if (Level.currentLevel.onlineVictimUserMeta != null)
				{
					newLevel = LevelBuilder.sharedLevelBuilder.buildLevelWithVictimUserMetaData(Level.currentLevel.onlineVictimUserMeta);
					// Reuses the ball set snapshot, so the retry against the same victim starts
					// with the same balls.
					newLevel.usetBallsFromSet(Level.currentLevel.ballSetSnapshoot);
				}
				else
				{
					newLevel = LevelBuilder.sharedLevelBuilder.buildLevelWithMetaData(Level.currentLevel.levelMeta);
				}
				
				// The new level is built first because the builder reads the current level's data,
				// and it is only then destroyed and replaced.
				Level.destroyCurrentLevel();

				Level.currentLevel = newLevel;

				Destroy(this.gameObject);
			}
		);
	}
}
