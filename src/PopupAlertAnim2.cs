/*
 * Pops an alert in by fading the CanvasGroup alpha and growing the scale at the same time, and
 * pops it out in reverse. init records the starting x scale as the target, treating scale as
 * uniform, and collapses the object to zero before the first show. Both show eases use the same
 * duration with quintic ease-out, and dismiss uses quintic ease-in back to zero.
 */
using UnityEngine;

[RequireComponent (typeof(CanvasGroup))]
public class PopupAlertAnim2 : Anim2
{
	private float m_initialScale = 1.0f;
	
	protected override void init()
	{
		RectTransform rt = GetComponent<RectTransform>();
		m_initialScale = rt.localScale.x;
		rt.transform.localScale = Vector2.zero;
	}
	
	protected override void show()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeShow(0.0f, 1.0f, Ease.QuinticEaseOut, delegate(float p){                                                                                               canvasGroup.alpha = p; });

		RectTransform rt = GetComponent<RectTransform>();
		easeShow(0.0f, m_initialScale, Ease.QuinticEaseOut, delegate(float p){                                                                                       rt.transform.localScale = new Vector3(p, p, 1.0f); });
	}
	
	protected override void dismiss()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeDismiss(1.0f, 0.0f, Ease.QuinticEaseIn, delegate(float p){                                                                                           canvasGroup.alpha = p; });

		RectTransform rt = GetComponent<RectTransform>();
		easeDismiss(m_initialScale, 0.0f, Ease.QuinticEaseIn, delegate(float p){                                                                                     rt.transform.localScale = new Vector2(p, p); });
	}
}
