/*
 * Spins its object about the z axis at rotationSpeed degrees per second, scaled by frame time.
 * rotateRight negates the speed once in Start.
 */
using UnityEngine;

public class RotateObj:MonoBehaviour {
    public float rotationSpeed = 10;
    public bool rotateRight;

    void Start() {
        if (rotateRight)
            rotationSpeed = -rotationSpeed;
    }

    void Update() {
        transform.Rotate(new Vector3(0, 0, rotationSpeed * Time.deltaTime));
    }
}
