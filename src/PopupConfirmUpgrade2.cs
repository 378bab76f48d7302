/*
 * Asks the player to confirm upgrading an IUpgradable, showing the current and next level icons,
 * the prompt texts and the cost, plus the player's silver and gold. openSharedPopup creates the
 * single instance and assigns the upgradable, whose setter fills the view through showInfo. On
 * confirm, enough silver upgrades at once; otherwise a not-enough-silver popup opens, and its
 * callback sends the gold spent into the same performUpgrade. performUpgrade applies the upgrade,
 * notifies the observer, requests a smart ad and closes. The bank labels refresh on every session
 * sync notification.
 */
using UnityEngine;
using UnityEngine.UI;

using Ad;
using Metrics;
using static Engine;

public class PopupConfirmUpgrade2 : Popup2 
{
	public delegate void UPGRADE_OBSERVER(PopupConfirmUpgrade2 sender, IUpgradable upgradable, bool didUpgrade);		
	
	public static PopupConfirmUpgrade2 sharedPopup = null;
	
	[SerializeField]
	private Image m_prevIcon;
	
	[SerializeField]
	private GameObject m_prevIconGO;
	
	[SerializeField]
	private Text m_prevText;

	
	[SerializeField]
	private Image m_nextIcon;
	
	[SerializeField]
	private GameObject m_nextIconGO;
	
	[SerializeField]
	private Text m_nextText;	
	
	[SerializeField]
	private Text m_diffText;

	[SerializeField]
	private Text m_diffSubText;
	
	[SerializeField]
	private Text m_costText;
	
	[SerializeField]
	private UIButtonNative m_confirmButton;
	
	private UPGRADE_OBSERVER m_upgradeObserver;
	
	private IUpgradable m_upgradable;
	
	[SerializeField]
	private GameObject m_mainTitle;
	
	[SerializeField]
	private Text m_silverLabel;
	
	[SerializeField]
	private Text m_gemsLabel;

	
	/// <summary>
	/// When a popup already exists, both arguments are ignored and the existing instance is
	/// returned as it was.
	/// </summary>
	public static PopupConfirmUpgrade2 openSharedPopup(IUpgradable upgradable, UPGRADE_OBSERVER upgradeObserver)
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupConfirmUpgrade2").GetComponent<PopupConfirmUpgrade2>();
			
			// This setter does all of the view filling, so it runs here, straight after the prefab
			// is loaded.
			newSharedPopup.upgradable        = upgradable;
			newSharedPopup.upgradeObserver = upgradeObserver;
			
			sharedPopup = newSharedPopup;
		}
		
		return sharedPopup;
	}

    protected override string metricsTrackerGroup()
    {
        return "Popup Confirm Upgrade";
    }
    
    /// <summary>
    /// Returns null while no upgradable is assigned.
    /// </summary>
    protected override string metricsTrackerOpenCloseParam(bool isOpen)
    {    
        if(m_upgradable != null)
        {
            return m_upgradable.trackingName;
        }
        else
        {
            return null;
        }
    }
	
	protected override void init()
	{
		base.init();
		
		m_confirmButton.trigger = delegate (UIButtonNative sender)
									{
                                        // Dereferences m_upgradable, so confirm requires an
                                        // upgradable to have been set.
                                        trackEvent("confirm",      m_upgradable.trackingName);

                                        if (UpgradableHelper.hasEnoughSilver(this.upgradable))
										{
											performUpgrade(0);
										}
										else
										{
                                            // The silver popup reports the gold it spent, and that
                                            // amount is passed to the upgrade in place of 0.
                                            PopupNotEnoughSilverToUpgrade2.openSharedPopup(this.upgradable.cost, this.upgradable.trackingName,
                                                delegate (float spentGold)
                                                {
                                                    performUpgrade(spentGold);
                                                }
                                            );
										}
									};
		
		var weakSelf = gameObject;
		NotificationCenter.defaultCenter.addObserver(this, "kSessionWillSyncUserStatusNotification",
			delegate(Notification aNotification)
			{
				// The captured GameObject turns false once destroyed, so a sync after the popup is
				// gone does not write to its labels.
				if(weakSelf)
				{
					this.writeBankInfo();
				}
			}
		);
		
		this.writeBankInfo();
	}
	
	private void writeBankInfo()
	{
		var userStatusMeta = Session.sharedSession.userStatus;

		m_silverLabel.text = Helper.formatNumber(userStatusMeta.silver);
		m_gemsLabel.text   = Helper.formatNumber(userStatusMeta.gold);
	}
	
	protected IUpgradable upgradable
	{
        get
        {
            return m_upgradable;
        }
        set
        {
            m_upgradable = value;

            // The current level and the one above are shown; level 3 gives "Level 3" and "Level
            // 4".
            showInfo(UpgradableIconType.Prev, value.level,     m_prevIcon, m_prevIconGO, m_prevText);
            showInfo(UpgradableIconType.Next, value.level + 1, m_nextIcon, m_nextIconGO, m_nextText);
            
            m_diffText.text    = upgradable.prompt;
			m_diffSubText.text = upgradable.promptSubtitle;
			
			m_costText.text    = Helper.formatNumber((long)upgradable.cost);
		}
	}
	
	protected UPGRADE_OBSERVER upgradeObserver
	{
		get
		{
			return m_upgradeObserver;
		}
		set
		{
			m_upgradeObserver = value;
		}
	}

	private void showInfo(UpgradableIconType iconType, int level, Image image, GameObject imageGO, Text text)
	{
        var iconResource = upgradable.icon(iconType);
		
		// With no icon resource the Image is hidden, and the object from iconGameObject is shown
		// in imageGO instead.
		if (iconResource == null)
		{
			image.gameObject.SetActive(false);
		}
		else
		{
			image.sprite = iconResource.sprite;
			
			image.SetNativeSize();

            var transform = image.rectTransform;

			// After SetNativeSize the scale is divided by 75, so a scale of 1 becomes about
			// 0.0133; the resource offset is likewise divided by 100 before it is added to the
			// position.
			transform.localScale = transform.localScale / 75;

			image.transform.localPosition += (Vector3)iconResource.offset / 100;

			imageGO.SetActive(false);
		}

		if (iconResource == null)
		{
			imageGO.SetActive(true);

            // The object is parented with worldPositionStays false and its scale and position are
            // reset, so it sits at the holder's origin, and imageGO is put on the UI layer.
            var spinningGO = upgradable.iconGameObject(iconType);

			spinningGO.transform.SetParent(imageGO.transform, false);
			spinningGO.transform.localScale    = Vector3.one;
			spinningGO.transform.localPosition = Vector3.zero;

			Helper.setGameObjectLayer(imageGO, "UI", true);
		}

		text.text = string.Format("Level {0}", level);
	}
	
	private void performUpgrade(float spentGold)
	{
		// Order: apply the upgrade, report didUpgrade true to the observer, request the ad for the
		// upgradable's placement, then close.
		UpgradableHelper.upgrade(upgradable, spentGold);

		if (upgradeObserver != null)
		{
			upgradeObserver(this, upgradable, true);
		}
		
        AdManager.sharedManager.showSmartAd(upgradable.smartAdPlace);
		
		onBack();
	}
	
	/// <summary>
	/// Bypasses the silver check and the confirm tracking event and upgrades with no gold spent.
	/// </summary>
	internal void doUpgradeForcedByTutorial()
	{
		performUpgrade(0);
	}
	
	internal void hideMainTitle()
	{
		m_mainTitle.SetActive(false);
	}
}
