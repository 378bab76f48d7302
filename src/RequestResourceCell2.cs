/*
 * Table cell showing one friend: name, current silver, photo and a request button. Binding a
 * different friend resets the photo and shows a spinner until that friend's game user data exists.
 * syncUserMeta runs on binding and again when the list popup receives the data; it fills in the
 * silver, starts the photo download and enables the button when the friend has silver. A tap
 * reports the friend to the observer, with the photo once it has downloaded. A cell keeps one
 * photo download handle, cancelled when rebinding or destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequestResourceCell2 : UITableViewCellNative
{
    public delegate void REQUEST_OBSERVER(FriendMeta friendMeta, Sprite friendPhoto);

    [SerializeField]
    protected Image m_friendPhotoHolder;

    [SerializeField]
    protected Text m_friendNameLabel;

    [SerializeField]
    protected Text m_silverLabel;

    [SerializeField]
    protected UIButtonNative m_requestButton;

    [SerializeField]
    protected GameObject m_loadingSpinner;

    protected FriendMeta m_friendMeta;

    protected URLRequest m_friendPhotoDownload;

    protected bool m_friendPhotoDownloaded = false;

    protected REQUEST_OBSERVER m_requestObserver;

    /// <summary>
    /// Kept separate from the spinner; update combines the two every frame to set the button's
    /// interaction.
    /// </summary>
    protected bool m_requestButtonEnabled = false;

    /// <summary>
    /// Also clears the shown photo and the downloaded flag, so a reused cell never keeps the
    /// previous friend's picture.
    /// </summary>
    private void cancelFriendPhotoDownload()
    {
        if (null != m_friendPhotoDownload)
        {
            m_friendPhotoDownload.cancel();
            m_friendPhotoDownload = null;
        }
        m_friendPhotoDownloaded = false;
        m_friendPhotoHolder.sprite = null;
    }

    private void downloadFriendPhoto()
    {
        // Once a photo is shown, repeated syncUserMeta calls do not download it again.
        if (m_friendPhotoDownloaded)
        {
            return;
        }
        cancelFriendPhotoDownload();
        GameObject weakSelf = gameObject;
        m_friendPhotoDownload = Session.sharedSession.downloadFriendProfilePicture(m_friendMeta, delegate(Session session, Texture2D texture, Error error) {
            // The handle is cleared only while the cell exists. A reply for a destroyed cell is
            // ignored.
            if (weakSelf)
            {
                m_friendPhotoDownload = null;
            }
            if (weakSelf && null != texture)
            {
                m_friendPhotoDownloaded = true;
                m_friendPhotoHolder.sprite = Helper.textureToSprite(texture, 1);
            }
        });
    }

    protected override void init()
    {
        base.init();
        m_requestButton.trigger = delegate(UIButtonNative sender) {
            if (m_loadingSpinner.activeSelf)
            {
                return;
            }
            if (requestObserver != null)
            {
                // The photo is passed only after it has downloaded; otherwise null is passed and
                // the amount popup downloads the picture itself.
                requestObserver(friendMeta, m_friendPhotoDownloaded ? m_friendPhotoHolder.sprite : null);
            }
        };
    }

    protected override void update()
    {
        base.update();
        m_requestButton.userInteractionEnabled = !m_loadingSpinner.activeSelf && m_requestButtonEnabled;
    }

    protected override void destroy()
    {
        cancelFriendPhotoDownload();
        base.destroy();
    }

    public FriendMeta friendMeta
    {
        get
        {
            return m_friendMeta;
        }
        set
        {
            // Only a different friend object triggers a reset. Rebinding the same friend keeps its
            // photo and state.
            if (m_friendMeta != value)
            {
                cancelFriendPhotoDownload();
                m_friendMeta = value;
                // The spinner stays on until this friend's user data arrives (invitable friends
                // have none and never wait), and it blocks the request button.
                m_loadingSpinner.SetActive(null == m_friendMeta.userMeta && !m_friendMeta.isInvitable);
                m_silverLabel.gameObject.SetActive(!m_loadingSpinner.activeSelf);
                m_friendNameLabel.text = m_friendMeta.socialName;
                this.syncUserMeta();
            }
        }    
    }

    public REQUEST_OBSERVER requestObserver
    {
        get
        {
            return m_requestObserver;
        }
        set
        {
            m_requestObserver = value;
        }    
    }

    public void syncUserMeta()
    {
        // Invitable friends get an enabled button straight away, with no silver, photo or spinner
        // update.
        if (m_friendMeta.isInvitable)
        {
            m_requestButtonEnabled = true;
            return;
        }
        if (m_friendMeta.userMeta != null && m_friendMeta.userMeta != null)
        {
            m_silverLabel.text = Helper.formatNumber(m_friendMeta.userMeta.status.silver);
            m_loadingSpinner.SetActive(null == m_friendMeta.userMeta);
            m_silverLabel.gameObject.SetActive(!m_loadingSpinner.activeSelf);
            this.downloadFriendPhoto();
            // The button is enabled only when the friend holds silver. For example, a friend with
            // 0 silver leaves it disabled.
            m_requestButtonEnabled = m_friendMeta.userMeta.status.silver > 0.0f;
        }
    }
}
