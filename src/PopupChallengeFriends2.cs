/*
 * Lists the player's Facebook friends one page at a time and lets the player attack a friend or a
 * random opponent. update calls loadMoreFriends every frame; it fetches a page of kBucketSize only
 * when more rows are wanted (at start, or after a row near the end is requested), no page is in
 * flight, and the connect module is hidden. Each page is appended, the table is reloaded, and user
 * data is requested for those friends, then matched into their FriendMeta objects and pushed into
 * visible cells. When scrolling stops, user data is requested for visible friends still missing
 * it. Attacks open the attack-confirm popup, and a random search locks the back and connect
 * buttons until it answers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class PopupChallengeFriends2 : Popup2, UITableViewNative.IDelegate
{
	/// <summary>
	/// Page size for each friends request; the request offset is the number of friends already
	/// loaded.
	/// </summary>
	private const int kBucketSize = 50;

	public static PopupChallengeFriends2 sharedPopup = null;

	[SerializeField()] private UITableViewNative	m_tableView					= null;
	[SerializeField()] private GameObject			m_connectModule				= null;
	[SerializeField()] private UIButtonNative		m_connectButton				= null;
	[SerializeField()] private UIButtonNative		m_randomChallengeButton		= null;
	[SerializeField()] private GameObject			m_loadingSpinner			= null;
	[SerializeField()] private GameObject			m_noFriendsModule			= null;

	private List<FriendMeta>						m_friendsList				= new List<FriendMeta>();
	private List<FriendMeta>						m_invitableFriendsList		= new List<FriendMeta>();

	private bool									m_isLoadingMoreFriends		= false;
	/// <summary>
	/// Set after the first non-empty page, so a later empty page does not show the no-friends
	/// module.
	/// </summary>
	private bool									m_isHavingFriendsThatInstalledGame = false;
	
	private bool									m_mustLoadMoreFriends		= true;
	private bool									m_showInvitables			= false;

	public static PopupChallengeFriends2 openSharedPopup()
	{
		if(null == sharedPopup)
		{
			PopupChallengeFriends2 popup	= Helper.loadNativeUIElement("PopupChallangeFriends2_Stream").GetComponent<PopupChallengeFriends2>();
			sharedPopup = popup;
		}

		return sharedPopup;
	}

	public static void activateSharedPopup(bool flag)
	{
		if(null != sharedPopup)
		{
			sharedPopup.gameObject.SetActive(flag);
		}
	}
	
	public static void destroySharedPopup()
	{
		if(null != sharedPopup)
		{
			GameObject.Destroy(sharedPopup.gameObject);
			sharedPopup = null;
		}
	}

	protected override string metricsTrackerGroup()
	{
		return "Popup Challenge Friends";
	}

	protected override void init ()
	{
		base.init ();
		m_noFriendsModule.SetActive(false);

		if(isConnectedWithFacebook)
		{
			m_connectModule.SetActive(false);
		}
		else
		{
			m_connectButton.trigger = delegate(UIButtonNative senderBtn) {

				trackEvent("facebookConnect");

				LoginFbPopup2.openSharedPopup().observer = delegate(LoginFbPopup2 sender, LoginFbPopup2.Message message, Error error) 
				{ 
					// The connect module hides once login succeeds, which turns
					// isFriendsApiUsafeEnabled on and lets loadMoreFriends start.
					m_connectModule.SetActive(message != LoginFbPopup2.Message.Connected);
				};
			};
		}

		m_randomChallengeButton.trigger = delegate(UIButtonNative sender) 
		{ 
			trackEvent("randomChallenge");

			// Mandatory buy lives

			if(PopupBuyLifes2.openSharedPopupIfMust(null, true))
			{
				return;
			}

			// The button's loading flag also serves as the lock against starting a second search
			// at the same time.
			if(isRandomChallenge)
			{
				return;
			}
			
			isRandomChallenge = true;
			
			loadRandomChallengeSafe();
		};

		m_tableView.Delegate = this;
	}

	private void loadRandomChallengeSafe()
	{
		Session.sharedSession.requestRandomUserMeta(delegate(Session session, UserMeta userMeta, Error error) {

			// Cleared first so that an error unlocks the buttons; the retry branch below sets it
			// again.
			isRandomChallenge = false;

			if(null != error)
			{
				UIAlertView.showErrorAlert(error);
				return;
			}

			// A reply is unusable when it lacks a user or a status, or when its base level data
			// exists but is invalid; missing base level data is accepted here. Unusable replies
			// are retried after 0.1 seconds, with no limit on retries.
			if(null == userMeta || null == userMeta.status || (null != userMeta.baseLevelMeta && !userMeta.baseLevelMeta.isValid))
			{
				// Load again
				isRandomChallenge = true;
				
				Engine.sharedEngine.dispatchAfter(0.1f, delegate() 
				                                  {
					loadRandomChallengeSafe();
				});
			}
			else
			{
				PopupChallengeFriendsAttackConfirm2 popup = PopupChallengeFriendsAttackConfirm2.openSharedPopup(userMeta);
				if(null != popup)
				{
					// Everything was OK
				}
			}
		});
	}


	protected override void update ()
	{
		base.update ();

		// The spinner shows while connected, with nothing loaded yet and the no-friends module
		// hidden.
		m_loadingSpinner.gameObject.SetActive(isFriendsApiUsafeEnabled && m_friendsList.Count == 0 && !m_noFriendsModule.activeSelf);

		loadMoreFriends();
	}

	private bool isConnectedWithFacebook
	{
		get { return Session.sharedSession.isFacebookLoggedIn();			}
		set { ; }
	}

	private bool isFriendsApiUsafeEnabled
	{
		get { return !m_connectModule.activeSelf;							}
		set { ; }
	}

	private bool isRandomChallenge
	{
		get { return m_randomChallengeButton.loading;						}
		set { 
			m_randomChallengeButton.loading = value;
			// While a random search runs, back and connect are disabled as well as the random
			// button.
			backButton.userInteractionEnabled = !value;
			m_connectButton.userInteractionEnabled = !value;
		}
	}

	private void loadMoreFriends()
	{
		// The flag is cleared at once, so only a later cellForRow near the end of the list asks
		// for another page.
		if(m_mustLoadMoreFriends && !m_isLoadingMoreFriends && isFriendsApiUsafeEnabled) 
		{
			m_mustLoadMoreFriends		= false;
			m_isLoadingMoreFriends		= true;
			
			GameObject weakSelf			= gameObject;
			// Captured so the reply is stored in the list chosen when the request was sent.
			bool invitables				= m_showInvitables;
			
			// The offset is the loaded count, so after two full pages the next request starts at
			// 100.
			Session.sharedSession.loadFacebookFriends(invitables, m_friendsList.Count, kBucketSize, 
			                                          delegate(Session session, int totalFriends, FriendMeta[] loadedFriends, Error error) {
				if(!weakSelf)
				{
					return;
				}
				
				// Cleared on every reply, so the table can ask again after an empty or failed page.
				m_isLoadingMoreFriends		= false;

				if(null != loadedFriends && loadedFriends.Length > 0)
				{
					if(invitables)
					{
						m_invitableFriendsList.AddRange(loadedFriends);
					}
					else
					{
						m_friendsList.AddRange(loadedFriends);
					}

					m_tableView.reloadDataIfMust();
					m_isHavingFriendsThatInstalledGame = true;
					m_noFriendsModule.SetActive(false);

					loadFriendsMetaUserMeta(loadedFriends);
				}
				else if(!m_isHavingFriendsThatInstalledGame)
				{
					m_noFriendsModule.SetActive(true);
				}
			}
			);
		}
	}

	private void loadFriendsMetaUserMeta(FriendMeta[] array)
	{
		if(null == array || array.Length == 0)
		{
			return;
		}

		GameObject weakSelf			= gameObject;
		bool invitables				= m_showInvitables;
		
		Session.sharedSession.requestUserMetaForSocialFriends(array, 
		                                                      delegate(Session _session, UserMeta[] userMeta, Error _error) 
		                                                      {
			if(!weakSelf)
			{
				return;
			}

			if(null != userMeta && userMeta.Length > 0)
			{
				if(invitables)
				{
					syncUserMetaWithFriends(userMeta, array);
				}
				else
				{
					syncUserMetaWithFriends(userMeta, array);
				}
			}
		});


	}

	private void syncUserMetaWithFriends(UserMeta[] userMeta, FriendMeta[] friends)
	{
		// Only visible cells are refreshed; other friends keep the data in their FriendMeta, and a
		// cell shows it when bound to them, because the friendMeta setter calls syncUserMeta.
		UITableViewCellNative[] cells		= m_tableView.visibleCells;

		foreach(FriendMeta friendMeta in friends)
		{
			foreach(UserMeta userMetaItem in userMeta)
			{
				// setUserMeta reports whether this item belongs to the friend; the first match
				// ends the inner search.
				bool metchFound = friendMeta.setUserMeta(userMetaItem);
				if(metchFound)
				{
					// Loop in the UI rows
					foreach(ChallengeFriendCell2 row in cells)
					{
						if(row.friendMeta == friendMeta)
						{
							row.syncUserMeta();
							break;
						}
					}
					break;
				}
			}
		}
	}
	
	public int tableView_numberOfSections(UITableViewNative tableView)
	{
		return 1;
	}
	
	public int tableView_numberOfRowsInSection(UITableViewNative tableView, int section)
	{
		if(section == 0)
		{
			return m_friendsList.Count;
		}

		return 0;
	}
	
	public float tableView_sizeForRow(UITableViewNative tableView, int section, int row)
	{
		return 360;
	}
	
	public UITableViewCellNative tableView_cellForRow(UITableViewNative tableView, int section, int row)
	{
		if(section == 0)
		{
			// Rows within 25 of the end flag another page: with 50 loaded, row 26 gives |26 - 50|
			// = 24 and triggers it, while row 25 does not.
			if(Mathf.Abs(row - m_friendsList.Count) < 25)
			{
				m_mustLoadMoreFriends		= true;
			}
			
			GameObject weakSelf				= gameObject;

			// Captured so each row's attack can check whether a random search is already running.
			UIButtonNative randomChallengeButton = m_randomChallengeButton;

			ChallengeFriendCell2 cell		= (ChallengeFriendCell2)tableView.dequeReusableCellWithReuseIdentifier("cell", section, row);
			cell.friendMeta					= m_friendsList[row];
			cell.attackObserver 			= delegate(FriendMeta friendMeta) {

				if(!weakSelf)
				{
					return;
				}

				// Check if we are dowloading already a random user
				if(randomChallengeButton.loading)
				{
					return;
				}

				// Mandatory buy lives

				if(PopupBuyLifes2.openSharedPopupIfMust(null, true))
				{
					return;
				}

				// A friend whose user data has not arrived yet opens nothing.
				if(null != friendMeta && null != friendMeta.userMeta)
				{
					PopupChallengeFriendsAttackConfirm2 popup	= PopupChallengeFriendsAttackConfirm2.openSharedPopup(friendMeta.userMeta);
					if(null != popup)
					{
						// Everything was OK!
					}
				}
			};
			
			return cell;
		}

		return null;
	}
	
	public void tableView_didStartScroll(UITableViewNative tableView)
	{
	}
	
	/// <summary>
	/// Collects the visible friends still lacking user data and requests it in a single batch.
	/// </summary>
	public void tableView_didEndScroll(UITableViewNative tableView)
	{
		UITableViewCellNative[] cells		= tableView.visibleCells;
		
		List<FriendMeta> friendsToLoadMeta	= new List<FriendMeta>();
		foreach(ChallengeFriendCell2 cell in cells)
		{
			if(null != cell.friendMeta && null == cell.friendMeta.userMeta)
			{
				friendsToLoadMeta.Add(cell.friendMeta);
			}
		}
		
		if(friendsToLoadMeta.Count > 0)
		{
			loadFriendsMetaUserMeta(friendsToLoadMeta.ToArray());
		}
	}
}
