/*
 * A Ball subclass whose mass override returns 1, the same as Ball's default.
 */
using UnityEngine;

public class MicroBall : Ball
{
	protected override float desiredMass
	{
		get
		{
			return 1f;
		}
	}
}
