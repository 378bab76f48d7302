using UnityEngine;

/// <summary>
/// Shakes the main camera briefly on an explosion: a fading offset around its position, which is
/// restored at the end. Another explosion meanwhile restarts the shake.
/// </summary>
public class ExplosionShake : MonoBehaviour
{
	private const float kDuration = 0.3f;
	private const float kAmplitude = 0.15f;

	private Vector3 m_origin;
	private float m_startTime;

	public static void start()
	{
		Camera camera = Camera.main;
		if (!camera)
		{
			return;
		}

		ExplosionShake shake = camera.GetComponent<ExplosionShake>();
		if (!shake)
		{
			shake = camera.gameObject.AddComponent<ExplosionShake>();
			shake.m_origin = camera.transform.localPosition;
		}
		shake.m_startTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		float elapsed = Time.realtimeSinceStartup - m_startTime;
		if (elapsed >= kDuration)
		{
			transform.localPosition = m_origin;
			Destroy(this);
			return;
		}

		float amplitude = kAmplitude * (1f - elapsed / kDuration);
		transform.localPosition = m_origin + new Vector3(Mathf.Sin(elapsed * 90f), Mathf.Cos(elapsed * 70f), 0f) * amplitude;
	}
}
