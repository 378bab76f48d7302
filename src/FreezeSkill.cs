/*
 * Puts ice on each targeted brick that is not a core brick when the skill starts, then removes its
 * own object on the first update. The ice objects stay on as children of their bricks.
 */
using UnityEngine;

public class FreezeSkill : AffectingBricksSkill
{	
	[SerializeField]
	private GameObject m_icePrefab;
	
	public FreezeSkill() : base() {}
	
	protected override void init() {
		base.init();

		// init runs from Start, so targetCoords must already be set; SkillsController assigns it
		// right after instantiating the skill.
		target_coord_t[] targetsCoords = targetCoords;
		foreach (var coords in targetsCoords) {
			Brick brick = brickAtCoords(coords);
			if (null != brick && !brick.brickMeta.core) {
				// A brick that already has ice gets a new duration and a renew call instead of a
				// second ice object. Its health is left as it was.
				if (brick.ice) {
					brick.ice.duration = skillUpgradeLevelMeta.duration;
					brick.ice.renew();
					continue;
				} else {
					GameObject iceObj = (GameObject)Instantiate(m_icePrefab);
					iceObj.transform.parent = brick.transform;
					iceObj.transform.localScale = Vector3.one;
					iceObj.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);
					
					Ice ice = iceObj.GetComponent<Ice>();
					ice.health = skillUpgradeLevelMeta.health;
					ice.duration = skillUpgradeLevelMeta.duration;
					brick.ice = ice;
				}
			}
		}
	}
	
	protected override void update() {
		Destroy(gameObject);
	}
}
