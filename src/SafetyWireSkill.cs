/*
 * A barrier placed at a fixed local position in the level that loses one health for each ball
 * collision and destroys itself at zero. currentInstance marks the live barrier, so
 * SkillsController refuses to cast a second one.
 */
using UnityEngine;

public class SafetyWireSkill : Skill
{
	public static SafetyWireSkill currentInstance = null;
	
	private float m_health;
	
	[SerializeField]
	private Vector3 m_positionInLevel = new Vector3(0.0f, -7.5f, -80.0f);
	
	public SafetyWireSkill() : base() {}
	
	public override void addToHierarchy(Transform parent) {
		transform.parent = parent;
		transform.localScale = Vector3.one;
		transform.localPosition = m_positionInLevel;
	}
	
	protected override void init() {
		currentInstance = this;
		m_health = skillUpgradeLevelMeta.health;
	}
	
	protected override void update() {
	}

	protected override void destroy() {
		base.destroy();
		// Clears the registration only if it still points here, so a newer barrier stays
		// registered.
		if (currentInstance == this) {
			currentInstance = null;
		}
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		GameObject contactObj = collision.collider.gameObject;
		
		Ball ball = contactObj.GetComponent<Ball>();
		if (null != ball) {
			// Health comes from the upgrade level; for example, health 3 lets the barrier take
			// three ball hits.
			if ((m_health -= 1.0f) <= 0.0f) {
				Destroy(gameObject);
			}
		}
	}
}
