/*
 * Holds the grid coordinates a brick-targeting skill acts on and turns them into bricks of the
 * current level. The caller fills targetCoords before the skill starts, and subclasses resolve
 * each entry through brickAtCoords during init.
 */
using UnityEngine;

public class AffectingBricksSkill : Skill
{
	public class target_coord_t
	{
		public int x;
		public int y;
		public object data;
		
		public target_coord_t(int _x, int _y, object _data = null)
		{
			x = _x;
			y = _y;
			data = _data;
		}
	}
	
	private target_coord_t[] m_targetCoords;
	
	public AffectingBricksSkill() : base() {}
	
	public target_coord_t[] targetCoords {
		get { return m_targetCoords; }
		set { m_targetCoords = value; }
	}
	
	protected Brick brickAtCoords(target_coord_t coords) {
		if (null != Level.currentLevel && null != coords) {
			// The level's brick grid is indexed row first, so y selects the first index and x the
			// second.
			Brick brick = Level.currentLevel.bricks[coords.y, coords.x];
			return brick;
		}
		return null;
	}
	
	protected Brick[] getTargetBricks() {
		if (null != m_targetCoords) {
			int targetCoordsNum = m_targetCoords.Length;
			// An empty array gives the same null result as no array at all, so callers need only
			// one check for "no targets".
			if (0 == targetCoordsNum) {
				return null;
			}
			
			// The result keeps the order of the coordinates, and an entry can be null when its
			// cell holds no brick.
			Brick[] targetBricks = new Brick[targetCoordsNum];
			for (int i = 0; i < targetCoordsNum; ++i) {
				targetBricks[i] = brickAtCoords(m_targetCoords[i]);
			}
			return targetBricks;
		}
		return null;
	}
}
