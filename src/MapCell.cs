/*
 * Table cell for one chapter. It loads that chapter's page prefab by index, parents it under the
 * cell at the correction scale, and has MapPage place the level nodes, the marker and the blocker.
 * It reports whether the page received the player marker, which Map uses to limit scrolling.
 */
using UnityEngine;



public class MapCell : UITableViewCell
{
	private MapInfo.ChapterInfo     m_chapterInfo       = null;
	private GameObject              m_mapLevelRes       = null;
	private GameObject				m_mapLevelResFuture	= null;
    private GameObject              m_mapUserRes        = null;

	private MapPage					m_mapPage			= null;

    //*********************************************************************************************
    //
    // Public Members
    //
    //*********************************************************************************************

	public bool		setup( MapInfo.ChapterInfo chapterInfo, int resourceIndex, GameObject mapLevelRes, GameObject m_mapLevelResFuture, GameObject mapUserRes, GameObject mapBlockerRes )
    {
        m_chapterInfo       = chapterInfo;
        m_mapLevelRes       = mapLevelRes;

        m_mapUserRes        = mapUserRes;

		// The 1-based index from Map.createCell selects the prefab, e.g. 3 gives "Map/map_node_3".
		// Each call instantiates a new page under the cell.
		GameObject o1 = Instantiate( Resources.Load<GameObject>( string.Format( "Map/map_node_{0}", resourceIndex ) ) );
		o1.transform.parent = transform;
		o1.transform.localScale = MapPage.kCorectureScale;
		o1.transform.localPosition = Vector3.zero;

		// True only when one of the chapter's levels needs the position indicator.
		bool	available = (m_mapPage = o1.GetComponent < MapPage >()).init( m_chapterInfo, m_mapLevelRes, m_mapLevelResFuture, m_mapUserRes, mapBlockerRes );

		return available;
    }

	public MapPage	mapPage
	{
		get{ return m_mapPage;}
		// The setter ignores its value.
		set{}
	}
}
