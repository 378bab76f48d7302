/*
 * Recolours a Text while the pointer is held on this object: pointerDownColor on press and
 * pointerUpColor on release, both set in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonTextColorChanger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

	public Text text;

	public Color pointerDownColor;
	public Color pointerUpColor;

	public void OnPointerDown(PointerEventData eventData)
	{
		text.color = pointerDownColor;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		text.color = pointerUpColor;
	}

}
