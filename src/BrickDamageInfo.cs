/*
 * Floating damage popup that fades in, holds, fades out and destroys itself while drifting upward.
 * Update runs a state machine: 0 fades in, 1 waits, and 2 fades out. A delayed callback moves it
 * from state 1 to state 2.
 */
using UnityEngine;

public class BrickDamageInfo : MonoBehaviour {

	[SerializeField] private UILabel m_damageLabel = null;
	
	
	private int m_state = 0;
	private Color m_color = new Color(1, 1, 1, 0); 
	
	//
	// MARK: - Initialize -
	//
	void Start () {
		m_damageLabel.textMesh.color = m_color;
	}
	
	void Update() {
		
		if (m_state == 0) {
			if((m_color.a = Helper.stepValue(m_color.a, 1, 8*TimeManager.deltaTime)) >= 1) {
				m_state = 1;
				
				GameObject weakSelf = gameObject;
				// Fade-in is done; after 0.3 s the fade-out starts, but only if the object still
				// exists.
				Engine.sharedEngine.dispatchAfter(0.3f, delegate() {
					if (weakSelf) {
						m_state = 2;	
					}
					return;
				});
			}
			m_damageLabel.textMesh.color = m_color;
		} else if(m_state == 2) {
			if((m_color.a = Helper.stepValue(m_color.a, 0, 4*TimeManager.deltaTime)) <= 0) {
				GameObject.Destroy (gameObject);
			}
			m_damageLabel.textMesh.color = m_color;
		}
		
		Vector3 newPos = transform.localPosition;
		// Rises one unit per second of game time in every state.
		newPos.y += TimeManager.deltaTime;
		
		transform.localPosition = newPos;
	}
	
	//
	// MARK: - Interface -
	//
	
	public void writeDamage(float damage) {
		// Rounded to nearest and never shown as 0, so 0.3 shows -1 and 2.6 shows -3.
		int damageInt = (int)(damage + 0.5f);
		if (damageInt == 0) {
			damageInt = 1;
		}
		m_damageLabel.text = string.Format("-{0}", damageInt);
	}
}
