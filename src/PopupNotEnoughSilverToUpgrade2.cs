/*
 * Offers gold to cover the silver missing for an upgrade. openSharedPopup sets the cost, tracking
 * parameter and completion callback on a new instance, and the silver setter writes the gold-cost
 * label from current balances. The buy button opens the shop while gold is short; otherwise it
 * passes the gold cost to the callback and closes. Gold purchase and rewarded-ad notifications
 * recolour the cost and relabel the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupNotEnoughSilverToUpgrade2 : Popup2 {
	/// <summary>
	/// Receives the gold amount needed, as computed by necessaryGold when the buy button is tapped.
	/// </summary>
	public delegate void COMPLETION_BLOCK(float spentGold);
	
	public static PopupNotEnoughSilverToUpgrade2 sharedPopup = null;
	
	private COMPLETION_BLOCK m_completionBlock = null;
		
	[SerializeField]
	private Text m_silverBankText;
		
	[SerializeField]
	private Text m_goldBankText;
		
	[SerializeField]
	private Text m_goldValue;
		
	[SerializeField]
	private UIButtonNative m_buyButton;
		
	[SerializeField]
	private Text m_buyButtonText;
		
	[SerializeField]
	private UIButtonNative m_freeGemsButton;
	
	private float m_silver = 0f;
	private string m_trackingParam = null;
	
	/// <summary>
	/// Does nothing if a popup is already open, so arguments from a second call are dropped.
	/// </summary>
	public static void openSharedPopup(float silver, string trackingParam, PopupNotEnoughSilverToUpgrade2.COMPLETION_BLOCK completionBlock){
		if(null == sharedPopup){
			PopupNotEnoughSilverToUpgrade2 popup = Helper.loadNativeUIElement("PopupNotEnoughSilverToUpgrade2").GetComponent<PopupNotEnoughSilverToUpgrade2>();
			popup.silver = silver;
			popup.trackingParam = trackingParam;
			popup.completionBlock = completionBlock;
			
			sharedPopup = popup;
		}
	}
	
	protected override string metricsTrackerGroup(){
		return "Popup Not Enough Silver to Upgrade";
	}
	
	protected override string metricsTrackerOpenCloseParam(bool isOpen){
		return this.trackingParam;
	}
	
	
	protected override void init(){
		base.init();
		
		UserStatusMeta userStatusMeta = Session.sharedSession.userStatus;
		m_silverBankText.text = Helper.formatNumber(userStatusMeta.silver);
		m_goldBankText.text = Helper.formatNumber(userStatusMeta.gold);
		
		m_buyButton.trigger = (sender) => {
			this.trackEvent("buyGems", this.trackingParam);
			// Re-evaluated on each tap, since gold may have changed through the shop or a reward
			// video.
			if(Session.sharedSession.userStatus.gold < this.necessaryGold){
				PopupShop2.openSharedPopup();
			} else {
				// Without a completion block the popup stays open after the tap.
				if(m_completionBlock != null){
					m_completionBlock(this.necessaryGold);
					// close the popup
					base.onBack();
				}
			}
		};
		
		m_freeGemsButton.trigger = (sender) => {
			this.trackEvent("getFreeGems", this.trackingParam);
			AdManager.sharedManager.showRewardVideo("aob_rewardGems");
		};
		
		// The GameObject is captured so the handlers can skip refreshing once it has been
		// destroyed.
		GameObject weakSelf = this.gameObject;
		
		NotificationCenter.defaultCenter.addObserver(this, "kDidBuyGoldNotification", (Notification aNotification) => {
			if(weakSelf)
				this.showGoldInfo();
		});
		
		NotificationCenter.defaultCenter.addObserver(this, "AdProviderNotification.kRewardedAd", (Notification aNotification) => {
			if(weakSelf)
				this.showGoldInfo();
		});
				
		this.showGoldInfo();
	}
	
	protected override void destroy(){
		base.destroy();
		if(this == sharedPopup){
			sharedPopup = null;
		}
	}
	
	public override void onBack(){
		AdManager.sharedManager.showSmartAd("aob_cancelInsufficientResourcesDialogue", 1);
		
		base.onBack();
	}
	
	private void showGoldInfo(){
		// Short of gold gives a red cost and a "buy Gems" button; enough gives white and "use
		// Gems".
		if(Session.sharedSession.userStatus.gold < this.necessaryGold){
			m_goldValue.color = Color.red;
			m_buyButtonText.text = "buy Gems";
		} else {
			m_goldValue.color = Color.white;
			m_buyButtonText.text = "use Gems";
		}
	}
	
	/// <summary>
	/// Missing silver converted at gold2Silver and rounded up by Helper.roundUp: cost 1000, balance
	/// 400, rate 100 gives 6; if the balance covers the cost Max yields 0.
	/// </summary>
	private float necessaryGold {get{
		return Helper.roundUp(Mathf.Max(0, m_silver - Session.sharedSession.userStatus.silver) / Session.sharedSession.globalSettings.gold2Silver);
	}}
	
	/// <summary>
	/// The label is written only here from balances at that moment; later notifications recolour it
	/// but don't recompute the number.
	/// </summary>
	internal float silver {
		get {return m_silver;}
		set {
			m_silver = value;
			m_goldValue.text = string.Format("x {0}", Helper.formatNumber(this.necessaryGold));
		}
	}
	
	internal string trackingParam {
		get {return m_trackingParam;}
		set {m_trackingParam = value;}
	}
	
	public PopupNotEnoughSilverToUpgrade2.COMPLETION_BLOCK completionBlock {
		get {return m_completionBlock;}
		set {m_completionBlock = value;}
	}
}
