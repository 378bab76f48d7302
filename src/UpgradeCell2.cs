/*
 * Shows one upgradable item as a table cell. Assigning the upgradable sets its icon, then fills
 * the labels and buttons through writeInformation. init wires the buy button to the confirm popup
 * and the locked button to a popup naming the core level needed. It also listens for the
 * core-brick-upgraded notification, so the lock state is worked out again when the base level may
 * have changed. destroy unregisters that observer.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeCell2 : UITableViewCellNative {
	
	[SerializeField] Image m_icon;
	[SerializeField] Text m_upgradeLabel;
	[SerializeField] Text m_toLevelLabel;
	[SerializeField] Text m_diffLabel;
	[SerializeField] Text m_diffSubtitleLabel;
	[SerializeField] Text m_costLabel;
	[SerializeField] UIButtonNative m_upgradeButton;
	[SerializeField] UIButtonNative m_upgradeLockedButton;
	[SerializeField] Text m_coreLevelLabel;
	[SerializeField] Text m_maxUpgradedLabel;
	[SerializeField] CanvasGroup canvasGroup;
	
	[SerializeField] GameObject lockedIcon;
	
	IUpgradable m_upgradable;
	
	#region Accessors
	public IUpgradable upgradable {
		get { return m_upgradable; }
		set {
			m_upgradable = value;
			
			// Paddle upgradables show their default icon and all others show the previous-level
			// icon. The meta offset is divided by 100 before use as the local position, so an
			// offset of (50, -20) places the icon at (0.5, -0.2).
			var meta = (value is PaddleUpgradable) ? value.icon(UpgradableIconType.Default) : value.icon(UpgradableIconType.Prev);
			m_icon.sprite = meta.sprite;
			var iconRT = m_icon.GetComponent<RectTransform>();
			iconRT.localPosition = meta.offset / 100f;
			m_icon.SetNativeSize();
			
			writeInformation();
		}
	}
	#endregion
	
	#region Inherited
	protected override void init() {
		m_upgradeButton.trigger = (sender) => {
			PopupConfirmUpgrade2.openSharedPopup(upgradable, (sender2, upgradable2, didUpgrade) => {
				if (didUpgrade) {
					writeInformation();
				}
			});
		};
		
		m_upgradeLockedButton.trigger = (sender) => {
			PopupCannotManipulateBrick2.open(PopupCannotManipulateBrick2.Mode.UpgradeGeneric, upgradable.coreLevelNeeded);
		};
		
		// The core cell posts this after an upgrade or finished build, which can unlock cells
		// waiting on a core level.
		NotificationCenter.defaultCenter.addObserver(this, UpgradeCoreBrickCell2.kBrickUpgradedNotification, (aNotification) => {
			writeInformation();
		});
	}
	
	protected override void destroy() {
		base.destroy();
		NotificationCenter.defaultCenter.removeObserver(this);
	}
	#endregion
	
	#region Private
	void writeInformation() {
		// Maxed out
		bool didMax;
		// A negative level means fully upgraded. didMax is kept so the text fields below are left
		// untouched in that case.
		if (didMax = upgradable.level < 0) {
			m_upgradeLabel.gameObject.SetActive(false);
			m_toLevelLabel.gameObject.SetActive(false);
			m_upgradeButton.gameObject.SetActive(false);
			m_coreLevelLabel.gameObject.SetActive(false);
			
			m_diffLabel.gameObject.SetActive(false);
			m_maxUpgradedLabel.gameObject.SetActive(true);
			
		} else {
			m_upgradeLabel.gameObject.SetActive(true);
			m_toLevelLabel.gameObject.SetActive(true);
			
			m_diffLabel.gameObject.SetActive(true);
			m_maxUpgradedLabel.gameObject.SetActive(false);
			
			// Locked when the required core level exceeds the base level: needing 3 with base 2
			// hides the buy button and shows the requirement and lock icon.
			if (upgradable.coreLevelNeeded > Session.sharedSession.myBaseUpgradeLevel) {
				m_upgradeButton.gameObject.SetActive(false);
				m_coreLevelLabel.gameObject.SetActive(true);
				m_coreLevelLabel.text = string.Format("Barrel level {0} needed", upgradable.coreLevelNeeded);
				lockedIcon.gameObject.SetActive(true);
			} else {
				m_upgradeButton.gameObject.SetActive(true);
				m_coreLevelLabel.gameObject.SetActive(false);
				lockedIcon.gameObject.SetActive(false);
			}
		}
		
		// These follow the state just chosen: cost shows only with the buy button, and the
		// subtitle and its grandparent container show only with the diff label.
		m_costLabel.gameObject.SetActive(m_upgradeButton.gameObject.activeSelf);
		m_diffSubtitleLabel.gameObject.SetActive(m_diffLabel.gameObject.activeSelf);
		m_diffSubtitleLabel.transform.parent.parent.gameObject.SetActive(m_diffLabel.gameObject.activeSelf);
		
		if (!didMax) {
			m_toLevelLabel.text = string.Format("Level {0}", upgradable.level + 1);
			m_diffLabel.text = upgradable.prompt;
			m_diffSubtitleLabel.text = upgradable.promptSubtitle;
			m_costLabel.text = Helper.formatNumber((long)upgradable.cost);
		}
		
		// The locked button stands in for the buy button only when the item is not maxed and the
		// level check hid the buy button.
		m_upgradeLockedButton.gameObject.SetActive(!didMax && !m_upgradeButton.gameObject.activeSelf);
	}
	
	// Upgrade by tutorial
	internal void startUpgradeForcedByTutorial() {
		PopupConfirmUpgrade2.openSharedPopup(upgradable, (sender2, upgradable2, didUpgrade) => {
			if (didUpgrade) {
				// Reassigning the same object runs the setter again, so the icon and every label
				// refresh for the new level.
				upgradable = upgradable;
			}
		}).hideMainTitle();
	}
	
	#endregion
}
