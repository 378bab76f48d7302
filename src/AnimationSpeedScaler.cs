/*
 * Copies the inspector speed, limited to 0–10, into the Animator's animSpeed float parameter once,
 * when the component starts.
 */
using UnityEngine;

public class AnimationSpeedScaler : MonoBehaviour {


	private Animator animator = null;

	[Range(0,10)] public float speed = 1;

	// Use this for initialization
	void Start () 
	{
		animator = GetComponent<Animator>();

		animator.SetFloat("animSpeed", speed); 
	}


	void Update ()
	{
		
	}



}
