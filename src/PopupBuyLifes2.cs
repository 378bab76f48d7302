/*
 * Popup that refills lives either for gold or, when a rewarded video is available, by watching an
 * ad. Callers go through openSharedPopupIfMust, which opens at most one instance at a time through
 * the static sharedPopup reference; destroy clears that reference again. init wires the buttons.
 * Buying commits a UserStatusMeta with lives at the maximum and gold as minus the price. A reward
 * notification for the matching place commits the rewarded lives. Both paths call the optional
 * completion block with the committed lifesNum and then close the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupBuyLifes2:Popup2 {
    #region Inner Types

    public delegate void COMPLETION_BLOCK(int lifesNum);

    #endregion

    #region Static Fields

    /// <summary>
    /// The instance currently open, if any. A new popup is loaded only while this is null.
    /// </summary>
    private static PopupBuyLifes2 sharedPopup = null;

    #endregion

    #region Fields

    private COMPLETION_BLOCK m_completionBlock;

    public UIButtonNative buyButton;
    public Text gemsText;
    public UIButtonNative watchAdButton;
    public GameObject watchAdBanner1;
    public GameObject watchAdBanner2;

    #endregion

    #region Methods

    /// <summary>
    /// If a popup is already open, nothing is loaded and the given completion block is dropped; the
    /// open popup keeps its own.
    /// </summary>
    private static void openSharedPopup(COMPLETION_BLOCK completionBlock) {
        if (sharedPopup == null) {
            PopupBuyLifes2 popup = Helper.loadNativeUIElement("BuyLifesPopup2").GetComponent<PopupBuyLifes2>();
            popup.completionBlock = completionBlock;
            sharedPopup = popup;
        }
    }

    /// <summary>
    /// With restrict false, the popup opens whenever lives are below the maximum. With restrict
    /// true (the default), it opens only at zero lives or fewer. Returns true when an open was
    /// requested, even if one was already showing. Example: with a maximum of 5 and 3 lives, it
    /// opens with restrict false and returns false with restrict true.
    /// </summary>
    public static bool openSharedPopupIfMust(COMPLETION_BLOCK completionBlock = null, bool restrict = true) {
        if (!restrict && Session.sharedSession.userStatus.lifesNum < Session.sharedSession.globalSettings.maximumLifesNum) {
            openSharedPopup(completionBlock);
            return true;
        }

        if (restrict && Session.sharedSession.userStatus.lifesNum <= 0) {
            openSharedPopup(completionBlock);
            return true;
        }

        return false;
    }

    protected override string metricsTrackerGroup() {
        return "Popup Buy Lifes";
    }

    protected override void init() {
        base.init();

        // The price shown and charged is the global fillLifesGold setting, read through
        // necessaryGold.
        gemsText.text = Helper.formatNumber(necessaryGold);

        // With too little gold, the shop opens and this popup stays open. Otherwise gold is
        // charged, the completion block runs, and the popup closes.
        buyButton.trigger = delegate(UIButtonNative sender) {
            trackEvent("buy");

            // no enough gold
            if (Session.sharedSession.userStatus.gold < necessaryGold) {
                PopupShop2.openSharedPopup();
                return;
            }
            
            // buy lifes
            UserStatusMeta userStatus = new UserStatusMeta();
            // The meta carries the changes to commit: lifesNum at the global maximum, and gold as
            // the negative price.
            userStatus.lifesNum = Session.sharedSession.globalSettings.maximumLifesNum;
            userStatus.gold = -necessaryGold;            
            Session.sharedSession.commitUserStatusMeta(userStatus);

            if (m_completionBlock != null) {
                m_completionBlock(userStatus.lifesNum);
            }

            onBack();
        };

        // see ad buttons
        if (AdManager.sharedManager.haveRewardVideo("aob_reward1Life")) {
            watchAdButton.trigger = delegate(UIButtonNative sender) {
                trackEvent("watchAd");
                AdManager.sharedManager.showRewardVideo("aob_reward1Life");
            };
        
            // reward ad nitification
            NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", delegate(Notification aNotification) {
                Dictionary userInfo = aNotification.userInfo;
                string place = userInfo.stringValueForKey("place");
                if ("aob_reward1Life".Equals(place)) {
                    int reward = userInfo.intValueForKey("reward");
                    if (reward > 0) {
                        UserStatusMeta userStatus = new UserStatusMeta();
                        // A fresh meta starts from its default lifesNum. What is committed and
                        // passed to the completion block is the reward added to that default.
                        userStatus.lifesNum += reward;
                    
                        Session.sharedSession.commitUserStatusMeta(userStatus);

                        if (m_completionBlock != null) {
                            m_completionBlock(userStatus.lifesNum);
                        }
                        
                        onBack();
                    }
                }
            });        
        }
        else {
            watchAdButton.gameObject.SetActive(false);
            watchAdBanner1.SetActive(false);
            watchAdBanner2.SetActive(false);
        }
    }

    protected override void destroy() {
        base.destroy();

        // Only the tracked instance clears the static reference, so destroying any other instance
        // leaves the open popup registered.
        if (this == sharedPopup) {
            sharedPopup = null;
        }
    }

    #endregion

    #region Properties

    internal COMPLETION_BLOCK completionBlock {
        get { return m_completionBlock; }
        set { m_completionBlock = value; }
    }

    private float necessaryGold {
        get {
            return Session.sharedSession.globalSettings.fillLifesGold;
        }
    }

    #endregion
}
