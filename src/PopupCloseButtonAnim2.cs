/*
 * Grows a close button from zero to its starting scale with a bounce ease when shown. Dismiss is
 * not overridden, so the base class completes the dismiss at once and leaves the scale unchanged.
 */
using UnityEngine;

public class PopupCloseButtonAnim2 : Anim2
{
    private float m_initialScale = 1.0f;

    protected override void init()
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        m_initialScale = rt.localScale.x;
        rt.transform.localScale = Vector2.zero;
    }

    protected override void show()
    {
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        easeShow(0.0f, m_initialScale, Ease.BounceEaseInOut, delegate(float val)
        {
            rt.transform.localScale = new Vector3(val, val, 1.0f);
        });
    }
}
