using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The world map's heads-up display: lives, gold, silver and stars, the defense log and resource
/// request badges, and the buttons to the shop, lives, upgrades, free gems and the player's base.
/// </summary>
public class HudMap2 : MonoBehaviour
{
    public static HudMap2 sharedHudMap = null;


    [SerializeField] Button      m_shopButton;
    [SerializeField] Button      m_lifesButton;
    [SerializeField] Button      m_upgradesButton;
    [SerializeField] Button      m_myBaseButton;
    [SerializeField] Button      m_freeGemsButton;
    [SerializeField] Text        m_lifesCountLabel;
    [SerializeField] Text        m_goldCountLabel;
    [SerializeField] Text        m_silverCountLabel;
    [SerializeField] Text        m_starsCountLabel;
    [SerializeField] Text        m_defenseLogNotificationLabel;
    [SerializeField] Text        m_requestResourcesNotificationLabel;


    bool m_isLoadingMyBase = false;


    public static HudMap2 openSharedHudMap()
    {
        if (sharedHudMap == null)
        {
            sharedHudMap = Helper.loadNativeUIElement("HudMap2").GetComponent<HudMap2>();
        }
        return sharedHudMap;
    }


    public static void destroySharedHudMap()
    {
        if (sharedHudMap != null)
        {
            Destroy(sharedHudMap.gameObject);
            sharedHudMap = null;
        }
    }


    public static void activateSharedHudMap(bool flag)
    {
        if (sharedHudMap != null)
        {
            sharedHudMap.gameObject.SetActive(flag);
        }
    }


    public static void refreshSharedHudMap()
    {
        if (sharedHudMap != null)
        {
            sharedHudMap.writeBasicInfo();
        }
    }


    public static void refreshSharedHudMapExt()
    {
        if (sharedHudMap != null)
        {
            sharedHudMap.writeBasicInfo();
            sharedHudMap.writeDefenseLogBadgeCount();
            sharedHudMap.writeRequestResourcesBadgeCount();
        }
    }


    /// <summary>
    /// True from the base request until the fade swaps the map for the base editor; map taps are
    /// ignored meanwhile.
    /// </summary>
    public bool isLoadingMyBase
    {
        get
        {
            return m_isLoadingMyBase;
        }
    }


    /// <summary>
    /// Downloads the player's base (or takes the offline copy), then behind the fade builds the
    /// base editor, hides the map and this HUD and starts the editor's tutorial.
    /// </summary>
    public void gotoMyBase()
    {
        if (m_isLoadingMyBase)
        {
            return;
        }

        m_isLoadingMyBase = true;

        Session.sharedSession.requestMyBaseMetaData(delegate(Session session, Error error)
        {
            FadeTransition.begin(delegate()
            {
                m_isLoadingMyBase = false;

                LevelEditor editor = LevelBuilder.sharedLevelBuilder.buildLevelEditorWithMetaData(session.myBaseMeta.editableLevelMeta);
                HudMap2.activateSharedHudMap(false);
                Map.activateSharedMap(false);

                // The editor's tutorial needs its HUD, which the editor opens as it starts.
                Engine.sharedEngine.dispatchShort(editor.spawnTutorial);
            });
        });
    }


    /// <summary>
    /// The shop stays locked until the UnlockShop tutorial; the upgrades tutorial chain unlocks it
    /// right before pointing at it.
    /// </summary>
    public void enableShopButton()
    {
        m_shopButton.interactable = true;
    }


    void writeBasicInfo()
    {
        UserStatusMeta userStatus = Session.sharedSession.userStatus;
        this.m_lifesCountLabel.text = userStatus.lifesNum.ToString();
        this.m_goldCountLabel.text = Helper.formatNumber(userStatus.gold);
        this.m_silverCountLabel.text = Helper.formatNumber(userStatus.silver);
        this.m_starsCountLabel.text = Helper.formatNumber(userStatus.xp);
    }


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
        // Both pending request lists count toward the badge, capped at 99.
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
    }


    void Start()
    {
        this.m_shopButton.interactable = TutorialManager.sharedManager.isTutorialCompleted(Tutorial.Type.UnlockShop);

        this.m_shopButton.onClick.AddListener(() =>
        {
            if (Session.sharedSession.showNoInternetConnectionError())
                return;

            PopupShop2.openSharedPopup();
        });

        this.m_lifesButton.onClick.AddListener(() =>
        {
            // Opens whenever lives are below the maximum.
            PopupBuyLifes2.openSharedPopupIfMust(null, false);
        });

        this.m_upgradesButton.onClick.AddListener(() =>
        {
            PopupUpgrades2.openSharedPopup(Session.sharedSession.isMyBaseUnlocked());
        });

        this.m_myBaseButton.onClick.AddListener(() =>
        {
            this.gotoMyBase();
        });

        this.m_freeGemsButton.onClick.AddListener(() =>
        {
            PopupFreeGems2.openSharedPopup();
        });

        this.writeBasicInfo();
        this.writeDefenseLogBadgeCount();
        this.writeRequestResourcesBadgeCount();

        // The callbacks can outlive this component; a destroyed GameObject tests false.
        GameObject weakSelf = base.gameObject;

        NotificationCenter.defaultCenter.addObserver(this, Session.kSessionWillSyncUserStatusNotification, delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeBasicInfo();
            }
        });

        // The server's copy of the status replaces the local one after a sync.
        NotificationCenter.defaultCenter.addObserver(this, Session.kSessionDidSyncUserStatusNotification, delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeBasicInfo();
            }
        });

        NotificationCenter.defaultCenter.addObserver(this, Session.kSessionDidReceiveUnreadDefenseLogCountNotification, delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeDefenseLogBadgeCount();
            }
        });

        NotificationCenter.defaultCenter.addObserver(this, Session.kSessionDidReceiveRequestResourcesNotificationsNotification, delegate(Notification aNotification)
        {
            if (weakSelf)
            {
                this.writeRequestResourcesBadgeCount();
            }
        });
    }

    void OnDestroy()
    {
        NotificationCenter.defaultCenter.removeObserver(this, null);
        if (HudMap2.sharedHudMap == this)
        {
            HudMap2.sharedHudMap = null;
        }
    }
}
