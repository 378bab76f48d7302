/*
 * Builds a tappable sprite button on the HybridInput base. Focus changes swap between the normal
 * and hover sprites, toggle optional normal and hover child objects, and scale the button. A touch
 * that ends while the button is focused, or on a non-focusable button, plays the global tap sound
 * and fires the trigger. isEnabled switches the collider and the disabled sprite, and while the
 * button is disabled its visual state stays frozen. init records the starting sprite and scale
 * that later restores return to.
 */
using UnityEngine;
using TMPro;

public class UIButton : HybridInput {
	
	public delegate void TRIGGER(UIButton sender);
	public delegate void GLOBAL_TAP_SOUND_PLAYER();

	/// <summary>
	/// Static, so one player serves every button; while it is null, taps make no sound.
	/// </summary>
	public static GLOBAL_TAP_SOUND_PLAYER GlobalTapSoundPlayer = null;

	[SerializeField]
	Sprite m_normalSprite;

	[SerializeField]
	Sprite m_hoverSprite;

	[SerializeField]
	Sprite m_disabledSprite;

	[SerializeField]
	UILabel m_titleLabel;

	[SerializeField]
	GameObject m_normalState;

	[SerializeField]
	GameObject m_hoverState;

	[SerializeField]
	float m_hoverScale = 1;

	TRIGGER m_trigger;

	bool m_isEnabled = true;

	/// <summary>
	/// The scale recorded by saveNormalSprite, which the hover scale multiplies: for example,
	/// (1,1,1) with m_hoverScale 1.1 gives (1.1,1.1,1.1).
	/// </summary>
	Vector3 m_normalScale = Vector3.one;
	
	void showState (bool hover) 
	{
		// A disabled button keeps whatever state objects and scale it already had.
		if (!isEnabled)
		{
			return;
		}

		if (null != m_normalState)
		{
			m_normalState.SetActive(!hover);
		}

		if (null != m_hoverState)
		{
			m_hoverState.SetActive(hover);
		}

		transform.localScale = hover ? m_normalScale * m_hoverScale : m_normalScale;
	}

	public static void playGlobalTapSound()
	{
		if (null != GlobalTapSoundPlayer)
		{
			GlobalTapSoundPlayer();
		}
	}
	
	protected override void init()
	{
		base.init();

		saveNormalSprite();

		Collider2D collider = gameObject.GetComponent<Collider2D>();
		if (null != collider)
		{
			collider.enabled = m_isEnabled;
		}

		showState(false);
	}

	void saveNormalSprite()
	{
		// Falls back to the renderer's current sprite only when no sprite was set in the
		// inspector.
		if (null == m_normalSprite)
		{
			SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			if (null != spriteRenderer)
			{
				m_normalSprite = spriteRenderer.sprite;
			}
		}

		m_normalScale = transform.localScale;
	}

	public override void onGainFocus()
	{
		base.onGainFocus();

		if (null != m_hoverSprite && isEnabled)
		{
			SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			if (null != spriteRenderer)
			{
				spriteRenderer.sprite = m_hoverSprite;
			}
		}

		showState(true);
	}

	public override void onLooseFocus()
	{
		base.onLooseFocus();

		if (null != m_hoverSprite && isEnabled)
		{
			SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			if (null != spriteRenderer)
			{
				spriteRenderer.sprite = m_normalSprite;
			}
		}

		showState(false);
	}

	public override void onTouchBegan(Vector2 pos)
	{
		// Only non-focusable buttons switch to the hover look on press; focusable ones change look
		// through onGainFocus.
		if (!isFocusable)
		{
			onGainFocus();
		}
	}

	public override void onTouchEnded(Vector2 pos)
	{
		// Fires for a focused button, or for a non-focusable one whose touch ended, and only while
		// the button is enabled and a trigger is set.
		if (null != m_trigger && isEnabled && isFocused)
		{
			playGlobalTapSound();
			m_trigger(this);
		}
		else if (!isFocusable && null != m_trigger && isEnabled)
		{
			playGlobalTapSound();
			m_trigger(this);
		}

		// Runs on every release, so the button returns to its normal look after each touch.
		onLooseFocus();
	}

	public string title
	{
		get
		{
			if (null != m_titleLabel)
			{
				return m_titleLabel.text;
			}

			return null;
		}

		set
		{
			if (null != m_titleLabel)
			{
				m_titleLabel.text = value;
			}
		}
	}

	public UILabel titleLabel
	{
		get
		{
			return m_titleLabel;
		}

		set
		{
		}
	}

	public Sprite normalSprite
	{
		get
		{
			return m_normalSprite;
		}

		set
		{
			m_normalSprite = value;
		}
	}

	public Sprite hoverSprite
	{
		get
		{
			return m_hoverSprite;
		}

		set
		{
			m_hoverSprite = value;
		}
	}

	public TRIGGER trigger
	{
		get
		{
			return m_trigger;
		}

		set
		{
			m_trigger = value;
		}
	}

	public virtual bool isEnabled
	{
		get
		{
			return m_isEnabled;
		}

		set
		{
			if (m_isEnabled != value)
			{
				// Focus is dropped while isEnabled still holds the old value, because onLooseFocus
				// restores the normal sprite only when the button is enabled.
				if (!isFocusable || isFocused)
				{
					onLooseFocus();
				}

				m_isEnabled = value;
				
				Collider2D collider = gameObject.GetComponent<Collider2D>();
				
				if (!m_isEnabled && null != m_disabledSprite)
				{
					// Saving after focus is lost captures the un-hovered scale and sprite before
					// the disabled sprite replaces it.
					saveNormalSprite();

					InputManager.sharedManager.cancelFocusForInput(this);

					SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
					if (null != spriteRenderer)
					{
						spriteRenderer.sprite = m_disabledSprite;
					}
				}
				else if (m_isEnabled)
				{
					SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
					if (null != spriteRenderer)
					{
						spriteRenderer.sprite = m_normalSprite;
					}
				}
				
				if (null != collider)
				{
					collider.enabled = m_isEnabled;
				}
			}
		}
	}

}// class UIButton
