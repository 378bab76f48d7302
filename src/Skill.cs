/*
 * Base class for all skills. Unity's Start, Update and OnDestroy call the virtual init, update and
 * destroy methods. skillMeta and skillUpgradeLevelMeta must be set before Start, which
 * SkillsController does right after instantiating. The default addToHierarchy places the skill at
 * its parent's origin with unit scale.
 */
using UnityEngine;

public class Skill : MonoBehaviour
{
	public enum Type
	{
		Shooter,
		SafetyWire,
		Freeze,
		Target,
		
		/// <summary>
		/// None is the "no skill chosen" value SkillsController uses; it is set to int.MaxValue,
		/// apart from the listed types.
		/// </summary>
		None = int.MaxValue
	}
	
	private SkillMeta m_skillMeta;
	private SkillUpgradeLevelMeta m_skillUpgradeLevelMeta;

	public Skill() : base() {}

	public SkillMeta skillMeta {
		get { return m_skillMeta; }
		set {m_skillMeta = value; }
	}
	
	public SkillUpgradeLevelMeta skillUpgradeLevelMeta {
		get { return m_skillUpgradeLevelMeta; }
		set { m_skillUpgradeLevelMeta = value; }
	}
	
	public virtual void addToHierarchy(Transform parent) {
		transform.parent = parent;
		transform.localScale = Vector3.one;
		transform.localPosition = Vector3.zero;
	}
	
	protected virtual void init() {
	}
	
	protected virtual void update() {
	}

	protected virtual void destroy() {
	}

	private void Start() {
		init();
	}

	private void Update() {
		update();
	}

	private void OnDestroy() {
		destroy();
	}
}
