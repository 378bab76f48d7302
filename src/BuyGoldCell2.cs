/*
 * Shows one purchasable currency pack with its formatted amount and price. A tap on its buy button
 * goes to the observer given in configure, along with the pack's item data.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuyGoldCell2 : MonoBehaviour
{
    public delegate void START_BUY_OBSERVER(IAPItemMeta itemMeta);

    [SerializeField]
    Text m_countLabel;

    [SerializeField]
    Text m_priceLabel;

    [SerializeField]
    Button m_buyButton;

    private IAPItemMeta m_itemMeta;

    private START_BUY_OBSERVER m_startBuyObserver;

    void Start()
    {
        // The listener reads the fields only when tapped, so configure can run before or after
        // Start. A tap before any observer is set does nothing.
        m_buyButton.onClick.AddListener(delegate {
            if (m_startBuyObserver != null)
            {
                m_startBuyObserver(m_itemMeta);
            }
        });
    }

    public void configure(IAPItemMeta itemMeta, START_BUY_OBSERVER observer)
    {
        m_itemMeta = itemMeta;
        m_countLabel.text = Helper.formatNumber(m_itemMeta.currency);
        m_priceLabel.text = m_itemMeta.price;
        m_startBuyObserver = observer;
    }
}
