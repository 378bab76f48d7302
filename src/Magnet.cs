/*
 * Runs a timed magnet on a brick. A PointEffector2D pulls with a constant force scaled by the
 * global ball speed, while wave visuals spawn at a fixed interval. When the duration runs out, no
 * more waves spawn, and the object destroys itself once the last wave has vanished.
 */
using UnityEngine;

public class Magnet : MonoBehaviour
{
	[SerializeField]
	private float m_waveFrequency = 0.3f;

	[SerializeField]
	private Vector3 m_waveCenter = new Vector3(0.0f, 15.0f, -1.0f);
	
	[SerializeField]
	private GameObject m_magnetivWavePrefab;
	
	[SerializeField]
	private PointEffector2D m_pointEffector2D;
	
	private float m_duration;
	
	private float m_waveFrequencyTimer;
	private bool m_mustDie;
	private GameObject m_currentWaveObj;

	private void Start() {
		// The serialized centre is divided by 100 here, so the default (0, 15, -1) becomes (0,
		// 0.15, -0.01).
		m_waveCenter /= 100.0f;

		// A negative magnitude makes the effector attract. The strength is inverse to ball speed:
		// speed 13 gives -100 and speed 26 gives -50.
		m_pointEffector2D.forceMagnitude = -100.0f * (13.0f / Session.sharedSession.globalSettings.ballSpeed);
		m_pointEffector2D.forceMode = EffectorForceMode2D.Constant;
	}

	private void Update() {
		if (!m_mustDie) {
			if ((m_duration -= TimeManager.deltaTime) < 0.0f) {
				m_mustDie = true;
			} else {
				// A wave spawns when the previous one is gone (Unity's null test holds after its
				// Destroy) or when the interval has elapsed.
				if (null == m_currentWaveObj || m_waveFrequencyTimer >= m_waveFrequency) {
					m_waveFrequencyTimer = 0.0f;
					GameObject waveObj = (GameObject)Instantiate(m_magnetivWavePrefab);
					waveObj.transform.parent = gameObject.transform;
					waveObj.transform.localScale = Vector3.zero;
					waveObj.transform.localPosition = m_waveCenter;
					m_currentWaveObj = waveObj;
				}
				m_waveFrequencyTimer += TimeManager.deltaTime;
			}
		} else {
			// Waits for MagneticWave to destroy the last wave as it shrinks to zero, so the effect
			// fades instead of vanishing.
			if (null == m_currentWaveObj) {
				Destroy(gameObject);
			}
		}
	}

	/// <summary>
	/// Does not set the duration; the caller assigns it first, as MagnetSkill does.
	/// </summary>
	public void renew() {
		m_mustDie = false;
		m_waveFrequencyTimer = 0.0f;
	}

	public float duration {
		get { return m_duration; }
		set { m_duration = value; }
	}
}
