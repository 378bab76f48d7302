/*
 * Lays out one chapter page. For each level slot it clones a level node, using the future template
 * for untouched levels, and places it from serialized pixel coordinates. It then adds the player
 * marker or a blocker on that spot. It tells MapCell whether the marker was placed.
 */
using System.Collections.Generic;
using UnityEngine;



public class MapPage : MonoBehaviour
{
	public static Vector2		kPageSize				= new Vector2( 768, 1024 );
	/// <summary>
	/// Equals 1024 / 1024 = 1, so kCorectureScale is (2, 2, 1) and kInnerCorectureScale (0.5, 0.5,
	/// 1), which cancels the page scale for children.
	/// </summary>
	public static float			kNormalizedScaleFactor	= 1024f / kPageSize.y;

	public static Vector3		kCorectureScale			= new Vector3( 2f * kNormalizedScaleFactor, 2f * kNormalizedScaleFactor, 1f );
	public static Vector3		kInnerCorectureScale	= new Vector3( 1f / kCorectureScale.x, 1f / kCorectureScale.y, 1f );
	public static Vector2		kInnerPosFactor			= new Vector2( 1.1244509f, 1.1240395f );

    private MapInfo.ChapterInfo m_chapterInfo       = null;

    /// <summary>
    /// Pixel coordinates with the origin top-left and y growing downward. init turns them into
    /// centred, y-up local positions.
    /// </summary>
    [SerializeField] private Vector2[]                  m_mapLevelPositions     = new Vector2[10];
    private List<MapLevel>                              m_mapLevels             = new List<MapLevel>();

    public MapInfo.ChapterInfo      chapterInfo
    {
        get { return m_chapterInfo; }
        set { m_chapterInfo = value; }
    }

	public virtual bool		init( MapInfo.ChapterInfo _chapterInfo, GameObject mapLevelRes, GameObject m_mapLevelResFuture, GameObject mapUserRes, GameObject mapBlockerRes )
    {
        m_chapterInfo       = _chapterInfo;

		float		halfWidth		= kPageSize.x / 2;
		float		halfHeight		= kPageSize.y / 2;

		bool		available		= false;

        // Uses only as many levels as there are both slots and levels.
        int count = Mathf.Min( m_mapLevelPositions.Length, _chapterInfo.levelsInfo.Length );
        for ( int i = 0; i < count; ++i )
        {
            MapInfo.LevelInfo levelInfo = _chapterInfo.levelsInfo[i];

			GameObject o = null;
			// The future template is used only for levels that are not playable, not blocked and
			// not completed; all others use the normal template.
			if ( ! levelInfo.isPlayable && ! levelInfo.needsBlockIndicator && !levelInfo.needsStars)
			{
				o = GameObject.Instantiate(m_mapLevelResFuture);
			}
			if ( null == o )
			{
				o = GameObject.Instantiate(mapLevelRes);
			}
            o.transform.parent  = transform;
			o.transform.localScale = kInnerCorectureScale;

			// Slot (0, 0) maps to (-384, 504, -10). Nodes sit 8 units lower than the marker or
			// blocker, and behind them at z -10.
			o.transform.localPosition    = new Vector3(m_mapLevelPositions[i].x * kInnerPosFactor.x - halfWidth, halfHeight - m_mapLevelPositions[i].y * kInnerPosFactor.y - 8, -10);

            MapLevel    mapLevel        = o.GetComponent<MapLevel>();
            if ( mapLevel )
            {
                mapLevel.levelInfo      = levelInfo;
                // Numbered 10 per chapter, e.g. chapter index 2 and slot 4 give "25".
                mapLevel.levelName      = (10 * _chapterInfo.chapterMeta.index + i + 1).ToString();
                m_mapLevels.Add( mapLevel );
            }

            o.SetActive( true );

            // A level gets either the marker or the blocker, and the marker takes precedence.
            if ( levelInfo.needsPositionIndicator )
            {
				o = GameObject.Instantiate(mapUserRes);
				o.transform.parent  = transform;
				o.transform.localScale = kInnerCorectureScale;

                MapUser     mapUser     = o.GetComponent<MapUser>();
				// mapLevel is null here if the level prefab has no MapLevel.
				mapUser.setPosition( new Vector3(m_mapLevelPositions[i].x * kInnerPosFactor.x - halfWidth, halfHeight - m_mapLevelPositions[i].y * kInnerPosFactor.y, -15), mapLevel);
				
				o.SetActive( available = true );
            }
            else if( levelInfo.needsBlockIndicator )
            {
                o = GameObject.Instantiate(mapBlockerRes);
                o.transform.parent = transform;
                o.transform.localScale = kInnerCorectureScale;

                o.GetComponent< MapBlocker >().configure( new Vector3(m_mapLevelPositions[i].x * kInnerPosFactor.x - halfWidth, halfHeight - m_mapLevelPositions[i].y * kInnerPosFactor.y, -15), (int)levelInfo.levelMeta.xpNeeded );
                o.SetActive( true );
            }
        }

		return available;
    }
	public MapLevel[]		mapLevels
	{
		// Returns a new array on every call.
		get{ return m_mapLevels.ToArray();}
		set{}
	}
}
