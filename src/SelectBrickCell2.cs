/*
 * One row in the brick-selection popup. It shows an icon built from the brick prefab, the name,
 * the build count and the cost, and passes button taps on to selectObserver along with
 * availability.
 */
using UnityEngine;
using UnityEngine.UI;



public class SelectBrickCell2 : MonoBehaviour
{
    [SerializeField] private Transform    m_brickIconTr    = null;
    [SerializeField] private Text         m_brickTitleLabel = null;
    [SerializeField] private Text         m_costLabel      = null;
    [SerializeField] private Text         m_buildCountLabel= null;
    [SerializeField] private Button      m_selectButton    = null;

    private BrickMeta           m_brickMeta         = null; 
    private bool                m_isAvailable       = false;
    private int                 m_maxAllowed        = 0;

    public delegate void SELECT_OBSERVER( SelectBrickCell2 sender, bool available, int maxAllowed );
    private SELECT_OBSERVER     m_selectObserver    = null;
    

    public BrickMeta brickMeta
    {
        get { return m_brickMeta; }
        set
        {
            // Rebuilds only when the meta changes. A preview brick is instantiated to produce its
            // UI object, which is reparented under the icon slot and moved to the UI layer before
            // the brick itself is destroyed.
            if ( this.m_brickMeta != value )
            {
                m_brickMeta     = value;

                PrefabManager.BrickResource brickResource = PrefabManager.sharedManager.brickResourceForBrickMeta(value);
                if ( brickResource != null )
                {
                    Brick brick     = Instantiate( brickResource.brickPrefab ).GetComponent< Brick >();
                    brick.brickMeta         = value;
                    brick.isInPreviewMode   = true;
                    brick.brickUpgradeLevelMeta = value.upgradeLevels[0];
                    brick.showShape();

                    GameObject icon = brick.uiObject;

                    icon.transform.SetParent(m_brickIconTr.transform, false);

                    Helper.setGameObjectLayer(m_brickIconTr.gameObject, "UI", true);

                    Destroy(brick.gameObject);
                }

                m_brickTitleLabel.text = brickMeta.name;
            }
        }
    }

    public SELECT_OBSERVER selectObserver
    {
        get { return m_selectObserver; }
        set { m_selectObserver = value; }
    }

    public void writeInfo( int num, int max )
    {
        m_buildCountLabel.text = string.Format("{0}/{1}", num, max);
        // For example, 2/3 is black and available, while 3/3 is red and unavailable.
        m_isAvailable       = num < max;
        m_maxAllowed        = max;
        m_buildCountLabel.color  = m_isAvailable ? Color.black : Color.red;

        // Needs brickMeta set first, since the cost comes from its first upgrade level.
        m_costLabel.text = brickMeta.upgradeLevels[0].cost.ToString();
    }

    // Use this for initialization
    void Start ()
    {
        // Reads the fields at click time, so later writeInfo calls are reflected.
        m_selectButton.onClick.AddListener(() => {
            if ( selectObserver != null )
            {
                selectObserver( this, m_isAvailable, m_maxAllowed );
            }
        });
    }
}
