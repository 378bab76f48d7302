/*
 * Profile popup showing the player's name, xp as stars and gold, with connect or disconnect panels
 * by Facebook login state. The isBusyConnecting setter acts as the refresh: it sets the connect
 * button's loading state and, when false, rereads name and status before syncing the panels. The
 * connect button opens the Facebook login popup, whose messages drive that state. The optional
 * reset button, after confirmation, wipes the save, tutorials and map info and reopens the map.
 */
using UnityEngine;
using UnityEngine.UI;


public class PopupProfile2 : Popup2 {
	
	public static PopupProfile2 sharedPopup = null;
				
	[SerializeField]
	private Text m_userNameText;
		
	[SerializeField]
	private Text m_starsText;
		
	[SerializeField]
	private Text m_gemsText;
	
	[SerializeField]
	private GameObject m_connectPopup;
	
	[SerializeField]
	private UIButtonNative m_connectButton;
		
	[SerializeField]
	private GameObject m_disconnectPopup;
		
	[SerializeField]
	private UIButtonNative m_disconnectButton;
	
	[SerializeField]
	private UIButtonNative m_resetProfileButton;
	
	public static PopupProfile2 openSharedPopup(){
		if(null == sharedPopup){
			PopupProfile2 popup = Helper.loadNativeUIElement("ProfilePopup2").GetComponent<PopupProfile2>();
			sharedPopup = popup;
		}
		return sharedPopup;
	}
	
	protected override string metricsTrackerGroup(){
		return "Popup Profile";
	}
		
	protected override void init(){
		base.init();
		
		m_connectButton.trigger = (senderBtn) => {
			// Connecting is offered only when not yet linked and a map exists.
			if(!this.isLinkedWithFacebook && null != Map.sharedMap){
				this.trackEvent("facebookConnect");
				LoginFbPopup2.openSharedPopup().observer = (sender, message, error) => {
					// Busy only while the connect has started; any later message stops the loading
					// state and refreshes labels.
					this.isBusyConnecting = (message == LoginFbPopup2.Message.ConnectStarted);
					bool isLinkedNow = (message == LoginFbPopup2.Message.Connected);
					m_connectPopup.SetActive(!isLinkedNow);
					m_disconnectPopup.SetActive(isLinkedNow);
				};
			}
		};
		
		m_disconnectButton.trigger = (sender) => {
			this.trackEvent("facebookLogout");
			Session.sharedSession.logoutFacebook();
			this.isBusyConnecting = false;
		};
		
		this.isBusyConnecting = false;
		
		// The reset button is optional in the prefab, so its absence is skipped.
		if(m_resetProfileButton){
			m_resetProfileButton.trigger = (sender) => {
				
				UIAlertView.showAlertWithTitle(
					"Are you sure that you want to reset your profile?",
					"Reseting your profile will erase all your game progress, your Base and your currency.",
					"Reset", 
					"Cancel",
					null,
					(alertView, option) => {
						if (option == UIAlertView.Option.Ok){
							Session.sharedSession.resetSaveGame();
							TutorialManager.sharedManager.resetAllTutorials();
							MapInfo.sharedMapInfo = new MapInfo();
							Map.reopenSharedMap();
							this.onBack();
						}
					}
				);
				
			};
		}
	}
	
	protected override void destroy(){
		if(this == sharedPopup){
			sharedPopup = null;
		}
		
		base.destroy();
	}

	private bool isBusyConnecting {
		get {
			return m_connectButton.loading;
		}
		set {
			m_connectButton.loading = value;
			if(value == false){
				UserMeta userMeta = Session.sharedSession.user;
				UserStatusMeta userStatusMeta = userMeta.status;
				
				string cachedUserName = Session.sharedSession.gameCenterUserDisplayNameCached;
				string gcUserName = GameCenter.sharedInstance.userDisplayName;
				// Caches the Game Center name the first time it is available while no cached name
				// exists.
				if(string.IsNullOrEmpty(cachedUserName) && !string.IsNullOrEmpty(gcUserName)){
					// Game center gets ready after the profile is loaded
					Session.sharedSession.gameCenterUserDisplayNameCached = cachedUserName = gcUserName;
				}
				
				// Prefers the live Game Center name and falls back to the cached one.
				string userName = !string.IsNullOrEmpty(gcUserName) ? gcUserName : cachedUserName;
				
				m_userNameText.text = userMeta.fullNameEx(userName);
				m_starsText.text = Helper.formatNumber(userStatusMeta.xp);
				m_gemsText.text = Helper.formatNumber(userStatusMeta.gold);
			}
			
			m_connectPopup.SetActive(!this.isLinkedWithFacebook);
			m_disconnectPopup.SetActive(this.isLinkedWithFacebook);
		}
	}
	
	/// <summary>
	/// Read live from the session each time; the setter ignores assignments.
	/// </summary>
	private bool isLinkedWithFacebook {
		get {
			return Session.sharedSession.isFacebookLoggedIn();
		}
		set {}
	}
}
