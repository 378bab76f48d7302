/*
 * Fades popup content linearly in and out. When m_animatesScale is set, it also scales the
 * content: show shrinks it from 1.2 to its starting scale with circular ease-out, and dismiss
 * grows it back to 1.2 while it fades.
 */
using UnityEngine;

public class PopupContentFadeAnim2 : Anim2
{
	[SerializeField]
	private bool m_animatesScale = true;

	private float m_initialScale = 1.0f;

	protected override void init()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;

		// With scaling turned off, init only clears alpha and leaves the transform untouched.
		if (!m_animatesScale) return;

		RectTransform rt = GetComponent<RectTransform>();
		m_initialScale = rt.localScale.x;
		rt.transform.localScale = Vector2.zero;
	}

	protected override void show()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeShow(0.0f, 1.0f, Ease.LinearInterpolation, delegate(float p){canvasGroup.alpha = p; });

		if (!m_animatesScale) return;

		RectTransform rt = GetComponent<RectTransform>();
		// Show starts the scale from 1.2, not from the zero scale that init set.
		easeShow(1.2f, m_initialScale, Ease.CircularEaseOut, delegate(float p){rt.transform.localScale = new Vector3(p, p, 1.0f); });
	}

	protected override void dismiss()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		easeDismiss(1.0f, 0.0f, Ease.LinearInterpolation, delegate(float p){canvasGroup.alpha = p;});

		if (!m_animatesScale) return;

		RectTransform rt = GetComponent<RectTransform>();
		easeDismiss(m_initialScale, 1.2f, Ease.CircularEaseOut, delegate(float p){rt.transform.localScale = new Vector2(p, p);});
	}
}
