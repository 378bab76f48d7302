using UnityEngine;

/// <summary>
/// Spins at 30 degrees per second times m_direction, using TimeManager time, not Unity time.
/// </summary>
public class StarRotation:MonoBehaviour {
    private const float kRotationSpeed = 30;

	#region Fields
	[SerializeField]
	private float m_direction = 1;

	#endregion

	#region Methods
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.Rotate(new Vector3(0,0,kRotationSpeed * m_direction * TimeManager.deltaTime) );
	}
	
	#endregion
}
