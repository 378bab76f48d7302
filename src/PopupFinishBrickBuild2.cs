/*
 * Lets the player finish a brick build by paying gold. One opener takes a placed brick and its
 * build time, the other a core upgrade level meta; each creates the single instance only when none
 * exists. necessaryGold prices from the level meta when one is set, else from the brick's own,
 * rounded with Helper.roundUp. The gold label and the have/don't-have nodes refresh at init and on
 * gold purchase and rewarded ad notifications. The button opens the shop when gold is short;
 * otherwise it runs the completion block, syncs the base build time for core cases and closes.
 */
using UnityEngine;
using UnityEngine.UI;

using Ad;

public class PopupFinishBrickBuild2 : Popup2 
{
	public delegate void COMPLETION_BLOCK(Brick brick, float spentGold);
	
	public static PopupFinishBrickBuild2 sharedPopup = null;
	
	[SerializeField]
	private Text m_goldValue;
	
	[SerializeField]
	private Button m_upgradeButton;
	
	[SerializeField]
	private GameObject m_infoHaveGoldNode;

	[SerializeField]
	private GameObject m_infoDontHaveGoldNode;

	private Brick m_brick;
	
	private BrickBuildTime m_brickBuildTime;

	private COMPLETION_BLOCK m_completionBlock;

	protected BrickUpgradeLevelMeta m_coreBrickUpgradeLevelMeta;

	/// <summary>
	/// Returns nothing, and when a popup already exists the arguments are dropped.
	/// </summary>
	public static void openSharedPopup(Brick brick, BrickBuildTime brickBuildTime, COMPLETION_BLOCK completionBlock)
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupFinishBrickBuild2").GetComponent<PopupFinishBrickBuild2>();
			
			newSharedPopup.brick              = brick;
			newSharedPopup.brickBuildTime     = brickBuildTime;
			newSharedPopup.completionBlock    = completionBlock;
			
			sharedPopup = newSharedPopup;
		}
	}

	public static void openSharedPopupInUpgrades(BrickUpgradeLevelMeta coreBrickUpgradeLevelMeta, COMPLETION_BLOCK completionBlock)
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupFinishBrickBuild2").GetComponent<PopupFinishBrickBuild2>();

			newSharedPopup.completionBlock    = completionBlock;
			// m_brick stays null on this path, so the metrics parameter is null and the completion
			// block receives a null brick.
			newSharedPopup.m_coreBrickUpgradeLevelMeta = coreBrickUpgradeLevelMeta;
			
			sharedPopup = newSharedPopup;
		}		
	}

    protected override string metricsTrackerGroup()
    {
        return "Popup Finish Brick Build";
    }
    
    protected override string metricsTrackerOpenCloseParam(bool isOpen)
    {    
        if (m_brick)
        {
            return m_brick.brickMeta.name;
        }
        else
        {
            return null;
        }
    }

	protected override void init()
	{
		base.init();
		
		var weakSelf = gameObject;
		NotificationCenter.defaultCenter.addObserver(this, "kDidBuyGoldNotification",
			delegate(Notification aNotification)
			{
				if(weakSelf)
				{
					showGoldInfo();
				}
			}
		);

        NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd",
            delegate (Notification aNotification)
            {
                if (weakSelf)
                {
                    showGoldInfo();
                }
            }
        );
		
		m_upgradeButton.onClick.AddListener(() =>
		{
            if(m_brick)
            {
                trackEvent("finish", m_brick.brickMeta.name);
            }

			// The price is recomputed at click time, so gold gained while the popup is open
			// counts.
			var necGold = necessaryGold;
			
			if (Session.sharedSession.userStatus.gold < necGold)
			{
				PopupShop2.openSharedPopup();
			}
			else if (null != completionBlock)
			{
				completionBlock(m_brick, necGold);

                // Runs for the upgrade-meta path or when the brick is a CoreBrick, after the
                // completion block.
                if( m_coreBrickUpgradeLevelMeta != null || (m_brick && m_brick is CoreBrick) )
                {
                    Session.sharedSession.syncMyBaseBuildTimeExternal(0);
                }
                
                onBack();
			}
		});
		
		showGoldInfo();
	}
	
	protected override void destroy()
	{
		// Clears the static reference only when it points here, so a later open loads a new
		// instance.
		if(this == sharedPopup)
		{
			sharedPopup = null;
		}
        
		base.destroy();
	}
	
	private void showGoldInfo()
	{
		var necGold = necessaryGold;
		
		if (Session.sharedSession.userStatus.gold < necGold)
		{
			m_infoDontHaveGoldNode.SetActive(true);
			m_infoHaveGoldNode.SetActive(false);
		}
		else
		{
			m_infoDontHaveGoldNode.SetActive(false);
			m_infoHaveGoldNode.SetActive(true);
		}

		// Displays the price prefixed with "x ", as in "x 13".
		m_goldValue.text = string.Format("x {0}", Helper.formatNumber(necGold));
	}
	
	internal COMPLETION_BLOCK completionBlock
	{
		get
		{
			return m_completionBlock;
		}
		set
		{
			m_completionBlock = value;
		}
	}

	public Brick brick
	{
		get
		{
			return m_brick;
		}
		set
		{
			m_brick = value;
		}
	}

	public BrickBuildTime brickBuildTime
	{
		get
		{
			return m_brickBuildTime;
		}
		set
		{
			m_brickBuildTime = value;
		}
	}

	private float necessaryGold 
	{
		get
		{
			// Requires either the level meta or m_brick to be set.
			var necGold = (m_coreBrickUpgradeLevelMeta != null) ? m_coreBrickUpgradeLevelMeta : m_brick.brickUpgradeLevelMeta;
			
			return Helper.roundUp(necGold.cost);
		}
	}
}
