/*
 * Shows one defense log entry in a table cell: the attacker's name, a silver amount, the
 * attacker's profile picture, and a button that hands the attacker to an observer. Assigning a
 * different logMeta cancels any pending picture request, clears the old sprite, fills the labels
 * and starts a new download. The download callback writes into the cell only while its GameObject
 * still exists, and destroy cancels whatever request is still pending.
 */
using UnityEngine;
using UnityEngine.UI;

public class DefenseLogCell2 : UITableViewCellNative 
{
	public delegate void ATTACK_OBSERVER(UserMeta userMeta);
	
	[SerializeField]
	private Image m_friendPhotoHolder;
	
	[SerializeField]
	private Text m_friendNameLabel;
	
	[SerializeField]
	private Text m_silverLabel;
	
	[SerializeField]
	private Button m_attackButton;
	
	private MultiplayerGameLogMeta m_logMeta;
	
	private URLRequest m_friendPhotoDownload;
	
	private bool m_friendPhotoDownloaded;
	
	private ATTACK_OBSERVER m_attackObserver;

	public MultiplayerGameLogMeta logMeta
	{
		get
		{
			return m_logMeta;
		}
		set
		{
			// Reference comparison: assigning the entry the cell already shows leaves the labels
			// and the downloaded photo untouched.
			if (m_logMeta != value)
			{
				this.cancelFriendPhotoDownload();
				
				m_logMeta = value;
				
				m_friendNameLabel.text = m_logMeta.attackerUserMeta.fullName;
				
				// A won entry shows silverSteal negated, so a steal of 120 is formatted from -120;
				// otherwise silverWon is shown as is.
				if (this.logMeta.win)
				{
					m_silverLabel.text = Helper.formatNumber(-m_logMeta.silverSteal);
				}
				else
				{
					m_silverLabel.text = Helper.formatNumber( m_logMeta.silverWon);
				}
				
				this.downloadFriendPhoto();
			}
		}
	}
	
	public ATTACK_OBSERVER attackObserver
	{
		get
		{
			return m_attackObserver;
		}
		set
		{
			m_attackObserver = value;
		}
	}

	private void cancelFriendPhotoDownload()
	{
		if (null != m_friendPhotoDownload)
		{
			m_friendPhotoDownload.cancel();
			m_friendPhotoDownload = null;
		}
		
		m_friendPhotoHolder.sprite = null;
		m_friendPhotoDownloaded   = false;
	}
	
	private void downloadFriendPhoto()
	{
		// On the path from the logMeta setter this flag has just been cleared by
		// cancelFriendPhotoDownload, so a new request always starts there.
		if (m_friendPhotoDownloaded == true)
		{
			return;
		}
		
		this.cancelFriendPhotoDownload();
		
		// Unity's overloaded bool test on the captured GameObject turns false once it is
		// destroyed, so a late reply never touches a destroyed cell.
		var weakSelf = gameObject;
		m_friendPhotoDownload = Session.sharedSession.downloadUserProfilePicture(logMeta.attackerUserMeta,
			delegate (Session session, Texture2D texture, Error error)
			{
				if(weakSelf)
				{
					m_friendPhotoDownload = null;
				}
				if (weakSelf && null != texture)
				{
					m_friendPhotoDownloaded = true;
					m_friendPhotoHolder.sprite = Helper.textureToSprite(texture);
				}
			}
		);
	}
	
	protected override void init()
	{
		base.init();
        if (m_attackButton)
        {
            // The listener reads attackObserver and logMeta at click time, so a reused cell needs
            // no new listener when they change.
            m_attackButton.onClick.AddListener(() =>
            {
                if (attackObserver != null)
                {
                    attackObserver(this.logMeta.attackerUserMeta);
                }
            });
        }
	}
	
	protected override void destroy()
	{
		this.cancelFriendPhotoDownload();
		
		base.destroy();
	}
}
