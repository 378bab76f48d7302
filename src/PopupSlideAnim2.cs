/*
 * Slides the panel vertically between two absolute local y values while keeping its x. init places
 * it at the start position, show eases it to m_origin with quintic ease-out, and dismiss eases it
 * back to the start with ease-in.
 */
using UnityEngine;

public class PopupSlideAnim2 : Anim2
{
	public enum SildeFrom
	{
		Bottom,
		Top
	}

	[SerializeField]
	private SildeFrom m_slideFrom = SildeFrom.Bottom;

	[SerializeField]
	private float m_origin = 0.0f;

	[SerializeField]
	private float m_sizeOffset = 0.0f;

	/// <summary>
	/// Bottom places the start below the origin by the height plus m_sizeOffset, and Top places it
	/// the same distance above. With origin 0, height 200 and offset 20, that is −220 or 220. The
	/// value is recomputed from the current size on each read, and the setter does nothing.
	/// </summary>
	private float from
	{
		get
		{ 
			RectTransform rt = GetComponent<RectTransform>();
			return m_slideFrom == SildeFrom.Bottom ? m_origin - (rt.sizeDelta.y + m_sizeOffset) : m_origin + rt.sizeDelta.y + m_sizeOffset;
		}

		set
		{
		}
	}
	
	protected override void init()
	{
		RectTransform rt = GetComponent<RectTransform>();
		rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, from);
	}

	protected override void show()
	{
        RectTransform rt = GetComponent<RectTransform>();
        easeShow(from, m_origin, Ease.QuinticEaseOut, delegate(float p) { rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, p); });
	}

	protected override void dismiss()
	{
		RectTransform rt = GetComponent<RectTransform>();
		easeDismiss(m_origin, from, Ease.QuinticEaseIn, delegate(float p) { rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, p); });
	}

}
