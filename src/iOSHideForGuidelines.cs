using UnityEngine;

/// <summary>
/// Has no behaviour. Any use must come from whoever looks for this component.
/// </summary>
public class iOSHideForGuidelines:MonoBehaviour {
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
