/*
 * Skill button that stores its skill type and power cost and shows the cost in its first child's
 * Text, which is looked up again on every access. isEnabled acts only on a real change, turning
 * the cost white when usable and red when not.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudSkillButton2 : Button
{
	private	float m_powerCost = 0;
	private Skill.Type m_skillType = Skill.Type.None;

	private Text m_costLabel
	{
		set
		{
		}

		get
		{
			return transform.GetChild(0).GetComponent<Text>();
		}
	}

	public Skill.Type skillType
	{
		set
		{
			m_skillType = value;
		}

		get
		{
			return m_skillType;
		}
	}

	public float powerCost
	{
		set
		{
			m_powerCost = value;
			m_costLabel.text = value.ToString();
		}

		get
		{
			return m_powerCost;
		}
	}

	public bool isEnabled
	{
		set
		{
			if (interactable != value)
			{
				interactable = value;
				m_costLabel.color = value ? Color.white : Color.red;
			}
		}

		get
		{
			return interactable;
		}
	}
}
