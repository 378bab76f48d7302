/*
 * Level node on a map page, showing the level number and up to three star points filled from the
 * level's stars. MapPage sets levelInfo and levelName right after cloning, before the clone is
 * activated, so Start's init can read levelInfo.stars. Subclasses can override init and update.
 */
using UnityEngine;



public class MapLevel : MonoBehaviour
{
    [SerializeField] private UILabel            m_levelNameLabel        = null;

    private MapInfo.LevelInfo                   m_levelInfo             = null;

    [SerializeField] private StarPoint[]        m_starPoints            = new StarPoint[3];

    //*********************************************************************************************
    //
    // MonoBehaviour Callbecks
    //
    //*********************************************************************************************

    void Start ()
    {
        init();
	}

    // Update is called once per frame
    void Update ()
    {
        update();
	}

    //*********************************************************************************************
    //
    // Protected Members
    //
    //*********************************************************************************************

    protected virtual void init()
    {
        // Stars show only when stars > 0, so never for uncompleted levels, which keep -1. Point i
        // is filled when stars > i; for example, 2 stars fills points 0 and 1. Empty slots are
        // skipped.
        for ( int i = 0; i < 3; ++i )
        {   
            if ( null != m_starPoints[i] )
            {
                m_starPoints[i].gameObject.SetActive( m_levelInfo.stars > 0 );

                m_starPoints[i].filled   = ( m_levelInfo.stars > i );
            }
        }
    }
    
    protected virtual void update()
    {
	}

    //*********************************************************************************************
    //
    // Getters/Setters
    //
    //*********************************************************************************************

    public MapInfo.LevelInfo      levelInfo
    {
        get { return m_levelInfo; }
        set { m_levelInfo = value; }
    }

    public string       levelName
    {
        get { return m_levelNameLabel.text; }
        set { m_levelNameLabel.text = value; }
    }
}
