/*
 * Shows a request for silver from another user and lets the player accept or decline it. Accepting
 * first checks that the player has enough silver. It then sends the Accepted status and, on
 * success, takes the amount off the player's status; declining sends Rejected. While either call
 * is pending, the handlers return early and update locks the other button and back, so only one
 * answer is in flight. Success closes the popup; an error shows an alert and keeps it open.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupRequestResourcesAccept2 : Popup2
{
    public static PopupRequestResourcesAccept2 sharedPopup = null;

    [SerializeField]
    protected Image m_friendPhoto;

    [SerializeField]
    protected Text m_friendName;

    [SerializeField]
    protected Text m_resourcesNumLabel;

    [SerializeField]
    protected UIButtonNative m_acceptButton;

    [SerializeField]
    protected UIButtonNative m_declineButton;

    protected ReqResMeta m_reqResMeta;

    /// <summary>
    /// The meta is stored only when a new popup is created. While one is already open, the argument
    /// is ignored and the open popup is returned.
    /// </summary>
    public static PopupRequestResourcesAccept2 openSharedPopup(ReqResMeta meta)
    {
        if (null == sharedPopup)
        {
            PopupRequestResourcesAccept2 popup = Helper.loadNativeUIElement("PopupRequestResourcesAccept2").GetComponent<PopupRequestResourcesAccept2>();
            popup.m_reqResMeta = meta;
            sharedPopup = popup;
        }
        return sharedPopup;
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Accept Resources Request";
    }

    protected override void init()
    {
        base.init();
        m_friendName.text = m_reqResMeta.user.fullName;
        m_resourcesNumLabel.text = Helper.formatNumber(m_reqResMeta.silver);
        GameObject weakSelf = gameObject;
        // The photo arrives later. It is skipped if the popup is gone, and a missing texture
        // leaves the photo image unchanged.
        Session.sharedSession.downloadUserProfilePicture(m_reqResMeta.user, delegate(Session session, Texture2D texture, Error error) {
            if (weakSelf && null != texture)
            {
                m_friendPhoto.sprite = Helper.textureToSprite(texture, 1000);
            }
        });
        m_acceptButton.trigger = delegate(UIButtonNative sender) {
            this.trackEvent("accepted");
            this.accept();
        };
        m_declineButton.trigger = delegate(UIButtonNative sender) {
            this.trackEvent("declined");
            this.decline();
        };
    }

    protected override void update()
    {
        base.update();

        if (m_acceptButton.loading && !m_declineButton.loading)
        {
            m_declineButton.userInteractionEnabled = false;
        }

        if (m_declineButton.loading && !m_acceptButton.loading)
        {
            m_acceptButton.userInteractionEnabled = false;
        }

        // Once neither call is pending, both buttons are re-enabled, for example after an error
        // reply.
        if (!m_acceptButton.loading && !m_declineButton.loading)
        {
            m_acceptButton.userInteractionEnabled = true;
            m_declineButton.userInteractionEnabled = true;
        }

        if (m_backButton)
        {
            m_backButton.userInteractionEnabled = !m_declineButton.loading && !m_acceptButton.loading;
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

    private void accept()
    {
        if (m_acceptButton.loading || m_declineButton.loading)
        {
            return;
        }

        // For example, with 40 silver against a request for 50, an alert is shown instead of
        // sending.
        if (Session.sharedSession.userStatus.silver < m_reqResMeta.silver)
        {
            // The alert's callback declines the request, whichever option is picked.
            UIAlertView.showAlertWithTitle("Not enough silver!", "Cannot send silver at this momment.", "Decline", null, null, delegate(UIAlertView alertView, UIAlertView.Option option) {
                decline();
            });
            return;
        }

        m_acceptButton.loading = true;
        Session.sharedSession.handleResourcesRequest(m_reqResMeta, ReqResMeta.Status.Accepted, delegate(Session session, ReqResMeta reqMeta, Error error) {
            m_acceptButton.loading = false;
            if (error != null)
            {
                UIAlertView.showErrorAlert(error, null);
            }
            else
            {
                UserStatusMeta status = new UserStatusMeta();
                // Uses the amount from the server's reply, negated, so a 50-silver request commits
                // -50 and lowers the player's silver by what was sent.
                status.silver = -reqMeta.silver;
                Session.sharedSession.commitUserStatusMeta(status, true);
                onBack();
            }
        });
    }

    private void decline()
    {
        if (m_declineButton.loading || m_acceptButton.loading)
        {
            return;
        }
        m_declineButton.loading = true;
        Session.sharedSession.handleResourcesRequest(m_reqResMeta, ReqResMeta.Status.Rejected, delegate(Session session, ReqResMeta reqMeta, Error error) {
            m_declineButton.loading = false;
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
