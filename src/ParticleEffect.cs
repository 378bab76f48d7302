/*
 * Plays a one-shot particle burst. Calling onGameObject or onObject on a prefab makes a copy
 * placed at a target. That copy emits for m_duration seconds, stops emitting, waits one more
 * second for live particles to fade and then destroys itself. Start turns emission off and the
 * first Update turns it on, so emission begins on the frame after the copy starts.
 */
using UnityEngine;
using System.Collections;

public class ParticleEffect : MonoBehaviour {
	private ParticleSystem m_particleSystem;
	
	[SerializeField]
	private float m_duration = 0.25f;
	
	private bool m_started = false;
	
	/*
	 * Methods.
	 */
	private void Start() {
		m_particleSystem = gameObject.GetComponent<ParticleSystem>();
		m_particleSystem.enableEmission = false;
	}
	
	private void Update() {
		// Without a ParticleSystem component, the effect never starts and never destroys itself.
		if(!m_started && m_particleSystem) {
			m_started = true;
			
			m_particleSystem.enableEmission = true;
			StartCoroutine(_Coroutine());
		}
	}
	
	private IEnumerator _Coroutine() {
		yield return new WaitForSeconds(m_duration);
		
		ParticleSystem particleSystem = gameObject.GetComponent<ParticleSystem>();
		particleSystem.enableEmission = false;
		
		yield return new WaitForSeconds(1.0f);
		
		Destroy(gameObject);
		
		yield break;
	}
	
	public ParticleEffect onGameObject(GameObject target, bool localSpace = false, bool currentLevelRoot = false) {
		GameObject effect = Instantiate(gameObject) as GameObject;
		
		// With localSpace, the copy is attached to the target itself at its origin. Otherwise it
		// becomes a sibling placed at the target's local position. In both cases z is 10 lower
		// than the target's frame.
		if(!currentLevelRoot) {
			if(localSpace) {
				effect.transform.SetParent(target.transform, false);
				effect.transform.localPosition = new Vector3(0.0f, 0.0f, -10.0f);
			}
			else {
				effect.transform.SetParent(target.transform.parent, false);
				effect.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y, target.transform.localPosition.z - 10.0f);
			}
			
			// Takes the parent's layer so the same camera renders it; a target at the scene root
			// has no parent, and its own layer is taken.
			effect.layer = (null != effect.transform.parent ? effect.transform.parent.gameObject : target).layer;
		}
		else {
			// With no current level, the copy goes to the scene root. The target's local
			// coordinates are reused as they stand under the new parent.
			effect.transform.SetParent((bool) Level.currentLevel ? Level.currentLevel.transform : null, false);
			effect.transform.localPosition = new Vector3(target.transform.localPosition.x, target.transform.localPosition.y, target.transform.localPosition.z - 10.0f);
		}
		
		effect.transform.localRotation = Quaternion.identity;
		effect.transform.localScale = Vector3.one;
		
		// Returns the copy's component, not this one.
		return effect.GetComponent<ParticleEffect>();
	}
	
	public ParticleEffect onObject(MonoBehaviour target, bool localSpace = false) {
		return onGameObject(target.gameObject, localSpace, false);
	}
}
