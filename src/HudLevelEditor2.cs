/*
 * Runs the level editor HUD, a single instance loaded from a native UI prefab and kept in a static
 * field. Button presses become EventType values passed to one listener delegate, along with the
 * focused Brick where one applies. Trophy, silver and gold counts and the two badge counts are
 * read from Session.sharedSession in Start and rewritten when session notifications arrive. In
 * build mode a second delegate fills the popup's brick list, and the brick meta picked there is
 * kept so that consumeSelectedBrick_bm can create a Brick from it. setBuildMode(true) calls
 * buildNumForBrickMetaDelegate with no null check, so that delegate must be assigned before build
 * mode is entered.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HudLevelEditor2 : MonoBehaviour
{
    /// <summary>
    /// Events sent to the listener; SellBrick, UpgradeBrick and SpeedupUpgradeBrick carry the
    /// focused Brick as arg, the rest pass null.
    /// </summary>
    public enum EventType
    {
        Back,
        BuildModeOn,
        BuildModeOff,
        SelectedBrickForBuild,
        SellBrick,
        UpgradeBrick,
        SpeedupUpgradeBrick,
		Save
    }

    public delegate void EVENT_LISTENER_DELEGATE(HudLevelEditor2 sender, EventType eventType, object arg);
    /// <summary>
    /// Fills num with how many bricks of the given meta are built and max with how many are
    /// allowed; the build popup shows both.
    /// </summary>
    public delegate void BUILD_NUM_FOR_BRICK_META(BrickMeta brickMeta, out int num, out int max);


    /// <summary>
    /// Set by openSharedHudLevelEditor, and cleared by destroySharedHudLevelEditor or by OnDestroy
    /// on this instance.
    /// </summary>
    public static HudLevelEditor2 sharedHudLevelEditor = null;


	[SerializeField] Button      m_upgradeBrickButton;
    [SerializeField] Button      m_sellBrickButton;
    [SerializeField] Image       m_sellBrickButtonSelectedMarkerImage;
    [SerializeField] Text        m_upgradeBrickButtonTitleLabel;
    [SerializeField] Button      m_challengeFriendsButton;
    [SerializeField] Button      m_requestResourcesButton;
    [SerializeField] Button      m_gameCenterButton;
    [SerializeField] Text        m_requestResourcesNotificationLabel;
    [SerializeField] Button      m_buildModeButton;
    [SerializeField] Button      m_shopButton;
    [SerializeField] Button      m_shopButtonTop;
    [SerializeField] Button      m_backButton;
    [SerializeField] Button      m_defenseLogButton;
    [SerializeField] Text        m_defenseLogNotificationLabel;
    [SerializeField] Text        m_baseLevelLabel;
    [SerializeField] Text        m_trophyCountLabel;
    [SerializeField] Text        m_silverCountLabel;
    [SerializeField] Text        m_goldCountLabel;
	[SerializeField] Transform   m_topPannelTr;
	[SerializeField] Transform   m_bottomPannelTr;


    EVENT_LISTENER_DELEGATE m_eventListenerDelegate;
    BUILD_NUM_FOR_BRICK_META m_buildNumForBrickMetaDelegate;
    Brick m_focusedBrick = null;
	BrickBuildTime m_focusedBrickBuildTime = null;
    BrickMeta[] m_availableBricksMeta_bm;
    BrickMeta m_selectedBrickMeta_bm;



	/// <summary>
	/// Only the first call loads the prefab; later calls return the same instance until it is
	/// destroyed.
	/// </summary>
	public static HudLevelEditor2 openSharedHudLevelEditor()
    {
        if (sharedHudLevelEditor == null)
        {
            // Prefab
            var prefabHud = Helper.loadNativeUIElement("HudLevelEditor2");
            var component = prefabHud.GetComponent<HudLevelEditor2>();

            sharedHudLevelEditor = component;
        }
		return sharedHudLevelEditor;
    }


    /// <summary>
    /// The field is cleared at once, although Unity removes the object only at the end of the
    /// frame, so an open call that follows loads a new prefab.
    /// </summary>
    public static void destroySharedHudLevelEditor()
    {
        if (sharedHudLevelEditor != null)
        {
            Destroy(sharedHudLevelEditor.gameObject);
            sharedHudLevelEditor = null;
        }
    }


    public static void activateSharedHudLevelEditor(bool flag)
    {
        if (sharedHudLevelEditor != null)
        {
            sharedHudLevelEditor.gameObject.SetActive(flag);
        }
    }


	/// <summary>
	/// Does nothing when no HUD is open.
	/// </summary>
	public static void refreshSharedHudLevelEditorExt()
    {
        if (sharedHudLevelEditor != null)
        {
            sharedHudLevelEditor.writeBasicInfo();
            sharedHudLevelEditor.writeDefenseLogBadgeCount();
            sharedHudLevelEditor.writeRequestResourcesBadgeCount();
        }
    }


    public EVENT_LISTENER_DELEGATE eventListenerDelegate
    {
        get
        {
            return m_eventListenerDelegate;
        }
        set
        {
            m_eventListenerDelegate = value;
        }
    }

    public BUILD_NUM_FOR_BRICK_META buildNumForBrickMetaDelegate
    {
        get
        {
            return m_buildNumForBrickMetaDelegate;
        }
        set
        {
            m_buildNumForBrickMetaDelegate = value;
        }
    }


    /// <summary>
    /// The setter sets both buttons from the brick, but Update recomputes the upgrade button every
    /// frame, so only the sell state set here lasts.
    /// </summary>
    public Brick focusedBrick
    {
        get
        {
            return m_focusedBrick;
        }
        set
        {
			m_focusedBrick = value;

			if (value == null)
			{
				m_upgradeBrickButton.interactable = false;
				m_sellBrickButton.interactable = false;
			}
			else
			{
				// Upgrade is possible only below the last level: with 3 upgradeLevels, index 1
				// gives true and index 2 gives false.
				m_upgradeBrickButton.interactable = value.brickUpgradeLevelMeta.index < (value.brickMeta.upgradeLevels.Length - 1);
				// Core bricks can never be sold.
				m_sellBrickButton.interactable = !value.brickMeta.core;
			}
        }
    }


	/// <summary>
	/// While this holds a valid build time, the upgrade button reads "Finish" and sends
	/// SpeedupUpgradeBrick in place of UpgradeBrick.
	/// </summary>
	public BrickBuildTime focusedBrickBuildTime
	{
		get
		{
			return m_focusedBrickBuildTime;
		}
		set
		{
			m_focusedBrickBuildTime = value;
		}
	}

    
    public string baseLevelText
    {
        get
        {
            return m_baseLevelLabel.text;
        }
        set
        {
            m_baseLevelLabel.text = value;
        }
    }

    
    /// <summary>
    /// Returns the selection without clearing it.
    /// </summary>
    public BrickMeta selectedBrickMetaToConsume_bm()
    {
        return m_selectedBrickMeta_bm;
    }


    /// <summary>
    /// Creates a new brick at upgrade level 0 from the selected meta; the selection is kept, so
    /// each call creates another brick. Returns null when nothing is selected or no prefab resource
    /// matches the meta.
    /// </summary>
    public Brick consumeSelectedBrick_bm()
    {
        if (m_selectedBrickMeta_bm != null)
        {
            var brickMeta = m_selectedBrickMeta_bm;
            PrefabManager.BrickResource brickResource = PrefabManager.sharedManager.brickResourceForBrickMeta(brickMeta);
            if (brickResource != null)
            {
                var brick = ((GameObject)GameObject.Instantiate(brickResource.brickPrefab)).GetComponent<Brick>();
                brick.brickMeta = brickMeta;
				brick.brickUpgradeLevelMeta = brickMeta.upgradeLevels[0];
                return brick;
            }
        }
        return null;
    }

    void writeBasicInfo()
    {
        UserStatusMeta userStatus = Session.sharedSession.userStatus;
        this.m_trophyCountLabel.text = userStatus.trophyCount.ToString();
        this.m_silverCountLabel.text = Helper.formatNumber(userStatus.silver);
        this.m_goldCountLabel.text = Helper.formatNumber(userStatus.gold);
    }


    /// <summary>
    /// The badge is the label's parent object and is hidden while the count is zero.
    /// </summary>
    void writeDefenseLogBadgeCount()
    {
        if (Session.sharedSession.unreadDefenseLogCount > 0)
        {
            this.m_defenseLogNotificationLabel.transform.parent.gameObject.SetActive(true);
            this.m_defenseLogNotificationLabel.text = Session.sharedSession.unreadDefenseLogCount.ToString();
        }
        else
        {
            this.m_defenseLogNotificationLabel.transform.parent.gameObject.SetActive(false);
        }
    }


    void writeRequestResourcesBadgeCount()
    {
        // Answers and incoming requests are added and capped at 99: 120 incoming and 5 answers
        // show 99.
        int num = Mathf.Min(99, Session.sharedSession.incommingResourcesRequests.Length + Session.sharedSession.answerResourcesRequests.Length);
        if (num > 0)
        {
            this.m_requestResourcesNotificationLabel.transform.parent.gameObject.SetActive(true);
            this.m_requestResourcesNotificationLabel.text = num.ToString();
        }
        else
        {
            this.m_requestResourcesNotificationLabel.transform.parent.gameObject.SetActive(false);
        }
		// The basic counts are rewritten too, so this notification also refreshes trophies, silver
		// and gold.
		this.writeBasicInfo();
    }

    /// <summary>
    /// Events are dropped while no listener is set.
    /// </summary>
    void sendEventToListener(EventType eventType, object arg = null)
    {
        if (this.m_eventListenerDelegate != null)
        {
            this.m_eventListenerDelegate(this, eventType, arg);
        }
    }

    internal void setBuildMode(bool flag)
    {
        // The listener hears BuildModeOn or BuildModeOff before the popup is opened or closed.
        this.sendEventToListener(flag ? EventType.BuildModeOn : EventType.BuildModeOff);

        if (flag)
        {
			// One status per non-core meta, in the order the metas were collected in Start.
			PopupLevelEditorBuildMode2.BrickStatus[] brickStatusList = new PopupLevelEditorBuildMode2.BrickStatus[m_availableBricksMeta_bm.Length];
            for (int i = 0; i < this.m_availableBricksMeta_bm.Length; i++)
            {
				int num;
				int max;
				m_buildNumForBrickMetaDelegate(m_availableBricksMeta_bm[i], out num, out max);

				PopupLevelEditorBuildMode2.BrickStatus brickStatus = new PopupLevelEditorBuildMode2.BrickStatus();
				brickStatus.brickMeta = m_availableBricksMeta_bm[i];
				brickStatus.builtNum = num;
				brickStatus.maxNum = max;

				brickStatusList[i] = brickStatus;
            }
			// The selection is always stored, but SelectedBrickForBuild is sent only once the
			// EditBricks tutorial is completed; during the tutorial, showTutorial places the brick
			// itself.
			PopupLevelEditorBuildMode2.openSharedPopup(brickStatusList).selectObserver = delegate (BrickMeta brickMeta)
            {
                this.m_selectedBrickMeta_bm = brickMeta;

				if (TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.EditBricks))
				{
					this.sendEventToListener(EventType.SelectedBrickForBuild);
				}
            };
        }
        else
        {
			// Leaving build mode closes the popup through its own back handler, and only when it
			// is open.
			if (PopupLevelEditorBuildMode2.sharedPopup)
			{
				PopupLevelEditorBuildMode2.sharedPopup.onBack();
			}
        }
    }

    void Start()
    {
        // The game center button is shown with the Google Play Games icon and label.
        this.m_gameCenterButton.GetComponent<Image>().sprite = PrefabManager.sharedManager.googlePlayGamesIcon;
        this.m_gameCenterButton.transform.GetChild(0).GetComponent<Text>().text = "Play\nGames";

		
		// The array is sized one less than allBricksMeta, which fits exactly when a single meta is
		// core.
		this.m_availableBricksMeta_bm = new BrickMeta[Session.sharedSession.allBricksMeta.Length - 1];    // without core
		// Starts at -1 because the index is pre-incremented before each store.
		int index = -1;
		foreach (var item in Session.sharedSession.allBricksMeta)
		{
			if (!item.core)
				this.m_availableBricksMeta_bm[++index] = item;
		}

		
		this.m_upgradeBrickButton.onClick.AddListener(() =>
        {
            if (focusedBrick == null)
				return;
			
			// A build in progress turns the press into a speed-up request for the same brick.
			bool speedupBuilding = (focusedBrickBuildTime && focusedBrickBuildTime.isValid());
			sendEventToListener((speedupBuilding ? EventType.SpeedupUpgradeBrick : EventType.UpgradeBrick), focusedBrick);
        });
       
		this.m_upgradeBrickButton.interactable = false;

        this.m_sellBrickButton.onClick.AddListener(() =>
        {
            if (focusedBrick == null)
                return;

            // Core bricks are skipped here as well as by the disabled button.
            if (focusedBrick.brickMeta.core)
                return;

            sendEventToListener(EventType.SellBrick, focusedBrick);
        });
        this.m_sellBrickButton.interactable = false;

        this.m_challengeFriendsButton.onClick.AddListener(() =>
        {
            // When this call returns true, the handler stops and no popup opens; the same check
            // guards the other online buttons.
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            PopupChallengeFriends2.openSharedPopup();
        });

        this.m_gameCenterButton.onClick.AddListener(() =>
        {
            GameCenterManager gcm = GameCenterManager.sharedManager;

            // Trophies are reported first, and the leaderboard is shown whatever the report's
            // success.
            gcm.gameCenter.reportScoreSafe(gcm.leaderboardId(GameCenterManager.LeaderboardType.BestTrophys), Session.sharedSession.userStatus.trophyCount, (bool success) 
                =>
            {
                gcm.gameCenter.showLeaderboardsUI();
            });
        });

        this.m_requestResourcesButton.onClick.AddListener(() =>
        {
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            // Answers take priority over incoming requests, and only the first entry of each is
            // opened; with neither, a new request popup opens.
            if (Session.sharedSession.answerResourcesRequests.Length > 0)
            {
                PopupRequestResourcesAnswer2.openSharedPopup(Session.sharedSession.answerResourcesRequests[0]);
            }
            else if (Session.sharedSession.incommingResourcesRequests.Length > 0)
            {
                PopupRequestResourcesAccept2.openSharedPopup(Session.sharedSession.incommingResourcesRequests[0]);
            }
            else
            {
                PopupRequestResources2.openSharedPopup();
            }
        });

        this.m_defenseLogButton.onClick.AddListener(() =>
        {
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            PopupDefenseLog2.openSharedPopup();
        });

        this.m_buildModeButton.onClick.AddListener(() =>
        {
            this.setBuildMode(true);
        });

        this.m_shopButton.onClick.AddListener(() =>
        {
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            PopupShop2.openSharedPopup();
        });

        this.m_shopButtonTop.onClick.AddListener(() =>
        {
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            PopupShop2.openSharedPopup();
        });

        this.m_backButton.onClick.AddListener(() =>
        {
            // Save is sent before Back, both inside the fade callback.
            FadeTransition.begin(delegate()
            {
				this.sendEventToListener(EventType.Save);
                this.sendEventToListener(EventType.Back);
            });
        });
       
        this.writeBasicInfo();
        this.writeDefenseLogBadgeCount();
        this.writeRequestResourcesBadgeCount();

        // The observers capture the GameObject because a destroyed Unity object compares false, so
        // a notification arriving after destruction writes no labels.
        GameObject weakSelf = base.gameObject;

        NotificationCenter.defaultCenter.addObserver(this, "kSessionWillSyncUserStatusNotification", delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeBasicInfo();
            }
        });

        NotificationCenter.defaultCenter.addObserver(this, "kSessionDidReceiveUnreadDefenseLogCountNotification", delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeDefenseLogBadgeCount();
            }
        });

        NotificationCenter.defaultCenter.addObserver(this, "kSessionDidReceiveRequestResourcesNotificationsNotification", delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeRequestResourcesBadgeCount();
            }
        });

		// The top panel starts at 1274 and eases to 1024 plus the device offset, with the same
		// easing and duration as the bottom panel.
		this.m_topPannelTr.transform.localPosition = new Vector3(0, 1274, 0);
		Ease.start(Ease.CircularEaseOut, delegate(float val) {
			this.m_topPannelTr.localPosition = new Vector3(this.m_topPannelTr.localPosition.x, val, this.m_topPannelTr.localPosition.z);
		}, null, 1274, 1024 + iPhoneXSupport.hudLevelEditorTopPannelOffsetY, 2f, true);

		// With the offset at zero, the bottom panel eases from -1974 to -1024.
		float everythingOffsetY = 0;
		this.m_bottomPannelTr.transform.localPosition = new Vector3(0, -1974 + everythingOffsetY, 0);
		Ease.start(Ease.CircularEaseOut, delegate(float val) {
			this.m_bottomPannelTr.localPosition = new Vector3(this.m_bottomPannelTr.localPosition.x, val, this.m_bottomPannelTr.localPosition.z);
		}, null, -1974 + everythingOffsetY, -1024 + everythingOffsetY, 2f, true);
    }

    void Update()
    {
		// The label is written only when it differs, so a matching label is not reassigned every
		// frame.
		if (focusedBrickBuildTime && m_focusedBrickBuildTime.isValid())
		{
			if (!m_upgradeBrickButtonTitleLabel.text.Equals("Finish"))
				m_upgradeBrickButtonTitleLabel.text = "Finish";
		}
		else
		{
			if (!m_upgradeBrickButtonTitleLabel.text.Equals("Upgrade"))
				m_upgradeBrickButtonTitleLabel.text = "Upgrade";
		}
		// A build in progress can be finished at any level, the top one too; an upgrade needs a level
		// above the current one (as the focusedBrick setter has it).
		m_upgradeBrickButton.interactable = focusedBrick && ((focusedBrickBuildTime && m_focusedBrickBuildTime.isValid())
			|| focusedBrick.brickUpgradeLevelMeta.index < (focusedBrick.brickMeta.upgradeLevels.Length - 1));

		// The sell marker follows the sell button's interactable state, which only the
		// focusedBrick setter and Start change.
		m_sellBrickButtonSelectedMarkerImage.enabled = m_sellBrickButton.interactable;
    }

    void OnDestroy()
    {
        // All of this object's observers are removed; the static reference is cleared only when it
        // still points here.
        NotificationCenter.defaultCenter.removeObserver(this, null);
        if (HudLevelEditor2.sharedHudLevelEditor == this)
        {
            HudLevelEditor2.sharedHudLevelEditor = null;
        }
    }


    /// <summary>
    /// Retains the tutorial cascade while EditBricks runs; when it ends, build mode is closed, the
    /// brick meta with id 1 is selected, and 0.2 later the level editor drops it before the cascade
    /// is released, pairing the retain above.
    /// </summary>
    public void showTutorial()
    {
        TutorialManager.sharedManager.cascadeRetain();
        TutorialManager.sharedManager.showTutorial(Tutorial.Type.EditBricks, delegate(TutorialRunner sender)
        {
            sender.end(false, delegate (TutorialRunner _sender) {
                this.setBuildMode(false);
                m_selectedBrickMeta_bm = Session.sharedSession.brickMetaWithBrickId(1);

				Engine.sharedEngine.dispatchAfter(0.2f, (Engine.Dispatcher.DISPATCH_METHOD) delegate() {
                    LevelEditor.sharedLevelEditor.dropBrickWithTutorial();
					TutorialManager.sharedManager.cascadeRelease();
                });
            });
        });
    }
}
