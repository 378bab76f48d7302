/*
 * Shows a single shared shop popup that lists gold packs for sale, the player's gold balance and
 * an optional rewarded-video button. On init it uses the item metadata already cached on the
 * session, or requests it and hides the promotion block until the reply arrives. presentData then
 * binds items to cells by index. Tapping a cell starts an in-app purchase. On success it credits
 * gold, posts kDidBuyGoldNotification, refreshes the balance and sets the ad manager's purchase
 * flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupShop2 : Popup2 {

	public const string kDidBuyGoldNotification = "kDidBuyGoldNotification";
	public const string kWillCloseNotification = "kWillCloseNotification";
	
	[SerializeField] Text m_balanceLabel;
	[SerializeField] BuyGoldCell2[] m_buyGoldCells = new BuyGoldCell2[0];
	
	[SerializeField] GameObject m_loadingSpinner;
	[SerializeField] GameObject m_promotionInfo;
	
	[SerializeField] Button m_watchVideoButton;
	
	IAPItemMeta[] m_availableItems;
	
	public static PopupShop2 sharedPopup = null;
	/// <summary>
	/// Returns the live instance if there is one. destroy clears the static, so the next call loads
	/// a new instance from the prefab.
	/// </summary>
	public static PopupShop2 openSharedPopup() {
		if (null == sharedPopup) {
			sharedPopup = Helper.loadNativeUIElement("PopupShop2_v3").GetComponent<PopupShop2>();
		}
		return sharedPopup;
	}
	
	protected override string metricsTrackerGroup() {
		return "Popup Shop";
	}
	
	protected override void init() {
		base.init();
		
		if (null != m_watchVideoButton) {
			if (AdManager.sharedManager.haveRewardVideo("aob_rewardGems")) {
				m_watchVideoButton.onClick.AddListener(() => {
					trackEvent("watchVideoAd", null);
					AdManager.sharedManager.showRewardVideo("aob_rewardGems", true);
				});
				
				NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", (aNotification) => {
					writeBalance();
				});
				
			} else {
				// With no reward video available, the button's grandparent object is hidden, not
				// the button alone.
				m_watchVideoButton.transform.parent.parent.gameObject.SetActive(false);	
			}
		}
		
		m_availableItems = Session.sharedSession.iapItemsMeta;
		if (null == m_availableItems) {
			m_promotionInfo.SetActive(false);
			
			// The callback checks this captured GameObject so it touches no fields if the popup
			// was destroyed before the request finished.
			var weakSelf = gameObject;
			Session.sharedSession.requestIAPItemsMeta((session, error) => {
				if (!weakSelf) { return; }
				
				if (null != error) {
					UIAlertView.showErrorAlert(error);
					
				} else {
					m_availableItems = session.iapItemsMeta;
					presentData();
				}
				
				m_loadingSpinner.SetActive(false);
				// On error m_availableItems stays null, so the promotion block stays hidden.
				m_promotionInfo.SetActive(null != m_availableItems);
			});
		} else {
			m_loadingSpinner.SetActive(false);
			presentData();
		}
		
		writeBalance();
	}
	
	protected override void destroy() {
		if (this == sharedPopup) {
			sharedPopup = null;
		}
		
		base.destroy();
	}
	
	void writeBalance() {
		m_balanceLabel.text = Helper.formatNumber(Session.sharedSession.userStatus.gold);
	}
	
	void presentData() {
		// Only as many items as there are cells get bound. With 5 cells and 3 items, cells 3 and 4
		// are left unconfigured.
		for (int i = 0, end = Mathf.Min(m_buyGoldCells.Length, m_availableItems.Length); i < end; ++i) {
			var cell = m_buyGoldCells[i];
			cell.configure(m_availableItems[i], (itemMeta) => {
				startPurchase(itemMeta);
			});
		}
	}
	
	void startPurchase(IAPItemMeta itemMeta){
		IAP.sharedService.startPurchase(itemMeta.sku, true, (sku, cancel, error) => {
			// cancel is not actually an error
			if (null != error && ! cancel) {
				UIAlertView.showErrorAlert(error);
				
			} else if (!cancel && null == error) {
				trackEvent("purchased", itemMeta.sku);
				
				// add gold
				Session.sharedSession.commitUserStatusMeta(new UserStatusMeta() { gold = itemMeta.currency }, true);
				
				// Observers read the purchased amount under the "value" key.
				NotificationCenter.defaultCenter.postNotification(kDidBuyGoldNotification, null, null, new Dictionary<string, object>{
					{ "value", itemMeta.currency },
				});
				
				writeBalance();
				
				AdManager.sharedManager.adsDisabledByPurchase = true;
			}
		});
		
	}
}
