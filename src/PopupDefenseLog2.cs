/*
 * Lists defense log entries in a paged table view. Every update toggles the loading spinner and
 * the no-logs notice, then calls loadMoreLogs. That method requests the next page of up to
 * kBucketSize entries, starting at the current count, only when a load is wanted, none is in
 * flight and the table is not scrolling. Building a cell near the end of the list, or a scroll
 * ending, sets the want flag again. Each cell's attack button tracks a revenge event, then opens
 * either the buy-lives popup or the attack confirmation for the attacker.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Metrics;

public class PopupDefenseLog2 : Popup2, UITableViewNative.IDelegate
{
	public static PopupDefenseLog2 sharedPopup = null;
	
	#pragma warning disable 0414, 0649
	
	[SerializeField]
	private GameObject m_loadingSpinner;

	[SerializeField]
	private GameObject m_noLogsFound;
	
    [SerializeField]
	private UITableViewNative m_tableView;
	
	
	[SerializeField]
	private UIButtonNative m_trophyCountButton;
	
	#pragma warning restore 0414, 0649
	
	private List<MultiplayerGameLogMeta> m_logsList = new List<MultiplayerGameLogMeta>();
	
	const int kBucketSize = 50;
	
	private bool m_isLoadingMoreLogs;
	
	/// <summary>
	/// Starts true so the first update fetches the first page.
	/// </summary>
	private bool m_mustLoadMoreLogs = true;
	
	private bool m_tableIsScrooling;

    private bool m_didTryLoadLogs;

	public static PopupDefenseLog2 openSharedPopup()
	{
		if (null == sharedPopup)
		{
			var newSharedPopup = Helper.loadNativeUIElement("PopupDefenseLog2_nais").GetComponent<PopupDefenseLog2>();
			
			sharedPopup = newSharedPopup;
		}
		
		return sharedPopup;
	}
	
	public static void activateSharedPopup(bool flag)
	{
		if (null != sharedPopup)
		{
			sharedPopup.gameObject.SetActive(flag);
		}
	}
	
	public static void destroySharedPopup()
	{
		if(null != sharedPopup)
		{
			Destroy(sharedPopup.gameObject);
			sharedPopup = null;
		}
	}

    protected override string metricsTrackerGroup()
    {
        return "Popup Defense Log";
    }
    
    protected override void init()
	{
		base.init();
		
		// The button is disabled and only displays the player's trophy count.
		m_trophyCountButton.button.enabled = false;
		m_trophyCountButton.title 		   = Session.sharedSession.userStatus.trophyCount.ToString();
		
		m_tableView.Delegate = this;
		m_noLogsFound.gameObject.SetActive(false);

        // Opening the log marks all defense entries as read.
        Session.sharedSession.unreadDefenseLogCount = 0;
	}
	
	protected override void update()
	{
		base.update();

        // Before the first reply an empty list shows the spinner; after a reply an empty list
        // shows the no-logs notice instead.
        m_loadingSpinner.gameObject.SetActive(!m_didTryLoadLogs && m_logsList.Count == 0);
        m_noLogsFound.gameObject.SetActive( m_didTryLoadLogs && m_logsList.Count == 0);

		loadMoreLogs();
	}
	
	protected override void destroy()
	{
		if(this == sharedPopup)
		{
			sharedPopup = null;
		}
		
		base.destroy();
	}
	
	private void loadMoreLogs()
	{
		if ((true == m_mustLoadMoreLogs) && (false == m_isLoadingMoreLogs) && (false == m_tableIsScrooling))
		{
			m_mustLoadMoreLogs  = false;
			m_isLoadingMoreLogs = true;
			
			var weakSelf = gameObject;
			// The offset is the number already loaded, so after 50 entries the next request starts
			// at 50.
			Session.sharedSession.requestMultiplayerDefenseLog(m_logsList.Count, kBucketSize,
				delegate (Session session, int totalLogs, MultiplayerGameLogMeta[] loadedLogs, Error error)
				{
                    if (!weakSelf)
                    {
                        return;
                    }

					// A null or empty page leaves the list and table as they are.
					if (null != loadedLogs && loadedLogs.Length > 0)
					{
						m_logsList.AddRange(loadedLogs);
						
						m_tableView.reloadDataIfMust();
					}

					// Cleared on every reply, so a later scroll can ask again after an empty or
					// failed page.
					m_isLoadingMoreLogs = false;
                    m_didTryLoadLogs = true;
				}
			);
		}
	}

	public int tableView_numberOfSections(UITableViewNative tableView)
	{
		return 1;
	}
	
	public int tableView_numberOfRowsInSection(UITableViewNative tableView, int section)
	{
		return m_logsList.Count;
	}
	
	public float tableView_sizeForRow(UITableViewNative tableView, int section, int row)
	{
		return 370;
	}
	
	public UITableViewCellNative tableView_cellForRow(UITableViewNative tableView, int section, int row)
	{
		if (0 == section)
		{
			// Requests more once the built row is within 25 of the list's end; with 50 entries,
			// row 26 gives |26 - 50| = 24 and sets the flag.
			if (Mathf.Abs(row - m_logsList.Count) < 25)
			{
				m_mustLoadMoreLogs = true;
			}

			
			var weakSelf = gameObject;

			// A won entry uses the "revenge_cell" identifier and any other entry uses "win_cell";
			// both are cast to DefenseLogCell2.
			var cell = (DefenseLogCell2)tableView.dequeReusableCellWithReuseIdentifier((m_logsList[row].win == true) ? "revenge_cell" : "win_cell", section, row);
			
			cell.logMeta = m_logsList[row];
			
			cell.attackObserver = delegate (UserMeta userMeta)
			{
                // The captured popup GameObject is checked so a click after the popup is destroyed
                // does nothing.
                if(!weakSelf)
                {
                    return;
                }

                trackEvent("revenge",   null);

				// If the buy-lives popup opens, the attack confirmation is not shown.
				if (PopupBuyLifes2.openSharedPopupIfMust(null, true))
				{
					return;
				}
				
				var popup = PopupChallengeFriendsAttackConfirm2.openSharedPopup(userMeta);
				
				if(popup)
				{
					return;
				}
			};
			
			return cell;
		}
		
		return null;
	}
	
	public void tableView_didStartScroll(UITableViewNative tableView)
	{
		m_tableIsScrooling = true;
	}
	
	public void tableView_didEndScroll(UITableViewNative tableView)
	{
		// Clearing the scroll flag and wanting more lets the next update request another page.
		m_tableIsScrooling = false;
		m_mustLoadMoreLogs = true;
	}
}
