/*
 * Keeps the first Analytics component to wake as a static shared instance; the nested tracker
 * stores only a group identifier, and its event method does nothing.
 */
using UnityEngine;

public class Analytics : MonoBehaviour {

	public class MetricsTracker
	{
		string m_groupIdentifier = null;

		public MetricsTracker(string groupIdentifier)
		{
			m_groupIdentifier = groupIdentifier;
		}
		
		public void trackEventWithParam(string eventName, string param)
		{
		}
	}

	void Awake() {

		// FacebookはGaの集計のためにシングルトンにしないほうがいいかも
		if ((null != sharedAnalytics) && (this != sharedAnalytics))
		{
			Debug.LogError ("Multiple Analytics instance detected on "+gameObject.name+", gameObject will be destroyed");
			// Removes the whole GameObject, with every other component on it.
			Destroy (gameObject);
			return;
		}

		if (null == sharedAnalytics) {
			sharedAnalytics = this;
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	static Analytics sharedAnalytics = null;
}
