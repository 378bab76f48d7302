using UnityEngine;

public class Ice : MonoBehaviour
{
	private const float fps = 60.0f;
	
	[SerializeField]
	private Sprite[] m_iceSprites;

	private float m_health;
	private float m_duration;
	private int m_state;
	private float m_timer;

	/// <summary>
	/// State 0 plays the ice sprites forward at 60 frames per second, state 1 holds for the
	/// duration, state 2 plays them back and destroys the object.
	/// </summary>
	private void Update() {
		switch (m_state) {
		case 0: {
			int index = (int)(m_timer += fps * TimeManager.deltaTime);
			if (index >= m_iceSprites.Length - 1) {
				m_state = 1;
				m_timer = 0.0f;
				index = m_iceSprites.Length - 1;
			}
			gameObject.GetComponent<SpriteRenderer>().sprite = m_iceSprites[index];
		} break;
		case 1: {
			if ((m_timer += TimeManager.deltaTime) >= m_duration) {
				// Starts the reverse playback from the last sprite index, e.g. 7 for eight
				// sprites.
				m_timer = m_iceSprites.Length - 1;
				m_state = 2;
			}
		} break;
		case 2: {
			int index = (int)(m_timer -= fps * TimeManager.deltaTime);
			if (index <= 0) {
				index = 0;
				Destroy(gameObject);
			}
			gameObject.GetComponent<SpriteRenderer>().sprite = m_iceSprites[index];
		} break;
		}
	}

	/// <summary>
	/// Only a melting ice goes back to holding; its timer, then counting the melt's sprites down,
	/// restarts at 0, so it holds the full new duration.
	/// </summary>
	public void renew() {
		if (2 == m_state) {
			m_state = 1;
			m_timer = 0.0f;
		}
	}

	public float health {
		get { return m_health; }
		set { m_health = value; }
	}

	public float duration {
		get { return m_duration; }
		set { m_duration = value; }
	}
}
