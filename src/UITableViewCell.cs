/*
 * Base cell that runs a subclass's init once, either in Start or in the first Update, before
 * update is called. Clearing the flag with prepareForInit makes the next Update run init again,
 * and reuse calls init directly. On destroy it removes itself as an observer from
 * NotificationCenter.defaultCenter.
 */
using UnityEngine;

public class UITableViewCell : MonoBehaviour
{

    [SerializeField] private string m_reuseIndentifier;
    public string reuseIdentifier
    {
        get { return m_reuseIndentifier; }
        set { m_reuseIndentifier = value; }
    }

    private bool m_isInitialized = false;
    /// <summary>
    /// The next Update sees the cleared flag and calls init again before update.
    /// </summary>
    public void prepareForInit()
    {
        m_isInitialized = false;
    }

    protected virtual void init()
    {

    }

    protected virtual void update()
    {

    }
    
    protected virtual void destroy()
    {
        NotificationCenter.defaultCenter.removeObserver(this, null);
    }
    
    /// <summary>
    /// Calls init immediately and leaves the flag unchanged.
    /// </summary>
    internal virtual void reuse()
    {
        init();
    }

    // MonoBehaviour

    private void Start()
    {
        if(!m_isInitialized)
        {
            init();
            m_isInitialized = true;
        }
    }

    private void Update()
    {
        if(!m_isInitialized)
        {
            init();
            m_isInitialized = true;
        }

        update();
    }

    private void OnDestroy()
    {
        destroy();
    }

} // class UITableViewCell
