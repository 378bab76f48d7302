/*
 * Fades a popup's CanvasGroup in and out with quintic easing, starting fully transparent from
 * init.
 */
using UnityEngine;

[RequireComponent (typeof(CanvasGroup))]
public class PopupCanvasFadeAnim2 : Anim2
{
	protected override void init()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;
		
		// If the object has an Image, init forces it to black at 90% opacity, so it acts as a
		// dimmed backdrop once faded in.
		var debugImage = GetComponent<UnityEngine.UI.Image>();
		if(debugImage)
		{
			debugImage.color = new Color(0.0f,0.0f,0.0f,0.9f);
		}

	}
	
	protected override void show()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeShow(0.0f, 1.0f, Ease.QuinticEaseOut, delegate(float p) {                                                                                              canvasGroup.alpha = p; });
	}
	
	protected override void dismiss()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeDismiss(1.0f, 0.0f, Ease.QuinticEaseIn, delegate(float p) {                                                                                          canvasGroup.alpha = p; });
	}
}
