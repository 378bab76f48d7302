/*
 * Asks the player to confirm selling a brick and shows the silver they will get. Setting brick
 * computes the amount and shows it. The sell button recomputes the amount, passes the brick and
 * amount to the observer and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupSellBrick2 : Popup2
{
    public delegate void SELL_CONFIRM_OBSERVER(Brick brick, float silver);

    private SELL_CONFIRM_OBSERVER m_sellConfirmObserver;

    public static PopupSellBrick2 sharedPopup = null;

    private Brick m_brick;

    [SerializeField]
    protected Button m_sellButton;

    [SerializeField]
    protected Text costLabel;

    public static PopupSellBrick2 openSharedPopup(Brick brick, SELL_CONFIRM_OBSERVER observer)
    {
        // If a popup is already open, both arguments are ignored and the open popup keeps its
        // brick and observer.
        if (null == sharedPopup)
        {
            PopupSellBrick2 popup = Helper.loadNativeUIElement("PopupSellBrick2").GetComponent<PopupSellBrick2>();
            popup.brick = brick;
            popup.sellConfirmObserver = observer;
            sharedPopup = popup;
        }
        return sharedPopup;
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Sell Brick";
    }

    protected override string metricsTrackerOpenCloseParam(bool isOpen)
    {
        // Tags the open and close metrics with the brick's name.
        return brick.brickMeta.name;
    }

    protected override void init()
    {
        base.init();
        m_sellButton.onClick.AddListener(delegate {
            trackEvent("selled", brick.brickMeta.name);
            float silver;
            // Recomputed at tap time from the brick and global settings rather than read back from
            // the label.
            computeResources(out silver);
            if (m_sellConfirmObserver != null)
            {
                m_sellConfirmObserver(m_brick, silver);
            }
            onBack();
        });
    }

    protected override void destroy()
    {
        if (this == sharedPopup)
        {
            sharedPopup = null;
        }
        base.destroy();
    }

    /// <summary>
    /// Sums sellBrickResourcesPercent percent of every upgrade level's cost up to the current one,
    /// each rounded up. For example, costs 100 and 300 at 40% give 40 + 120 = 160.
    /// </summary>
    private void computeResources(out float silver)
    {
        silver = 0;
        // The loop includes the current index, so index 0 counts only the first level's cost and
        // index 2 counts three levels.
        for (int level = 0; level <= m_brick.brickUpgradeLevelMeta.index; level++)
        {
            BrickUpgradeLevelMeta upgradeLevel = m_brick.brickMeta.upgradeLevels[level];
            silver += Helper.roundUp(upgradeLevel.cost * Session.sharedSession.globalSettings.sellBrickResourcesPercent / 100.0f);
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
            // Assigning a brick updates the cost label at once, so costLabel and the brick's meta
            // must already be set.
            m_brick = value;
            float silver;
            computeResources(out silver);
            costLabel.text = Helper.formatNumber(silver);
        }    
    }

    public SELL_CONFIRM_OBSERVER sellConfirmObserver
    {
        get
        {
            return m_sellConfirmObserver;
        }
        set
        {
            m_sellConfirmObserver = value;
        }    
    }
}
