/*
 * Explains why an upgrade is blocked: either stars are missing for a core upgrade, or a barrel
 * level is needed for a brick or other item upgrade. open always loads a new instance, fills it
 * through setInfo and stores it in sharedPopup, replacing any earlier reference; destroy clears
 * that field only if it still points to this instance.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class PopupCannotManipulateBrick2 : Popup2
{
	public enum Mode
	{
		UpgradeCore = 0,
		UpgradeBrick,
		UpgradeGeneric
	}

	public static PopupCannotManipulateBrick2 sharedPopup						= null;

	[SerializeField()] private Text						m_messageLabelBrick			= null;
	[SerializeField()] private Text						m_messageLabelCore			= null;
	[SerializeField()] private Text						m_messageLabelCoreStarsNeeded	= null;

	private Mode m_mode;

	/// <summary>
	/// value is a star count for UpgradeCore and a barrel level for the other two modes.
	/// </summary>
	public static void open(PopupCannotManipulateBrick2.Mode mode, int value)
	{
		PopupCannotManipulateBrick2 popup = Helper.loadNativeUIElement("PopupCannotManipulateBrick2").GetComponent<PopupCannotManipulateBrick2>();
		popup.setInfo(mode, value);

		sharedPopup = popup;
	}

	protected override string metricsTrackerGroup()
	{
		return "Popup Cannot Manipulate Brick";
	}

	public void setInfo(PopupCannotManipulateBrick2.Mode mode, int value)
	{
		m_mode = mode;
		// Each mode hides the labels it does not use and records its reason for tracking; the two
		// barrel modes differ only in one word of their message.
		switch(m_mode)
		{
		case Mode.UpgradeCore:
			m_messageLabelBrick.gameObject.SetActive(false);
			// For example, a value of 3 shows "x 3" with "needed" on the line below.
			m_messageLabelCoreStarsNeeded.text = String.Format("x {0}\nneeded", value);
			this.trackEvent("reason", "moreStarsNeeded");
			break;

		case Mode.UpgradeBrick:
			m_messageLabelBrick.text = String.Format("You need to upgrade your\nBarrel to level \"{0}\"\nto perform this brick upgrade!", value);
			m_messageLabelCoreStarsNeeded.transform.parent.gameObject.SetActive(false);
			m_messageLabelCore.gameObject.SetActive(false);
			this.trackEvent("reason", "coreUpgradeNeeded");
			break;

		case Mode.UpgradeGeneric:
			m_messageLabelBrick.text = String.Format("You need to upgrade your\nBarrel to level \"{0}\"\nto perform this item upgrade!", value);
			m_messageLabelCoreStarsNeeded.transform.parent.gameObject.SetActive(false);
			m_messageLabelCore.gameObject.SetActive(false);
			this.trackEvent("reason", "coreUpgradeNeeded");
			break;
		}
	}

	protected override void destroy()
	{
		if (this == sharedPopup) {
			sharedPopup = null;
		}
		base.destroy();
	}
}
