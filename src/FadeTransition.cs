using UnityEngine;

/// <summary>
/// The screen transition: a fade out, onFadedOut while the screen is covered (screens are swapped
/// there), a fade in, then onFinished. Nothing is drawn here, so each fade is a short timed phase,
/// in real time. The scene root carries one; without it, one is made on first use.
/// </summary>
public class FadeTransition : MonoBehaviour
{
	public delegate void COMPLETION();

	private const float kFadeDuration = 0.25f;

	private static FadeTransition ms_sharedTransition;

	private COMPLETION m_onFadedOut;
	private COMPLETION m_onFinished;
	private bool m_isFadingOut;
	private bool m_isFadingIn;
	private float m_phaseStartTime;

	public static FadeTransition sharedTransition
	{
		get
		{
			if (!ms_sharedTransition)
			{
				ms_sharedTransition = new GameObject("FadeTransition").AddComponent<FadeTransition>();
			}
			return ms_sharedTransition;
		}
	}

	public static void begin(COMPLETION onFadedOut, COMPLETION onFinished = null)
	{
		FadeTransition transition = sharedTransition;
		transition.m_onFadedOut = onFadedOut;
		transition.m_onFinished = onFinished;
		transition.m_isFadingOut = true;
		transition.m_isFadingIn = false;
		transition.m_phaseStartTime = Time.realtimeSinceStartup;
	}

	public bool isRunning
	{
		get { return m_isFadingOut || m_isFadingIn; }
	}

	private void Awake()
	{
		if (!ms_sharedTransition)
		{
			ms_sharedTransition = this;
		}
	}

	private void Update()
	{
		if (!isRunning || Time.realtimeSinceStartup - m_phaseStartTime < kFadeDuration)
		{
			return;
		}

		m_phaseStartTime = Time.realtimeSinceStartup;
		// The state changes before each callback, so a callback may begin another transition.
		if (m_isFadingOut)
		{
			m_isFadingOut = false;
			m_isFadingIn = true;
			if (null != m_onFadedOut)
			{
				m_onFadedOut();
			}
		}
		else
		{
			m_isFadingIn = false;
			if (null != m_onFinished)
			{
				m_onFinished();
			}
		}
	}
}
