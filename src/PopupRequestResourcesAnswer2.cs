/*
 * Shows the outcome of a silver request the player sent, accepted or declined according to the
 * request's status. A single action button either claims the silver and adds it to the player's
 * status, or just closes. Both paths first mark the request Handled on the server and close the
 * popup only on success. The button's loading flag blocks repeat taps and, through update, the
 * back button while the call runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupRequestResourcesAnswer2 : Popup2
{
    public static PopupRequestResourcesAnswer2 sharedPopup = null;

    [SerializeField]
    protected Image m_friendPhoto;

    [SerializeField]
    protected Text m_friendName;

    [SerializeField]
    protected Text m_subtitleLabel;

    [SerializeField]
    protected Text m_resourcesNumLabel;

    [SerializeField]
    protected UIButtonNative m_actionButton;

    protected ReqResMeta m_reqResMeta;

    /// <summary>
    /// The meta is stored only when a new popup is created. An open popup keeps its own request,
    /// and the argument is ignored.
    /// </summary>
    public static PopupRequestResourcesAnswer2 openSharedPopup(ReqResMeta meta)
    {
        if (null == sharedPopup)
        {
            PopupRequestResourcesAnswer2 popup = Helper.loadNativeUIElement("PopupRequestResourcesAnswer2").GetComponent<PopupRequestResourcesAnswer2>();
            popup.m_reqResMeta = meta;
            sharedPopup = popup;
        }
        return sharedPopup;
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Answer Resources Request";
    }

    protected override void init()
    {
        base.init();
        GameObject weakSelf = gameObject;
        Session.sharedSession.downloadUserProfilePicture(m_reqResMeta.user, delegate(Session session, Texture2D texture, Error error) {
            if (weakSelf && null != texture)
            {
                m_friendPhoto.sprite = Helper.textureToSprite(texture, 1000);
            }
        });
        m_friendName.text = m_reqResMeta.user.fullName;
        m_resourcesNumLabel.text = Helper.formatNumber(m_reqResMeta.silver);
        m_actionButton.trigger = delegate(UIButtonNative sender) {
            // Ignores taps while a claim or close call is still running.
            if (sender.loading)
            {
                return;
            }
            if (this.isAccepted)
            {
                this.trackEvent("claimed");
                this.claim(sender);
            }
            else
            {
                this.trackEvent("receivedDecline");
                this.close(sender);
            }
        };
        // The status is read once here to set the labels. The trigger above checks it again on
        // each tap.
        if (isAccepted)
        {
            m_subtitleLabel.text = "sent you some silver";
            m_actionButton.title = "claim";
        }
        else
        {
            m_subtitleLabel.text = "declined silver request";
            m_actionButton.title = "close";
        }
    }

    protected override void update()
    {
        base.update();
        if (m_backButton)
        {
            m_backButton.userInteractionEnabled = !m_actionButton.loading;
        }
    }

    protected override void destroy()
    {
        base.destroy();
        if (this == sharedPopup)
        {
            sharedPopup = null;
        }
    }

    /// <summary>
    /// The setter is empty, so this only reports whether the request's status is Accepted.
    /// </summary>
    protected bool isAccepted
    {
        get
        {
            return m_reqResMeta.status == ReqResMeta.Status.Accepted;
        }
        set
        {

        }
    }

    private void claim(UIButtonNative button)
    {
        button.loading = true;
        // Both claim and close send Handled, so the request is marked done either way. Claim
        // differs only in crediting the silver afterwards.
        Session.sharedSession.handleResourcesRequest(m_reqResMeta, ReqResMeta.Status.Handled, delegate(Session session, ReqResMeta reqMeta, Error error) {
            button.loading = false;
            if (error != null)
            {
                UIAlertView.showErrorAlert(error, null);
            }
            else
            {
                UserStatusMeta status = new UserStatusMeta();
                // Adds the positive amount from the reply. For example, 50 credits 50, the other
                // side of the -50 committed by the user who accepted.
                status.silver = reqMeta.silver;
                Session.sharedSession.commitUserStatusMeta(status, true);
                onBack();
            }
        });
    }

    private void close(UIButtonNative button)
    {
        button.loading = true;
        Session.sharedSession.handleResourcesRequest(m_reqResMeta, ReqResMeta.Status.Handled, delegate(Session session, ReqResMeta reqMeta, Error error) {
            button.loading = false;
            if (error != null)
            {
                UIAlertView.showErrorAlert(error, null);
            }
            else
            {
                onBack();
            }
        });
    }
}
