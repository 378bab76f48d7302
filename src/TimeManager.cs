/*
 * Supplies frame timing that keeps advancing when Time.timeScale is changed, plus Unix-epoch
 * seconds. Update records real elapsed time each frame into __deltaTime__. deltaTime returns
 * Unity's own delta only when the scale truncates to 1, and the real-time value otherwise.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour {

	static float __time__ = 0;
	static float __deltaTime__ = 0;
	static System.DateTime __epochStart__ = new System.DateTime(1970, 1, 1, 0,0,0,System.DateTimeKind.Utc);

	public static long timeStamp
	{
		get
		{
			return timeIntevalSince1970;
		}
		
		set
		{
		}
	}
	
	public static float deltaTime
	{
		get
		{
			// The int cast means any scale from 1 up to just under 2 counts as normal; at 0 the
			// real-time delta is returned instead.
			return (int)Time.timeScale == 1 ? Time.deltaTime : __deltaTime__;
		}
		
		set
		{
		}
	}

	public static float smoothDeltaTime
	{
		get
		{
			return __deltaTime__ > 1f/30 ? 1f/30 : __deltaTime__;
		}
	}

	public static float unityDeltaTime
	{
		get
		{
			return Time.deltaTime;
		}
		
		set
		{
		}
	}
	
	public static float unityTimeScale
	{
		get
		{
			return Time.timeScale;
		}
		
		set
		{
			Time.timeScale = value;
			// The fixed step follows the scale, so for example 0.5 gives 0.01 seconds.
			Time.fixedDeltaTime = value * 0.02f;
		}
	}
	
	public static long timeIntevalSince1970
	{
		get
		{
			long cur_time = (long)System.DateTime.UtcNow.Subtract(__epochStart__).TotalSeconds;

			return cur_time;
		}
		
		set
		{
		}
	}
	
	
	private void Start () 
	{
		__time__ = Time.realtimeSinceStartup;
	}
	
	
	private void Update () 
	{
		float realTime = Time.realtimeSinceStartup;
		
		if ((int)Time.timeScale == 1)
		{
			__deltaTime__ = Time.deltaTime;
		}
		else
		{
			__deltaTime__ = realTime - __time__;
			
			// Capped at 0.03 seconds so one long gap between frames cannot become a single huge
			// step.
			if (__deltaTime__ > 0.03f)
			{
				__deltaTime__ = 0.03f;
			}
		}
		
		__time__ = realTime;
	}
}
