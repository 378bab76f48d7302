/*
 * Wraps a Unity Button so that a click calls a per-instance TRIGGER callback with the button
 * itself, after an optional shared tap sound. On Start it adds the click listener and can apply a
 * white colour-tint scheme. It also hides the loading spinner and sets the title's alpha. The
 * title label's alpha follows the button's ColorBlock: highlighted alpha while the pointer is over
 * it, otherwise normal or disabled alpha depending on interactable. Setting loading shows or hides
 * the spinner and turns interaction off or on with it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class UIButtonNative : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    public delegate void GLOBAL_TAP_SOUND_PLAYER();
    /// <summary>
    /// Shared by every button; while it is null, clicks play no sound.
    /// </summary>
    public static GLOBAL_TAP_SOUND_PLAYER GlobalTapSoundPlayer = null;
    public static void playGlobalTapSound()
    {
        if (GlobalTapSoundPlayer != null)
        {
            GlobalTapSoundPlayer();
        }
    }

    public delegate void TRIGGER(UIButtonNative sender);

    [SerializeField] private Text m_titleLabel;

    [SerializeField] private bool m_useStandardAppereance = true;

    [SerializeField] private GameObject m_loadingSpinner;

    private Button m_button;

    private TRIGGER m_trigger;

    // MonoBehaviour

    protected virtual void init()
    {
        // The listener captures the component and its GameObject; the GameObject test uses Unity's
        // overloaded bool, so a destroyed object reads false and the click does nothing.
        var thizz = this;
        GameObject weakSelf = gameObject;
        button.onClick.AddListener(() =>
        {
            // trigger is read at click time, so it can be assigned after init and still fire.
            if (weakSelf && thizz.trigger != null)
            {
                playGlobalTapSound();
                trigger(thizz);
            }
        });
        
        if (m_useStandardAppereance)
        {
            Button b = button;
            b.transition = Selectable.Transition.ColorTint;
            ColorBlock cb = b.colors;
            cb.normalColor = Color.white;
            // These alphas (normal 1, highlighted 0.66, disabled 0.33) also drive the title text's
            // alpha in hilight.
            cb.highlightedColor = new Color(1f, 1f, 1f, 0.66f);
            cb.disabledColor = new Color(1f, 1f, 1f, 0.33f);
            cb.fadeDuration = 0.1f;
            b.colors = cb;
        }

        if (m_loadingSpinner)
        {
            m_loadingSpinner.gameObject.SetActive(false);
        }
        // Brings the title alpha in line with the current interactable state before any pointer
        // event.
        hilight(false);
    }

    private void Start()
    {
        init();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hilight(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hilight(false);
    }

    private void hilight(bool flag)
    {
        Text txt = titleLabel;
        if (txt)
        {
            ColorBlock cb = button.colors;
            Color color = txt.color;
            // Only alpha changes and the label's RGB is kept; with the standard scheme, hovering
            // gives 0.66, idle gives 1 and disabled idle gives 0.33.
            color.a = flag ? cb.highlightedColor.a : (userInteractionEnabled ? cb.normalColor.a : cb.disabledColor.a);
            txt.color = color;
        }
    }

    public Button button
    {
        get
        {
            // Fetched lazily and cached; RequireComponent guarantees a Button on this object.
            if (!m_button)
            {
                m_button = GetComponent<Button>();
            }
            return m_button;
        }
        set
        {

        }
    }

    public Text titleLabel
    {
        get
        {
            return m_titleLabel;
        }
        set
        {

        }
    }

    public string title
    {
        get
        {
            if (m_titleLabel)
            {
                return m_titleLabel.text;
            }
            return null;
        }
        set
        {
            if (m_titleLabel)
            {
                m_titleLabel.text = value;
            }
        }
    }

    public bool userInteractionEnabled
    {
        get
        {
            return button.interactable;
        }
        set
        {
            // Acts only on a real change, and then resets the title to normal or disabled alpha,
            // even if the pointer is still over the button.
            if (button.interactable != value)
            {
                button.interactable = value;
                hilight(false);
            }
        }
    }

    public TRIGGER trigger
    {
        get
        {
            return m_trigger;
        }
        set
        {
            m_trigger = value;
        }
    }

    public bool loading
    {
        get
        {
            if (m_loadingSpinner)
            {
                return m_loadingSpinner.activeSelf;
            }
            return false;
        }
        set
        {
            // Without a spinner, setting loading has no effect and the getter reads false.
            if (m_loadingSpinner)
            {
                m_loadingSpinner.SetActive(value);
                userInteractionEnabled = !value;
            }
        }
    }

} // class UIButtonNative
