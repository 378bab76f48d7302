/*
 * Shows one friend row in the challenge list: assigning a friend resets the photo, sets the name
 * and spinner, then syncUserMeta fills in the silver figure and whether an attack is allowed once
 * user data is present. syncUserMeta is also called from outside when that data arrives later, and
 * only then does it start the photo download. The attack button is gated twice: update disables
 * interaction each frame while the spinner shows or m_attackButtonEnabled is false, and the
 * trigger itself returns early while the spinner is active before passing the friend to
 * attackObserver.
 */
using UnityEngine;
using UnityEngine.UI;


public class ChallengeFriendCell2 : UITableViewCellNative
{
	/// <summary>
	/// Receives the row's current FriendMeta when the attack button fires and no spinner shows.
	/// </summary>
	public delegate void ATTACK_OBSERVER(FriendMeta friendMeta);

	[SerializeField()] private Image			m_friendPhotoHolder		= null;
	[SerializeField()] private Text				m_friendNameLabel		= null;
	[SerializeField()] private Text				m_silverLabel			= null;
	[SerializeField()] private UIButtonNative	m_attackButton			= null;
	[SerializeField()] private GameObject		m_loadingSpinner		= null;
	
	private FriendMeta 			m_friendMeta;
	public FriendMeta 			friendMeta					{ get { return m_friendMeta;			} set { 
			// Reassigning the same friend does nothing, so the row keeps its photo and any pending
			// download; a new friend first cancels the pending download and clears the old
			// friend's photo.
			if(m_friendMeta != value)
			{
				cancelFriendPhotoDownload();
				m_friendMeta = value;
				// The spinner stays on until the friend's user data arrives (invitable friends have
				// none and never wait); attacks are ignored while it shows.
				m_loadingSpinner.SetActive(null==m_friendMeta.userMeta && !m_friendMeta.isInvitable); 
				m_silverLabel.gameObject.SetActive(!m_loadingSpinner.activeSelf);
				m_friendNameLabel.text			 = m_friendMeta.socialName;
				syncUserMeta();
			}
		} }

	
	public ATTACK_OBSERVER attackObserver		{ get { return m_attackObserver;		} set { m_attackObserver = value;		} }
	
	
	private URLRequest m_friendPhotoDownload	= null;
	/// <summary>
	/// True once a texture has been applied; downloadFriendPhoto then returns at once, and only
	/// cancelFriendPhotoDownload sets it back to false.
	/// </summary>
	private bool m_friendPhotoDownloaded		= false;

	private	ATTACK_OBSERVER	m_attackObserver	= null;
	
	
	private void cancelFriendPhotoDownload()
	{
		if(null != m_friendPhotoDownload)
		{
			m_friendPhotoDownload.cancel();
			m_friendPhotoDownload		= null;
		}
		
		m_friendPhotoDownloaded		= false;		
		m_friendPhotoHolder.sprite	= null;
	}
	
	private void downloadFriendPhoto()
	{
		if(m_friendPhotoDownloaded)
		{
			return;
		}
		
		cancelFriendPhotoDownload();
		
		// Captured so the callback can check whether the cell's GameObject was destroyed before
		// the reply; a destroyed Unity object compares as false.
		GameObject weakSelf				= gameObject;
		
		m_friendPhotoDownload			= Session.sharedSession.downloadFriendProfilePicture(friendMeta, 
		                                                                                     delegate(Session session, Texture2D texture, Error error) 
	    {
			if(weakSelf)
			{
				m_friendPhotoDownload	= null;
			}
			
			if(weakSelf && null != texture)
			{
				m_friendPhotoDownloaded		= true;
				m_friendPhotoHolder.sprite	= Helper.textureToSprite(texture, 1000);
			}
		}
		);
	}
	
	protected override void init()
	{
		base.init();

		m_attackButton.trigger = delegate(UIButtonNative sender) {

			if(m_loadingSpinner.activeSelf)
			{
				return;
			}

			if(null != attackObserver)
			{
				attackObserver(friendMeta);
			}
		};
	}

	protected override void update()
	{
		base.update();

		// Recomputed every frame, so the button follows both the spinner and the verdict from
		// syncUserMeta without any explicit refresh call.
		m_attackButton.userInteractionEnabled = !m_loadingSpinner.activeSelf && m_attackButtonEnabled;
	}

	protected override void destroy ()
	{
		// Stops any pending photo request when the cell goes away.
		cancelFriendPhotoDownload();
		base.destroy ();
	}
	
	public void syncUserMeta()
	{
		// Invitable friends have no user data, so attack is enabled for them and no silver figure
		// or photo download is set up here.
		if(m_friendMeta.isInvitable)
		{
			m_attackButtonEnabled = true;
		}
		else if(null != m_friendMeta.userMeta && null != m_friendMeta.userMeta)
		{
			float minimumWinForVictim	= 0;
			Session.sharedSession.computeMinimumWinAndStealsForVictimUserMeta(m_friendMeta.userMeta, out minimumWinForVictim);
			m_silverLabel.text			= Helper.formatNumber(minimumWinForVictim);
			
			// userMeta is known to be non-null here, so this hides the spinner and the next line
			// shows the silver label.
			m_loadingSpinner.SetActive(null==m_friendMeta.userMeta);
			m_silverLabel.gameObject.SetActive(!m_loadingSpinner.activeSelf);
			
			// A computed minimum of 0 leaves attack disabled; any positive value, such as 150,
			// enables it.
			m_attackButtonEnabled = minimumWinForVictim > 0;
			
			downloadFriendPhoto();
		}
	}

	private bool m_attackButtonEnabled = false;
}
