/*
 * A Ball subclass that adds nothing, keeping the default mass and gravity.
 */
using UnityEngine;

public class HeavyBall : Ball
{
	
}
