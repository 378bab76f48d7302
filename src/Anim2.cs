/*
 * Show and dismiss animations for UI objects, coordinated through NotificationCenter broadcasts
 * instead of direct references. Each instance subscribes in Awake. pushContext binds every
 * subscribed instance that still has no context to the given object, and showContext or
 * dismissContext then start only the instances bound to that same object. Subclasses override
 * init, show and dismiss, and each animation must end through complete, usually by way of easeShow
 * or easeDismiss. complete fires the completion callback and then starts any animation chained
 * with showDependsOn or dismissDependsOn, so a sequence runs one step after another.
 */
using UnityEngine;

public class Anim2 : MonoBehaviour
{
    public const float kDefaultDuration = 0.3f;

    public const string kShowAnimNotification = "kShowAnimNotification";
    public const string kDismissAnimNotification = "kDismissAnimNotification";

    public delegate void Completion(Anim2 anim, bool isShowAnim);
    private const string kAnimationContextPushed = "kAnimationContextPushed";

    [SerializeField]
    protected float m_showDuration = kDefaultDuration;
    [SerializeField]
    protected float m_showDelay = 0.0f;
    [SerializeField]
    protected float m_dismissDuration = kDefaultDuration;
    [SerializeField]
    protected float m_dismissDelay = 0.0f;

    private bool m_didRegisterForNotifications = false;

    // context & completion
    private object m_context = null;
    private Completion m_completion = null;

    // anim continuation
    private Anim2 m_dependentAnimToShow = null;
    private Anim2 m_dependentAnimToDismiss = null;
    private bool m_isShowDependent = false;
    private bool m_isDismissDependent = false;

    public static void pushContext(object context)
    {
        NotificationCenter.defaultCenter.postNotification(kAnimationContextPushed, context);
    }

    public static void showContext(object context)
    {
        NotificationCenter.defaultCenter.postNotification(kShowAnimNotification, context);
    }

    public static void dismissContext(object context)
    {
        NotificationCenter.defaultCenter.postNotification(kDismissAnimNotification, context);
    }

    public Completion completion
    {
        get { return m_completion; }
        set { m_completion = value; }
    }

    /// <summary>
    /// Only the first non-null value is kept, so later pushes are ignored and an instance stays
    /// bound to its first context.
    /// </summary>
    private object context
    {
        get { return m_context; }
        set
        {
            if (m_context == null)
            {
                m_context = value;
            }
        }
    }

    /// <summary>
    /// Contexts are compared by reference. An instance marked show-dependent never starts from a
    /// notification; it waits for the animation it depends on.
    /// </summary>
    private bool canShowInContext(object context_)
    {
        if (context == context_ && !m_isShowDependent)
        {
            return true;
        }

        return false;
    }

    private bool canDismissInContext(object context_)
    {
        if (context == context_ && !m_isDismissDependent)
        {
            return true;
        }

        return false;
    }

    private void showInContext(object context_)
    {
        if (!canShowInContext(context_))
        {
            return;
        }

        // A positive delay defers show through the engine's dispatcher, and the captured
        // GameObject is checked when the delay ends so that a destroyed object is skipped. A zero
        // or negative delay shows at once.
        if (m_showDelay > 0)
        {
            GameObject weakSelf = gameObject;

            Engine.sharedEngine.dispatchAfter(m_showDelay, delegate()
            {
                if (weakSelf) show();
            });
        }
        else
        {
            show();
        }
    }

    private void dismissInContext(object context_)
    {
        if (!canDismissInContext(context_))
        {
            return;
        }

        if (m_dismissDelay > 0)
        {
            GameObject weakSelf = gameObject;

            Engine.sharedEngine.dispatchAfter(m_dismissDelay, delegate()
            {
                if (weakSelf) dismiss();
            });
        }
        else
        {
            dismiss();
        }
    }

    /// <summary>
    /// Chains this instance after anim. When anim completes its show, complete calls this
    /// instance's show directly, so this instance's own show delay is not applied. An anim holds
    /// one dependent per direction, so a second call on the same anim replaces the first.
    /// </summary>
    public void showDependsOn(Anim2 anim)
    {
        anim.m_dependentAnimToShow = this;
        m_isShowDependent = true;
    }
    public void dismissDependsOn(Anim2 anim)
    {
        anim.m_dependentAnimToDismiss = this;
        m_isDismissDependent = true;
    }

    protected virtual void init()
    {
    }

    protected virtual void show()
    {
        complete(true);
    }

    protected virtual void dismiss()
    {
        complete(false);
    }

    /// <summary>
    /// The completion callback runs first. The chain then continues only in the matching direction,
    /// so a dismiss completion never starts a dependent show.
    /// </summary>
    protected void complete(bool isShowAnim)
    {
        if (completion != null)
        {
            completion(this, isShowAnim);
        }

        if (isShowAnim && null != m_dependentAnimToShow)
        {
            m_dependentAnimToShow.show();
        }
        else if (!isShowAnim && null != m_dependentAnimToDismiss)
        {
            m_dependentAnimToDismiss.dismiss();
        }
    }

    /// <summary>
    /// The last argument to Ease.start is 1 / (m_showDuration × speedFactor). For example, 0.3 s at
    /// factor 1 gives about 3.33, and factor 2 gives about 1.67. Both callbacks check that the
    /// GameObject still exists.
    /// </summary>
    protected void easeShow(float from, float to, Ease.func easeFunc, Ease.apply applyFunc, float speedFactor = 1.0f)
    {
        GameObject weakSelf = gameObject;

        Ease.start(easeFunc, delegate(float val)
        {
            if (weakSelf) applyFunc(val);
        }, delegate()
        {
            if (weakSelf) complete(true);
        },
        from, to, 1.0f / (m_showDuration * speedFactor));
    }

    protected void easeDismiss(float from, float to, Ease.func easeFunc, Ease.apply applyFunc, float speedFactor = 1.0f)
    {
        GameObject weakSelf = gameObject;

        Ease.start(easeFunc, delegate(float val)
        {
            if (weakSelf) applyFunc(val);
        }, delegate()
        {
            if (weakSelf) complete(false);
        },
        from, to, 1.0f / (m_dismissDuration * speedFactor));
    }

    /// <summary>
    /// The three observers are registered once. If no default NotificationCenter exists yet, the
    /// flag stays false and nothing is registered.
    /// </summary>
    void Awake()
    {
        if (!m_didRegisterForNotifications)
        {
            if (NotificationCenter.defaultCenter == null) return;
            m_didRegisterForNotifications = true;

            GameObject weakSelf = gameObject;

            NotificationCenter.defaultCenter.addObserver(this, kAnimationContextPushed, delegate(Notification aNotification)
            {
                if (weakSelf) context = aNotification.sender;
            });

            NotificationCenter.defaultCenter.addObserver(this, kShowAnimNotification, delegate(Notification aNotification)
            {
                if (weakSelf) showInContext(aNotification.sender);
            });

            NotificationCenter.defaultCenter.addObserver(this, kDismissAnimNotification, delegate(Notification aNotification)
            {
                if (weakSelf) dismissInContext(aNotification.sender);
            });
        }
    }

    // Use this for initialization
	void Start () 
    {
        // Runs the subclass setup once, after Awake. The subclasses here use it to put the element
        // into its hidden start state.
        init();
	}
	
	// Update is called once per frame
	void Update () 
    { 
	}

    /// <summary>
    /// Removes every observer this instance added and clears the flag. This is skipped when the
    /// NotificationCenter is already gone.
    /// </summary>
    void OnDestroy()
    {
        if (m_didRegisterForNotifications)
        {
            if (NotificationCenter.defaultCenter == null) return;
            m_didRegisterForNotifications = false;

            NotificationCenter.defaultCenter.removeObserver(this);
        }
    }
}
