/*
 * Shows one magnetic wave that shrinks from its initial scale to zero while its alpha rises, then
 * destroys itself. With the defaults, it shrinks by 2 per second from 2, so it lasts about one
 * second, and alpha reaches 1 after 0.25 seconds.
 */
using UnityEngine;

public class MagneticWave : MonoBehaviour
{
	[SerializeField]
	private float m_initialScale = 2.0f;
	
	[SerializeField]
	private float m_scaleDimmSpeed = 2.0f;
	
	[SerializeField]
	private float m_fadeInSpeed = 4.0f;

	private float m_alpha = 0.0f;

	private void setScale() {
		transform.localScale = new Vector3(m_initialScale, m_initialScale, 1.0f);
	}

	private void setColor() {
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		spriteRenderer.color = new Color(1.0f, 1.0f, 1.0f, m_alpha);
	}

	private void Start() {
		setScale();
		setColor();
	}

	private void Update() {
		m_initialScale -= TimeManager.deltaTime * m_scaleDimmSpeed;
		// Magnet watches for this destruction to decide when to spawn the next wave and when it
		// may itself be removed.
		if (m_initialScale <= 0.0f) {
			m_initialScale = 0.0f;
			Destroy(gameObject);
		}
		setScale();
		
		m_alpha += TimeManager.deltaTime * m_fadeInSpeed;
		setColor();
	}
}
