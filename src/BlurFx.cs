/*
 * Keeps one instance across scene loads and gives static calls that blur the camera in or out with
 * an eased value. The value drives both blur size and camera zoom. start eases from the current
 * size toward 3 and stop eases back to 0. Any running ease is cancelled first, so a reversal
 * begins from wherever the last one reached.
 */
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class BlurFx : MonoBehaviour
{
	[SerializeField]
	private BlurOptimized m_blur;
	[SerializeField]
	private Camera m_camera;
	private bool isStarted;
	private bool isEnded;
	private Ease ease;

	public static void stop()
	{
		sharedInstance._stop();
	}

	public static void start()
	{
		sharedInstance._start();
	}

	public static bool isOpened()
	{
		return sharedInstance._isOpened();
	}

	private static BlurFx sharedInstance = null;

	/// <summary>
	/// A second instance destroys its own game object, so the static calls always reach the first
	/// one.
	/// </summary>
	private void Awake()
	{
		if (null != sharedInstance && this != sharedInstance)
		{
			Debug.LogError("Multiple BlurFx instance detected on " + gameObject.name + ", gameObject will be destroyed");
			Destroy(gameObject);
			return;
		}

		if (null == sharedInstance)
		{
			sharedInstance = this;
			DontDestroyOnLoad(gameObject);
		}
	}

	private void Start()
	{
		sharedInstance = this;
		m_blur.downsample = 1;
		m_blur.blurIterations = 3;
		m_blur.blurSize = 0f;
		m_blur.enabled = false;
	}

	/// <summary>
	/// The blur is enabled only while the value is non-zero, and the camera zooms in as it grows:
	/// at 3 the size is 10.24 − 1 = 9.24.
	/// </summary>
	private void processBlur(float val)
	{
		m_blur.enabled = (val != 0f);
		m_blur.blurSize = val;
		m_camera.orthographicSize = 10.24f - val / 3f;
	}

	internal void _start()
	{
		if (isStarted)
			return;
		isStarted = true;
		isEnded = false;
		if (ease) ease.cancel();
		ease = Ease.start(delegate(float p)  {
			return Ease.SineEaseOut(p);
		}, delegate(float val) {
			processBlur(val);
		}, null, m_blur.blurSize, 3f, 4f);
	}

	internal void _stop()
	{
		// Ignored unless a start is active, so repeated stops do nothing.
		if (!isStarted || isEnded)
			return;
		isEnded = true;
		isStarted = false;
		if (ease) ease.cancel();
		ease = Ease.start(delegate(float p)  {
			return Ease.SineEaseOut(p);
		}, delegate(float val) {
			processBlur(val);
		}, null, m_blur.blurSize, 0f, 8f);
	}

	internal bool _isOpened()
	{
		return m_blur.enabled;
	}
}
