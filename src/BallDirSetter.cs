/*
 * Swings its transform between −85° and 85° about z, at 0.65 cycles per second, and turns the
 * current angle into an upward launch direction.
 */
using UnityEngine;

public class BallDirSetter : MonoBehaviour
{
	private float m_curvature = 0f;

	private void Start()
	{

	}

	private void Update()
	{
		m_curvature += 0.65f * TimeManager.deltaTime;
		transform.eulerAngles = new Vector3(0f, 0f, 85f * Mathf.Sin(2f * Mathf.PI * m_curvature));
	}

	public Vector2 direction
	{
		get
		{
			float theta = (transform.eulerAngles.z) * Mathf.PI / 180f;
			// At 30° this gives (−0.5, 0.866); the absolute cosine keeps y upward.
			Vector2 d = new Vector2(-Mathf.Sin(theta), Mathf.Abs(Mathf.Cos(theta)));
			return d;
		}
		set
		{
			
		}
	}
}
