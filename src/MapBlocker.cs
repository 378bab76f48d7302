/*
 * Marker that shows how much XP a blocked level requires, drawn beside that level on a map page.
 * MapPage clones it and calls configure once to set its position and text.
 */
using UnityEngine;



public class MapBlocker : MonoBehaviour
{
    [SerializeField] private UILabel            m_xpNeededLabel         = null;
    /// <summary>
    /// Offset in page-local units, to the right of and above the level point.
    /// </summary>
    [SerializeField] private Vector2            m_positionOffset        = new Vector2( 58, 90 );

    //*********************************************************************************************
    //
    // MonoBehaviour Callbacks
    //
    //*********************************************************************************************

    // Use this for initialization
    void Start ()
    {
		
    }

    // Update is called once per frame
    void Update ()
    {
		
    }

    void OnDestroy()
    {
        // Drops any notification observers registered for this object.
        NotificationCenter.defaultCenter.removeObserver( this );
    }

    //*********************************************************************************************
    //
    // Public Members
    //
    //*********************************************************************************************

    public void configure( Vector3 pos, int xpNeeded )
    {
        // Keeps z. For example, pos (100, 200, -15) becomes (158, 290, -15).
        transform.localPosition  = new Vector3( pos.x + m_positionOffset.x, pos.y + m_positionOffset.y, pos.z );

        m_xpNeededLabel.text    = string.Format( "x {0} needed", xpNeeded );
    }

}
