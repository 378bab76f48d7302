/*
 * Puts a magnet on every targeted brick when the skill starts, then destroys its own object on the
 * first update. Unlike FreezeSkill, it does not skip core bricks.
 */
using UnityEngine;

public class MagnetSkill : AffectingBricksSkill
{
	[SerializeField]
	private GameObject m_magnetPrefab;
	
	public MagnetSkill() : base() {}
	
	protected override void init() {
		base.init();

		target_coord_t[] targetsCoords = targetCoords;
		foreach (var coords in targetsCoords) {
			Brick brick = brickAtCoords(coords);
			if (null != brick) {
				// An existing magnet has its duration replaced and is renewed, so no second magnet
				// is stacked on the brick.
				if (brick.magnet) {
					brick.magnet.duration = skillUpgradeLevelMeta.duration;
					brick.magnet.renew();
					continue;
				} else {
					GameObject magnetObj = (GameObject)Instantiate(m_magnetPrefab);
					magnetObj.transform.parent = brick.transform;
					magnetObj.transform.localScale = Vector3.one;
					magnetObj.transform.localPosition = new Vector3(0.0f, 0.0f, -2.5f);
					
					Magnet magnet = magnetObj.GetComponent<Magnet>();
					magnet.duration = skillUpgradeLevelMeta.duration;
					brick.magnet = magnet;
				}
			}
		}
	}
	
	protected override void update() {
		Destroy(gameObject);
	}
}
