using UnityEngine;

/// <summary>
/// Delivers the pointer (mouse, or the first touch) to the HybridInputs in world coordinates.
/// Touch-down goes to the hit input nearest the camera (lowest z, as Physics2D.OverlapPoint picks),
/// which keeps the touch until release, wherever the pointer goes. While locked nothing is
/// delivered, and a touch in progress is cancelled.
/// </summary>
public class InputManager : MonoBehaviour
{
	public static InputManager sharedManager = null;

	bool m_isLocked = false;
	HybridInput m_touchedInput = null;
	Vector2 m_lastTouchPos = Vector2.zero;

	void Awake()
	{
		sharedManager = this;
	}

	void OnDestroy()
	{
		if (this == sharedManager)
		{
			sharedManager = null;
		}
	}

	void Update()
	{
		if (m_isLocked)
		{
			cancelTouch();
			return;
		}

		// Without a camera, screen coordinates are used as world coordinates.
		Camera camera = Camera.main;
		Vector2 pos = (null != camera) ? (Vector2)camera.ScreenToWorldPoint(Input.mousePosition) : (Vector2)Input.mousePosition;

		if (Input.GetMouseButtonDown(0))
		{
			m_touchedInput = inputAtPos(pos);
			if (m_touchedInput)
			{
				if (m_touchedInput.isFocusable)
				{
					m_touchedInput.onGainFocus();
				}
				m_touchedInput.onTouchBegan(pos);
			}
		}
		else if (m_touchedInput && Input.GetMouseButton(0))
		{
			bool isOver = updateFocus(m_touchedInput, pos);
			if (pos != m_lastTouchPos)
			{
				if (isOver)
				{
					m_touchedInput.onTouchMoved(pos);
				}
				else if (m_touchedInput.isReceivingTouchMoveOnLosedFocus)
				{
					m_touchedInput.onTouchMovedNoFocus(pos);
				}
			}
			else if (isOver)
			{
				m_touchedInput.onTouchStay(pos);
			}
		}

		if (m_touchedInput && Input.GetMouseButtonUp(0))
		{
			HybridInput input = m_touchedInput;
			m_touchedInput = null;

			// Focus is settled first, so the input sees whether the release happened over it.
			updateFocus(input, pos);
			input.onTouchEnded(pos);
			if (input.isFocused)
			{
				input.onLooseFocus();
			}
		}

		m_lastTouchPos = pos;
	}

	static bool isOverInput(HybridInput input, Vector2 pos)
	{
		Collider2D collider = input.GetComponent<Collider2D>();
		return input.enabled && null != collider && collider.enabled && collider.OverlapPoint(pos);
	}

	HybridInput inputAtPos(Vector2 pos)
	{
		HybridInput result = null;
		foreach (HybridInput input in Object.FindObjectsOfType<HybridInput>())
		{
			if (isOverInput(input, pos) && (null == result || input.transform.position.z < result.transform.position.z))
			{
				result = input;
			}
		}
		return result;
	}

	/// <summary>
	/// A focusable input holds focus exactly while the pointer is over it. Returns whether it is.
	/// </summary>
	bool updateFocus(HybridInput input, Vector2 pos)
	{
		bool isOver = isOverInput(input, pos);
		if (input.isFocusable && input.isFocused != isOver)
		{
			if (isOver)
			{
				input.onGainFocus();
			}
			else
			{
				input.onLooseFocus();
			}
		}
		return isOver;
	}

	void cancelTouch()
	{
		if (m_touchedInput)
		{
			HybridInput input = m_touchedInput;
			m_touchedInput = null;

			if (input.isFocused)
			{
				input.onLooseFocus();
			}
			input.onTouchCancelled();
		}
	}

	public void lockInput(bool locked)
	{
		m_isLocked = locked;
	}

	/// <summary>
	/// The input loses focus; if it holds the touch in progress, that touch is cancelled for it.
	/// </summary>
	public void cancelFocusForInput(HybridInput input)
	{
		if (input == m_touchedInput)
		{
			cancelTouch();
		}
		else if (input.isFocused)
		{
			input.onLooseFocus();
		}
	}
}
