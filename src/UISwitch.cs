/*
 * A two-state sprite toggle on HybridInput: every finished touch flips isOn, which redraws the
 * sprite, and then calls switchAction.
 */
using UnityEngine;

public class UISwitch : HybridInput
{
	public delegate void ACTION(UISwitch sender);
	
	[SerializeField]
	Sprite m_offSprite;
	
	[SerializeField]
	Sprite m_onSprite;
	
	[SerializeField]
	bool m_isOn = false;

	ACTION m_switchAction;

	protected override void init()
	{
		base.init();

		// Without an off sprite from the inspector, the renderer's starting sprite is used as the
		// off look.
		if (null == m_offSprite)
		{
			SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			if (null != spriteRenderer)
			{
				m_offSprite = spriteRenderer.sprite;
			}
		}

		showState();
	}

	void showState()
	{
		SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
		spriteRenderer.sprite = m_isOn ? m_onSprite : m_offSprite;
	}

	public override void onTouchEnded(Vector2 pos)
	{
		// Set through the property so the sprite updates before the action runs, and the action
		// reads the new state.
		isOn = !isOn;

		if (null != m_switchAction)
		{
			m_switchAction(this);
		}
	}
	
	public bool isOn
	{
		get
		{
			return m_isOn;
		}
		
		set
		{
			m_isOn = value;
			showState();
		}
	}
	
	public ACTION switchAction
	{
		get
		{
			return m_switchAction;
		}
		
		set
		{
			m_switchAction = value;
		}
	}

}
