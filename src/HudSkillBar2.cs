/*
 * Builds the in-game row of four skill buttons and keeps their enabled state in step with the
 * player's skill power. Start hides the buttons whose skill is locked or has no meta, lays the
 * rest out left to right, and routes their clicks to the observer delegate with the skill type and
 * power cost. Each frame Update asks the skillStatusFeed delegate for the current power and a
 * global enable flag and applies them through lockButton. With no feed set, the buttons keep their
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

public class HudSkillBar2 : MonoBehaviour
{
	public delegate void OBSERVER(Skill.Type skillType, float powerCost);
	public delegate void SKILL_STATUS_FEED(out float power, out bool buttonsEnabled);

	[SerializeField]
	private Text m_totalSkillPowerLabel = null;

	[SerializeField]
	private HudSkillButton2 m_shooterButton = null;

	[SerializeField]
	private HudSkillButton2 m_safetyButton = null;

	[SerializeField]
	private HudSkillButton2 m_freezeButton = null;

	[SerializeField]
	private HudSkillButton2 m_targetButton = null;

	private OBSERVER m_observer = null;

	private SKILL_STATUS_FEED m_skillStatusFeed = null;

	private void Start()
	{
		// The three arrays are parallel: index i pairs a button with its skill type and with the
		// horizontal gap added after it.
		HudSkillButton2[] array = new HudSkillButton2[]
		{
			m_shooterButton,
			m_safetyButton,
			m_freezeButton,
			m_targetButton
		};

		Skill.Type[] array2 = new Skill.Type[]
		{
			Skill.Type.Shooter,
			Skill.Type.SafetyWire,
			Skill.Type.Freeze,
			Skill.Type.Target
		};

		float[] array3 = new float[]
		{
			160,
			160,
			160,
			160
		};

		bool didEnableAtLeastOneButton = false;

		float baseSkillButtonOffset = (iPhoneXSupport.isActive) ? 206 : 240;
		// Buttons start to the right of the power label's parent. For example, a parent at x 100
		// without iPhone X support puts the first shown button at 340 and the next at 500. Hidden
		// buttons don't advance the offset.
		float skillButtonOffset = m_totalSkillPowerLabel.transform.parent.localPosition.x + baseSkillButtonOffset;

		for (int i=0; i<array.Length; i++)
		{
			PrefabManager.SkillResource skillResource = PrefabManager.sharedManager.skillResourceForSkillType(array2[i]);
			SkillMeta skillMeta = Session.sharedSession.skillMetaWithSkillId(skillResource.skillMetaId);
			if (skillMeta == null || !Session.sharedSession.isSkillUnlocked(skillMeta))
			{
				array[i].gameObject.SetActive(false);
				continue;
			}

			array[i].transform.localPosition = new Vector3(skillButtonOffset, array[i].transform.localPosition.y, 0f);
			array[i].skillType = array2[i];
			array[i].powerCost = skillMeta.costPower;
			// The button is copied to a local so each listener keeps its own button. The observer
			// is read at click time, so it can be assigned after Start.
			HudSkillButton2 skillButton = array[i];
			array[i].onClick.AddListener(() =>
			{
				if (observer != null)
				{
					HudSkillButton2 sender = skillButton;
					observer(sender.skillType, sender.powerCost);
				}
			});
			array[i].gameObject.SetActive(true);

			skillButtonOffset += array3[i];
			didEnableAtLeastOneButton = true;
		}

		// The power label group is hidden when no skill is unlocked.
		m_totalSkillPowerLabel.transform.parent.gameObject.SetActive(didEnableAtLeastOneButton);
	}

	private void lockButton(HudSkillButton2 button, float power, bool enabled)
	{
		if (button.gameObject.activeSelf)
		{
			// A shown button is interactable while the feed enables the buttons and power is at
			// least its cost, e.g. power 150 against cost 160 locks it. Hidden buttons are left
			// untouched.
			button.isEnabled = enabled && (power >= button.powerCost);
		}
	}

	private void Update()
	{
		if (m_skillStatusFeed != null)
		{
			float power = default(float);
			bool buttonsEnabled = default(bool);
			m_skillStatusFeed(out power, out buttonsEnabled);

			lockButton(m_shooterButton, power, buttonsEnabled);
			lockButton(m_safetyButton, power, buttonsEnabled);
			lockButton(m_freezeButton, power, buttonsEnabled);
			lockButton(m_targetButton, power, buttonsEnabled);
		}
	}
	
	public void writeSkillPower(long skillPower)
	{
		m_totalSkillPowerLabel.text = skillPower.ToString();
	}

	private void OnDestroy()
	{
		
	}

	public OBSERVER observer
	{
		set
		{
			m_observer = value;
		}

		get
		{
			return m_observer;
		}
	}

	public SKILL_STATUS_FEED skillStatusFeed
	{
		set
		{
			m_skillStatusFeed = value;
		}

		get
		{
			return m_skillStatusFeed;
		}
	}
}
