using UnityEngine;

/// <summary>
/// A tween on its own GameObject: each frame it applies from + (to - from) * func(progress) and,
/// once progress reaches 1, calls completion and destroys itself, so a finished or cancelled ease
/// tests false. Progress runs in real time, so popups animate while the game is frozen.
/// </summary>
public class Ease : MonoBehaviour
{
	public delegate float func(float p);
	public delegate void apply(float value);
	public delegate void completion();

	private func m_func;
	private apply m_apply;
	private completion m_completion;
	private float m_from;
	private float m_to;
	private float m_speed;
	private float m_progress;
	private float m_lastTime;

	/// <summary>
	/// speed is progress per second (1 / duration); with speedIsDuration it is the duration in
	/// seconds ("slides down over 2 seconds"). The from value is applied at once.
	/// </summary>
	public static Ease start(func ease, apply apply, completion completion, float from, float to, float speed, bool speedIsDuration = false)
	{
		Ease tween = new GameObject("Ease").AddComponent<Ease>();
		tween.m_func = ease;
		tween.m_apply = apply;
		tween.m_completion = completion;
		tween.m_from = from;
		tween.m_to = to;
		tween.m_speed = speedIsDuration ? 1f / speed : speed;
		tween.m_lastTime = Time.realtimeSinceStartup;
		apply(from + (to - from) * ease(0f));
		return tween;
	}

	/// <summary>
	/// Stops without applying more values and without the completion.
	/// </summary>
	public void cancel()
	{
		enabled = false;
		Destroy(gameObject);
	}

	private void Update()
	{
		float now = Time.realtimeSinceStartup;
		m_progress = Mathf.Min(1f, m_progress + (now - m_lastTime) * m_speed);
		m_lastTime = now;

		m_apply(m_from + (m_to - m_from) * m_func(m_progress));

		if (m_progress >= 1f)
		{
			enabled = false;
			Destroy(gameObject);
			if (null != m_completion)
			{
				m_completion();
			}
		}
	}

	public static float LinearInterpolation(float p)
	{
		return p;
	}

	public static float QuinticEaseIn(float p)
	{
		return p * p * p * p * p;
	}

	public static float QuinticEaseOut(float p)
	{
		float f = p - 1f;
		return f * f * f * f * f + 1f;
	}

	public static float BounceEaseInOut(float p)
	{
		if (p < 0.5f)
		{
			return 0.5f * (1f - BounceEaseOut(1f - p * 2f));
		}
		return 0.5f * BounceEaseOut(p * 2f - 1f) + 0.5f;
	}

	public static float CircularEaseOut(float p)
	{
		return Mathf.Sqrt((2f - p) * p);
	}

	public static float SineEaseOut(float p)
	{
		return Mathf.Sin(p * Mathf.PI / 2f);
	}

	private static float BounceEaseOut(float p)
	{
		if (p < 1f / 2.75f)
		{
			return 7.5625f * p * p;
		}
		if (p < 2f / 2.75f)
		{
			p -= 1.5f / 2.75f;
			return 7.5625f * p * p + 0.75f;
		}
		if (p < 2.5f / 2.75f)
		{
			p -= 2.25f / 2.75f;
			return 7.5625f * p * p + 0.9375f;
		}
		p -= 2.625f / 2.75f;
		return 7.5625f * p * p + 0.984375f;
	}
}
