using UnityEngine;

/// <summary>
/// Removes its GameObject as soon as it starts, so the object exists only in the editor or until
/// the first frame.
/// </summary>
public class RuntimeRemove : MonoBehaviour {

	// Use this for initialization
	private void Start () {
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	private void Update () {
	
	}
}
