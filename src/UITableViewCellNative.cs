/*
 * Cell component placed by UITableViewNative. It carries a reuse identifier, caches its
 * RectTransform and LayoutElement, and stores the section and row it was last placed at. size
 * reads and writes LayoutElement.preferredHeight. The virtual init, update and destroy hooks are
 * called from Start, Update and OnDestroy, and the table calls prepareForReuse when it takes this
 * cell out of its pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITableViewCellNative : MonoBehaviour
{

    /// <summary>
    /// The table matches this against requested identifiers with string equality when dequeuing.
    /// </summary>
    [SerializeField] private string m_reuseIdentifier = "cell";
    public string reuseIdentifier
    {
        get { return m_reuseIdentifier; }
        set { }
    }

    private RectTransform m_rectTransform;
    public RectTransform rectTransform
    {
        get
        {
            if (!m_rectTransform)
            {
                m_rectTransform = GetComponent<RectTransform>();
            }
            return m_rectTransform;
        }
        set { }
    }

    private LayoutElement m_layoutElement;
    public float size
    {
        get
        {
            if (!m_layoutElement)
            {
                m_layoutElement = GetComponent<LayoutElement>();
            }
            // Without a LayoutElement, size reads 0 and writes are dropped.
            if (m_layoutElement)
            {
                return m_layoutElement.preferredHeight;
            }
            return 0f;
        }
        set
        {
            if (!m_layoutElement)
            {
                m_layoutElement = GetComponent<LayoutElement>();
            }
            if (m_layoutElement)
            {
                m_layoutElement.preferredHeight = value;
            }

        }
    }

    private int m_section;
    private int m_row;

    // MonoBehaviour

    protected virtual void init()
    {

    }

    public virtual void prepareForReuse()
    {

    }

    protected virtual void update()
    {

    }

    protected virtual void destroy()
    {

    }

    private void Start()
    {
        init();
    }

    private void Update()
    {
        update();
    }

    private void OnDestroy()
    {
        destroy();
    }

    /// <summary>
    /// The table records the index path right after positioning a cell; get_section_row later reads
    /// it back so streaming can continue from that cell's neighbours.
    /// </summary>
    internal void set_section_row(int section, int row)
    {
        m_section = section;
        m_row = row;
    }

    internal void get_section_row(out int section, out int row)
    {
        section = m_section;
        row = m_row;
    }

} // class UITableViewCellNative
