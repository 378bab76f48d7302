/*
 * Slides the panel vertically by its own height, relative to wherever it currently is. init moves
 * it down one height, show eases it up one height with quintic ease-out, and dismiss eases it down
 * one height with ease-in. For example, at y 0 with a height of 300, init moves it to −300, show
 * returns it to 0, and dismiss moves it back to −300.
 */
using UnityEngine;

public class PopupDevilSlideAnim2 : Anim2
{
	protected override void init()
	{
		RectTransform rt = GetComponent<RectTransform>();
		rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, rt.transform.localPosition.y - rt.sizeDelta.y); 
	}

	protected override void show()
	{
		RectTransform rt = GetComponent<RectTransform>();
		GameObject weakSelf = gameObject;
        easeShow(rt.transform.localPosition.y, rt.transform.localPosition.y + rt.sizeDelta.y, Ease.QuinticEaseOut, delegate(float p)
		{
			if (weakSelf) rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, p);
		});
	}

	protected override void dismiss()
	{
		RectTransform rt = GetComponent<RectTransform>();
		GameObject weakSelf = gameObject;
        easeDismiss(rt.transform.localPosition.y, rt.transform.localPosition.y - rt.sizeDelta.y, Ease.QuinticEaseIn, delegate(float p)
		{
			if (weakSelf) rt.transform.localPosition = new Vector2(rt.transform.localPosition.x, p);
		});
	}
}
