/*
 * Drives show and hide on an Animator by setting its show bool to true or false; a null animator
 * is ignored.
 */
using UnityEngine;

public class AnimationsMenager
{

	public enum AnimationsTypes
	{
		SHOW,
		HIDE
	};

	public static void playAnimation(Animator animator, AnimationsTypes animType)
	{ 
		if (animator != null) 
		{
			if (animType == AnimationsTypes.SHOW) 
			{
					animator.SetBool ("show", true);
			} else if(animType == AnimationsTypes.HIDE) 
			{
					animator.SetBool ("show", false);
			}
		}
	}
	

}
