using UnityEngine;

/// <summary>
/// Base of the touch inputs driven by InputManager (mouse or touch, hence hybrid). Positions are
/// in world coordinates. The input hit at touch-down keeps the touch until release: a focusable
/// input holds focus while the pointer is over its collider, and after losing it gets moves only
/// through onTouchMovedNoFocus, when isReceivingTouchMoveOnLosedFocus is set (UITableView relies
/// on the default to keep scrolling when the finger leaves it).
/// </summary>
public abstract class HybridInput : MonoBehaviour
{
	bool m_isFocusable = true;
	bool m_isReceivingTouchMoveOnLosedFocus = true;
	bool m_isFocused = false;

	public HybridInput() {}

	void Start()
	{
		init();
	}

	void Update()
	{
		update();
	}

	protected virtual void init()
	{
	}

	protected virtual void update()
	{
	}

	public virtual void onTouchBegan(Vector2 pos) {}
	public virtual void onTouchStay(Vector2 pos) {}
	public virtual void onTouchMoved(Vector2 pos) {}
	public virtual void onTouchMovedNoFocus(Vector2 pos) {}
	public virtual void onTouchEnded(Vector2 pos) {}
	public virtual void onTouchCancelled() {}

	public virtual void onGainFocus()
	{
		m_isFocused = true;
	}

	public virtual void onLooseFocus()
	{
		m_isFocused = false;
	}

	public bool isFocusable
	{
		get { return m_isFocusable; }
		set { m_isFocusable = value; }
	}

	public bool isReceivingTouchMoveOnLosedFocus
	{
		get { return m_isReceivingTouchMoveOnLosedFocus; }
		set { m_isReceivingTouchMoveOnLosedFocus = value; }
	}

	public bool isFocused
	{
		get { return m_isFocused; }
	}

	public virtual bool isFirstResponder
	{
		get { return false; }
	}

	public virtual void becomeFirstResponder()
	{
	}

	public virtual void resignFirstResponder()
	{
	}
}
