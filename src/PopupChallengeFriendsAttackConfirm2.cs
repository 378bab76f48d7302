/*
 * Confirms an attack on one opponent: assigning userMeta builds a temporary preview of the
 * opponent's base, moves its brick UI objects into the preview holder, fills in the minimum silver
 * win and the name, then destroys the built level. Attack closes this popup and, 0.3 seconds
 * later, opens PopupAddBalls2, collecting the chosen balls into a set; on acceptance a fade
 * transition builds the real level with those balls and destroys the menus and popups behind it.
 * Randomize searches for another opponent, locking back and attack meanwhile, and on success
 * closes this popup and reopens it with the new user after 0.45 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PopupChallengeFriendsAttackConfirm2 : Popup2
{
	public static PopupChallengeFriendsAttackConfirm2 sharedPopup = null;

	[SerializeField()] Transform		m_previewHolderTransform		= null;
	[SerializeField()] private Text		m_silverLabel					= null;
	[SerializeField()] private Text		m_opponentName					= null;
	[SerializeField()] private UIButtonNative	m_attackButton				= null;
	[SerializeField()] private UIButtonNative	m_randomButton				= null;

	private UserMeta m_userMeta = null;
	public UserMeta userMeta
	{
		get { return m_userMeta; }
		set { 

			// The same user is skipped, so the preview is not built twice.
			if(m_userMeta == value)
			{
				return;
			}

			m_userMeta		= value;

			Vector2 levelSize;
			GameObject levelObject		= LevelBuilder.sharedLevelBuilder.buildPreviewLevelWithVictimUserMetaData(userMeta, delegate(Brick brick)
			                                                                                                          {
				GameObject uiObject		= brick.uiObject;
				// Each brick's UI object is moved under the preview holder, keeping its local
				// coordinates because of the false argument.
				uiObject.transform.SetParent(m_previewHolderTransform.transform, false);
			}, 
			                                                                                                          out levelSize);

			Helper.setGameObjectLayer(m_previewHolderTransform.gameObject, "UI", true);
			
			float minimumWin = 0;
			Session.sharedSession.computeMinimumWinAndStealsForVictimUserMeta(value, out minimumWin);
			silverLabel.text = Helper.formatNumber(minimumWin);
			opponentName.text = value.fullName;

			GameObject.Destroy(levelObject);
		}
	}

	public Text silverLabel
	{
		get { return m_silverLabel; }
		set { m_silverLabel = value; }
	}
	
	public Text opponentName
	{
		get { return m_opponentName; }
		set { m_opponentName = value; }
	}
	
	public static PopupChallengeFriendsAttackConfirm2 openSharedPopup(UserMeta userMeta)
	{
		if(null == sharedPopup)
		{
			PopupChallengeFriendsAttackConfirm2 popup	= Helper.loadNativeUIElement("PopupChallengeFriendsAttackConfirm2").GetComponent<PopupChallengeFriendsAttackConfirm2>();
			popup.userMeta = userMeta;
			sharedPopup = popup;
		}
		
		return sharedPopup;
	}

	protected override string metricsTrackerGroup()
	{
		return "Popup Challenge Friends Attack Confirm";
	}
	
	protected override void init ()
	{
		base.init ();

		m_attackButton.trigger = delegate(UIButtonNative sender) {
			trackEvent("attack");

			// Captured before onBack so the delayed call still has the opponent.
			UserMeta um		= userMeta;

			Engine.sharedEngine.dispatchAfter(0.3f, delegate() 
			{
				PopupChallengeFriendsAttackConfirm2.openAddBallsPopup(um);		
			});
			
			onBack();
		};

		m_randomButton.trigger = delegate(UIButtonNative sender) {

			if(isRandomChallenge)
			{
				return;
			}

			trackEvent("randomize");

			isRandomChallenge = true;

			loadRandomChallengeSafe();
		};

		// Starts unlocked: randomize is not loading, and back and attack are enabled.
		isRandomChallenge = false;
	}

	protected override void update()
	{
		base.update();
	}

	protected static void openAddBallsPopup(UserMeta userMeta)
	{
		// Shared by both callbacks: insertBallObserver fills it and completionBlock hands it to
		// the built level, which depends on PopupAddBalls2 reporting every ball before it
		// completes.
		List<Level.BallSetNode> ballSet		= new List<Level.BallSetNode>();

		PopupAddBalls2 popup				= PopupAddBalls2.openSharedPopup(userMeta);
		popup.insertBallObserver			= delegate(PopupAddBalls2 sender, PrefabManager.BallResource ballResource, BallMeta ballMeta, BallUpgradeLevelMeta ballUpgradeLevelMeta, int count) {

			Level.BallSetNode.addBallToSet(ballResource, ballMeta, ballUpgradeLevelMeta, count, ballSet);
		};
		
		popup.completionBlock = delegate(PopupAddBalls2 sender, bool accepted) { 
			
			if(!accepted)
			{
				return;
			}

			FadeTransition.begin(delegate() { 
				
				Level level = LevelBuilder.sharedLevelBuilder.buildLevelWithVictimUserMetaData(userMeta, -1);
				level.usetBallsFromSet(ballSet);
				
				// Everything behind the attack is torn down inside the transition callback, after
				// the level has been built.
				LevelEditor.destroySharedLevelEditor();
				PopupChallengeFriends2.destroySharedPopup();
				PopupDefenseLog2.destroySharedPopup();
				Map.destroySharedMap();
				MainMenu2.destroySharedMenu();
				
			},
			                     null);
		};
	}

	private void loadRandomChallengeSafe()
	{
		Session.sharedSession.requestRandomUserMeta(delegate(Session session, UserMeta um, Error error) {

			if(null != error)
			{
				UIAlertView.showErrorAlert(error);
				// Only the error path unlocks the buttons; a retry keeps the lock, and success
				// closes this popup.
				isRandomChallenge = false;
				return;
			}

			// Stricter than the friends list: missing base level data also forces a retry, every
			// 0.1 seconds.
			if(null == um || null == um.status || null == um.baseLevelMeta || (null != um.baseLevelMeta && !um.baseLevelMeta.isValid))
			{
				// Load again
				isRandomChallenge = true;

				Engine.sharedEngine.dispatchAfter(0.1f, delegate() 
				{
					loadRandomChallengeSafe();
				});
			}
			else
			{
				// Destroy this modal window and launch a new one with the new user
				
				Engine.sharedEngine.dispatchAfter(0.45f, delegate() 
				{
					PopupChallengeFriendsAttackConfirm2 popup = PopupChallengeFriendsAttackConfirm2.openSharedPopup(um);
					if(null != popup)
					{
						// Everything was OK
					}
				});

				// Closes this popup now; the replacement opens 0.45 seconds later.
				onBack();
			}
		});
	}

	private bool isRandomChallenge
	{
		get { return m_randomButton.loading;										}
		set { 
			m_randomButton.loading = value;
			backButton.userInteractionEnabled = !value;
			m_attackButton.userInteractionEnabled = !value;
		}
	}
}
