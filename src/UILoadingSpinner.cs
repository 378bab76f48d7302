using UnityEngine;

public class UILoadingSpinner : MonoBehaviour 
{
	public const float kRotationSpeed = 180; // 180 degree per second

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Negative Z turns clockwise and keeps going while timeScale is not 1.
		transform.Rotate(new Vector3(0, 0, -1 * kRotationSpeed * TimeManager.deltaTime));
	}
}
