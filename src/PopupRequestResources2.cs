/*
 * Lists the player's social friends in a table so that one can be picked and asked for silver,
 * loading them from the session in pages of 50. Every update call shows or hides the spinner and
 * calls loadMoreFriends, which starts a page request only when more rows are wanted, none is
 * pending and the player is connected. After each non-empty page, the game user data for those
 * friends is requested, matched into the friends and pushed into the visible cells. When scrolling
 * ends, the same lookup runs for visible friends that still lack the data. A cell's request tap
 * opens the amount popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class PopupRequestResources2 : Popup2, UITableViewNative.IDelegate
{
    /// <summary>
    /// Holds the single open instance. openSharedPopup returns it while it is set, and destroy
    /// clears it.
    /// </summary>
    public static PopupRequestResources2 sharedPopup = null;

    [SerializeField]
    protected UITableViewNative m_tableView;

    [SerializeField]
    protected GameObject m_connectModule;

    [SerializeField]
    protected UIButtonNative m_connectButton;

    [SerializeField]
    protected GameObject m_loadingSpinner;

    [SerializeField]
    protected GameObject m_noFriendsModule;

    protected List<FriendMeta> m_friendsList = new List<FriendMeta>();

    protected List<FriendMeta> m_invitableFriendsList = new List<FriendMeta>();

    /// <summary>
    /// True while a page request is pending, so that update does not start a second one.
    /// </summary>
    protected bool m_isLoadingMoreFriends = false;

    /// <summary>
    /// Starts true so that the first update loads the first page. tableView_cellForRow sets it
    /// again when the bound row is near the end of the loaded list.
    /// </summary>
    protected bool m_mustLoadMoreFriends = true;

    /// <summary>
    /// Picks which list a reply is added to. It is captured when a request starts, so the reply
    /// lands in the list it was asked for. Only m_friendsList feeds the table rows.
    /// </summary>
    protected bool m_showInvitables = false;

    /// <summary>
    /// Set after any non-empty page, so a later empty page at the end of the list does not bring up
    /// the no-friends panel.
    /// </summary>
    protected bool m_isHavingFriendsThatInstalledGame = false;

    protected const int kBucketSize = 50;

    public static PopupRequestResources2 openSharedPopup()
    {
        if (null == sharedPopup)
        {
            PopupRequestResources2 popup = Helper.loadNativeUIElement("PopupRequestResources2").GetComponent<PopupRequestResources2>();
            sharedPopup = popup;
        }
        return sharedPopup;
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Request Resources";
    }

    protected override void init()
    {
        base.init();
        m_noFriendsModule.gameObject.SetActive(false);
        // When not connected, the connect panel stays visible. That keeps isFriendsApiUsafeEnabled
        // false, which blocks friend loading and the spinner until the panel is hidden.
        if (isConnectedWithFacebook)
        {
            m_connectModule.SetActive(false);
        }
        else
        {
            m_connectButton.trigger = delegate(UIButtonNative senderBtn) {
                this.trackEvent("facebookConnect");
                LoginFbPopup2.openSharedPopup().observer = delegate(LoginFbPopup2 sender, LoginFbPopup2.Message message, Error error) {
                    // Hiding the panel on a Connected message is what lets the next update start
                    // loading friends. Any other message leaves the panel shown.
                    this.m_connectModule.SetActive(message != LoginFbPopup2.Message.Connected);
                };
            };
        }
        m_tableView.Delegate = this;
    }

    protected override void update()
    {
        base.update();
        // The spinner shows only while connected, with no friends loaded yet and the no-friends
        // panel not shown.
        m_loadingSpinner.gameObject.SetActive(isFriendsApiUsafeEnabled && (m_friendsList.Count == 0 && !m_noFriendsModule.activeSelf));
        this.loadMoreFriends();
    }

    protected override void destroy()
    {
        base.destroy();
        if (this == sharedPopup)
        {
            sharedPopup = null;
        }
    }

    protected bool isConnectedWithFacebook
    {
        get
        {
            return Session.sharedSession.isFacebookLoggedIn();
        }
        set
        {

        }
    }

    protected bool isFriendsApiUsafeEnabled
    {
        get
        {
            // Read from the connect panel rather than the session, so it turns true as soon as the
            // login callback hides that panel.
            return !this.m_connectModule.activeSelf;
        }
        set
        {

        }
    }

    protected void loadMoreFriends()
    {
        if (m_mustLoadMoreFriends && !m_isLoadingMoreFriends && isFriendsApiUsafeEnabled)
        {
            m_mustLoadMoreFriends = false;
            m_isLoadingMoreFriends = true;
            GameObject weakSelf = gameObject;
            bool invitables = m_showInvitables;
            // The offset is the number of friends already loaded, so pages follow on from each
            // other. For example, after two full pages the next request asks for 50 starting at
            // 100.
            Session.sharedSession.loadFacebookFriends(invitables, m_friendsList.Count, kBucketSize, delegate(Session session, int totalFriends, FriendMeta[] loadedFriends, Error error) {
                // The popup may be destroyed while the request is pending. Unity's bool check on
                // the captured GameObject turns false once it is destroyed, and the reply is then
                // dropped.
                if (!weakSelf)
                {
                    return;
                }
                // Cleared on every reply, so the table can ask again after an empty or failed page.
                this.m_isLoadingMoreFriends = false;
                if (loadedFriends != null && loadedFriends.Length > 0)
                {
                    if (invitables)
                    {
                        this.m_invitableFriendsList.AddRange(loadedFriends);
                    }
                    else
                    {
                        this.m_friendsList.AddRange(loadedFriends);
                    }
                    this.m_tableView.reloadDataIfMust();
                    this.m_isHavingFriendsThatInstalledGame = true;
                    this.m_noFriendsModule.SetActive(false);
                    // Fetches game user data only for the friends in this page, not for the whole
                    // list.
                    this.loadFriendsMetaUserMeta(loadedFriends);
                }
                else
                {
                    if (!this.m_isHavingFriendsThatInstalledGame)
                    {
                        this.m_noFriendsModule.SetActive(true);
                    }
                }
            });
        }
    }

    protected void loadFriendsMetaUserMeta(FriendMeta[] array)
    {
        if (array == null || array.Length == 0)
        {
            return;
        }
        GameObject weakSelf = gameObject;
        bool invitables = m_showInvitables;
        Session.sharedSession.requestUserMetaForSocialFriends(array, delegate(Session _session, UserMeta[] userMeta, Error _error) {
            // Same destroyed-object check as the page reply. A failed or empty reply changes
            // nothing; tableView_didEndScroll later retries for visible friends.
            if (!weakSelf)
            {
                return;
            }
            if (userMeta != null && userMeta.Length > 0)
            {
                if (invitables)
                {
                    this.syncUserMetaWithFriends(userMeta, array);
                }
                else
                {
                    this.syncUserMetaWithFriends(userMeta, array);
                }
            }
        });
    }

    /// <summary>
    /// For each friend, the search stops at the first user data that setUserMeta accepts. Then the
    /// visible cell bound to that same friend object, if there is one, refreshes itself. Cells that
    /// are off-screen show the data when they are next bound.
    /// </summary>
    protected void syncUserMetaWithFriends(UserMeta[] userMeta, FriendMeta[] friends)
    {
        UITableViewCellNative[] visibleCells = m_tableView.visibleCells;
        for (int i = 0; i < friends.Length; i++)
        {
            FriendMeta friend = friends[i];
            for (int i1 = 0; i1 < userMeta.Length; i1++)
            {
                UserMeta meta = userMeta[i1];
                if (friend.setUserMeta(meta))
                {
                    for (int i2 = 0; i2 < visibleCells.Length; i2++)
                    {
                        // The direct cast throws if a visible cell is not a RequestResourceCell2.
                        // tableView_cellForRow only dequeues the "cell" identifier and casts it
                        // the same way.
                        RequestResourceCell2 cell = (RequestResourceCell2) visibleCells[i2];
                        if (cell.friendMeta == friend)
                        {
                            cell.syncUserMeta();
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
        if (section == 0)
        {
            return m_friendsList.Count;
        }
        return 0;
    }

    public float tableView_sizeForRow(UITableViewNative tableView, int section, int row)
    {
        // Every row has the same fixed height of 360.
        return 360.0f;
    }

    public UITableViewCellNative tableView_cellForRow(UITableViewNative tableView, int section, int row)
    {
        if (section == 0)
        {
            // Flags the next page when the bound row is within 25 of the loaded count. With 100
            // friends loaded, row 80 gives 20 and sets the flag; row 70 gives 30 and does not.
            if (Mathf.Abs(row - m_friendsList.Count) < 25)
            {
                m_mustLoadMoreFriends = true;
            }
            GameObject weakSelf = gameObject;
            // Reused cells are rebound here. The friendMeta setter resets the photo and spinner
            // only when the friend object actually changes.
            RequestResourceCell2 cell = (RequestResourceCell2) tableView.dequeReusableCellWithReuseIdentifier("cell", section, row);
            cell.friendMeta = m_friendsList[row];
            // The observer is replaced on every bind, so a reused cell always reports its current
            // friend.
            cell.requestObserver = delegate(FriendMeta friendMeta, Sprite photo) {
                if (!weakSelf)
                {
                    return;
                }
                // Friends without user data, whether still loading or invitable, do not open the
                // amount popup, which needs the friend's user id and silver.
                if (friendMeta != null && friendMeta.userMeta != null)
                {
                    this.trackEvent("requestFromFriend");
                    PopupRequestResourcesNum2.openSharedPopup(friendMeta, photo);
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
    /// Collects the visible friends whose user data never arrived and requests it in one batch.
    /// This covers rows shown before their page's lookup returned, or after that lookup failed.
    /// </summary>
    public void tableView_didEndScroll(UITableViewNative tableView)
    {
        UITableViewCellNative[] visibleCells = tableView.visibleCells;
        List<FriendMeta> list = new List<FriendMeta>();
        for (int i = 0; i < visibleCells.Length; i++)
        {
            RequestResourceCell2 cell = (RequestResourceCell2) visibleCells[i];
            if (cell.friendMeta != null && cell.friendMeta.userMeta == null)
            {
                list.Add(cell.friendMeta);
            }
        }
        if (list.Count > 0)
        {
            loadFriendsMetaUserMeta(list.ToArray());
        }
    }
}
