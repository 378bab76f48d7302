/*
 * Lets the player pick, with a slider, how much silver to ask a friend for, then sends the
 * request. The amount is the slider's fraction of a cap: a global percentage,
 * stealResourcesPercent, of the friend's current silver, rounded up. The request button is
 * disabled at zero. While the request is pending, it and the back button are locked, and success
 * closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupRequestResourcesNum2 : Popup2
{
    public static PopupRequestResourcesNum2 sharedPopup = null;

    [SerializeField]
    protected Image m_friendPhoto;

    [SerializeField]
    protected Text m_friendName;

    [SerializeField]
    protected Text m_resourcesNumLabel;

    [SerializeField]
    protected Slider m_slider;

    [SerializeField]
    protected UIButtonNative m_requestButton;

    private FriendMeta m_friendMeta;

    public static PopupRequestResourcesNum2 openSharedPopup(FriendMeta friendMeta, Sprite photo)
    {
        if (null == sharedPopup)
        {
            PopupRequestResourcesNum2 popup = Helper.loadNativeUIElement("PopupRequestResourcesNum2").GetComponent<PopupRequestResourcesNum2>();
            // setup runs only for a new popup. An open popup keeps its friend and photo, and both
            // arguments are ignored.
            popup.setup(friendMeta, photo);
            sharedPopup = popup;
        }
        return sharedPopup;
    }

    protected void setup(FriendMeta friendMeta, Sprite photo)
    {
        m_friendMeta = friendMeta;
        // Reuses the photo from the list cell when one was passed in; otherwise downloads it for
        // this friend.
        if (photo)
        {
            m_friendPhoto.sprite = photo;
        }
        else
        {
            GameObject weakSelf = gameObject;
            Session.sharedSession.downloadFriendProfilePicture(friendMeta, delegate(Session session, Texture2D texture, Error error) {
                if (weakSelf && null != texture)
                {
                    m_friendPhoto.sprite = Helper.textureToSprite(texture, 1000);
                }
            });
        }
    }

    protected override string metricsTrackerGroup()
    {
        return "Popup Resources Request Number";
    }

    protected override void init()
    {
        base.init();

        m_friendName.text = m_friendMeta.socialName;
        // The listener is added before the value is set, so setting 0.25 fills the amount label
        // whenever that differs from the slider's current value.
        m_slider.onValueChanged.AddListener(delegate(float arg0) {
            m_resourcesNumLabel.text = Helper.formatNumber(resourcesNum);
        });
        m_slider.value = 0.25f;
        m_requestButton.trigger = delegate(UIButtonNative sender) {
            if (sender.loading)
            {
                return;
            }
            sender.loading = true;
            trackEvent("sendRequest");
            // The cast truncates, but resourcesNum is already rounded up, so the whole-number
            // amount is sent unchanged.
            Session.sharedSession.requestResources(m_friendMeta.userMeta.id, (int) resourcesNum, delegate(Session session, Error error) {
                sender.loading = false;
                if (error != null)
                {
                    UIAlertView.showErrorAlert(error, null);
                }
                else
                {
                    onBack();
                }
            });
        };
    }

    protected override void update()
    {
        base.update();
        if (!m_requestButton.loading)
        {
            // Updated only when no call is pending, so that the loading state controls the button
            // during a request.
            m_requestButton.userInteractionEnabled = m_slider.value > 0.0f;
        }
        // Back is blocked only while a request is pending.
        m_backButton.userInteractionEnabled = !m_requestButton.loading;
    }

    protected override void destroy()
    {
        base.destroy();
        if (this == sharedPopup)
        {
            sharedPopup = null;
        }
    }

    protected float resourcesNum
    {
        get
        {
            // For example, with the slider at 0.25, a percent of 20 and a friend holding 1000
            // silver, this gives 0.25 × 0.2 × 1000 = 50. A full slider gives the whole cap of 200.
            return Helper.roundUp(m_slider.value * (Session.sharedSession.globalSettings.stealResourcesPercent / 100.0f) * m_friendMeta.userMeta.status.silver);
        }    
        set
        {

        }    
    }
}
