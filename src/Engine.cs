using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Runs work later on the main loop. The scene root carries one; without it, one is made on first
/// use. Delays are in real seconds, so work queued behind a frozen game (timeScale 0 under the
/// victory popup) or in slow motion still runs on time.
/// </summary>
public class Engine : MonoBehaviour
{
	/// <summary>
	/// One queued call: the method and the time it is due.
	/// </summary>
	public class Dispatcher
	{
		public delegate void DISPATCH_METHOD();

		public float time;
		public DISPATCH_METHOD method;
	}

	// Short: a few frames later, after what starts in this frame has set up. Medium: a noticeable
	// pause.
	private const float kShortDelay = 0.1f;
	private const float kMediumDelay = 0.5f;

	private static Engine ms_sharedEngine;

	private List<Dispatcher> m_dispatchers = new List<Dispatcher>();

	public static Engine sharedEngine
	{
		get
		{
			if (!ms_sharedEngine)
			{
				ms_sharedEngine = new GameObject("Engine").AddComponent<Engine>();
			}
			return ms_sharedEngine;
		}
	}

	/// <summary>
	/// Runs the method in the first frame in which delay seconds have passed; a zero delay runs it
	/// in Engine's next Update.
	/// </summary>
	public void dispatchAfter(float delay, Dispatcher.DISPATCH_METHOD method)
	{
		Dispatcher dispatcher = new Dispatcher();
		dispatcher.time = Time.realtimeSinceStartup + delay;
		dispatcher.method = method;
		m_dispatchers.Add(dispatcher);
	}

	public void dispatchShort(Dispatcher.DISPATCH_METHOD method)
	{
		dispatchAfter(kShortDelay, method);
	}

	public void dispatchMedium(Dispatcher.DISPATCH_METHOD method)
	{
		dispatchAfter(kMediumDelay, method);
	}

	private void Awake()
	{
		if (!ms_sharedEngine)
		{
			ms_sharedEngine = this;
		}
	}

	private void Update()
	{
		// The due calls leave the queue before any runs, so calls they queue wait for a later
		// frame.
		float now = Time.realtimeSinceStartup;
		List<Dispatcher> due = m_dispatchers.FindAll(delegate(Dispatcher dispatcher) { return dispatcher.time <= now; });
		m_dispatchers.RemoveAll(delegate(Dispatcher dispatcher) { return dispatcher.time <= now; });

		foreach (Dispatcher dispatcher in due)
		{
			dispatcher.method();
		}
	}
}
